/*
 * Holds the injured party's contact and identity details for a case, checked by data annotations,
 * and turns the address fields into PostalAddress and NameAndAddress values for other code. Five
 * roles may read it, only a caseworker may modify it, no role may delete it, and it takes no
 * attachments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.InjuredParty)]
    public class InjuredPartyCaseCard: CaseCard
    {
        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        [Required]
        [StringLength(50)]
        public string Address { get; set; }

        [Required]
        [StringLength(25)]
        public string City { get; set; }

        /// <summary>
        /// RegularExpressionAttribute must match the whole string, so "1234" passes while "123" or
        /// "12345" fail; a null value is left to [Required].
        /// </summary>
        [Required]
        [RegularExpression(@"\d{4}")]
        public string PostalCode { get; set; }

        [Required]
        [StringLength(60)]
        public string Country { get; set; }

        [Required]
        [StringLength(15)]
        [Phone]
        public string PhoneNumber { get; set; }

        [Required]
        [StringLength(254)]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Cpr and Cvr carry no [Required], so null passes validation and only the length cap
        /// applies.
        /// </summary>
        [StringLength(10)]
        public string Cpr { get; set; }

        [StringLength(8)]
        public string Cvr { get; set; }

        public Guid? EmployeeUserId { get; set; }
        public User? EmployeeUser { get; set; }

        public override string CaseCardHeader
        {
            get
            {
                return GetCaseCardType().GetDisplayName();
            }
        }

        public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        {
            // HasFlag checks that every bit of caseFileRole lies in the combined mask, so a value
            // joining several of these roles also passes, unlike the equality test in the modify
            // rule.
            return (CaseFileRole.Caseworker | CaseFileRole.Administrator | CaseFileRole.LocalAssessor | CaseFileRole.SuperVisor | CaseFileRole.InjuredParty).HasFlag(caseFileRole);
        }

        public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.Caseworker;
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return false;
        }

        public override bool AllowAttachments()
        {
            return false;
        }

        public PostalAddress GetPostalAddress()
        {
            return new PostalAddress
            {
                Address = Address,
                PostalCode = PostalCode,
                City = City,
                Country = Country
            };
        }

        public NameAndAddress GetNameAndAddress()
        {
            // Calls GetPostalAddress for a fresh PostalAddress each time, so the two results share
            // the card's current field values.
            return new NameAndAddress
            {
                Name = Name,
                Address = GetPostalAddress()
            };
        }
    }
}
