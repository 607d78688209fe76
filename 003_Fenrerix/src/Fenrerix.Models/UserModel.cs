/*
 * User profile with identity, contact and address fields validated by attributes, the company
 * roles held, and a few derived flags. GetPostalAddress copies the address fields into a fresh
 * PostalAddress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models
{
    public class UserModel
    {
        public Guid UserId { get; set; }

        [StringLength(128)]
        public string? UserKey { get; set; }

        [StringLength(50)]
        [Required]
        public string? Name { get; set; }

        [StringLength(254, ErrorMessage = "Den indtastede e-mailadresse er for lang.")]
        [EmailAddress(ErrorMessage = "Den indtastede e-mailadresse er ikke valid.")]
        public string? Email { get; set; }

        /// <summary>
        /// Exactly ten digits when given; null or empty passes.
        /// </summary>
        [RegularExpression("\\d{10}", ErrorMessage = "CPR-nummer skal være 10 cifre uden tegn.")]
        public string? Cpr { get; set; }

        [RegularExpression("\\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
        public string? Cvr { get; set; }

        /// <summary>
        /// Starts empty so ShowRoles can call Any without a null check, unless a caller assigns
        /// null.
        /// </summary>
        public List<UserCompanyRoleModel> UserCompanyRoles { get; set; } = new ();

        /// <summary>
        /// True only with a non-null Cvr and at least one role; an empty Cvr string still counts as
        /// set.
        /// </summary>
        public bool ShowRoles => this.Cvr != null && UserCompanyRoles.Any();

        public bool UserCanEditMasterData { get; set; }

        public DateTimeOffset? LastLogin { get; set; }

        [StringLength(50, ErrorMessage = "Adressen må højst være 50 tegn lang.")]
        public string? Address { get; set; }

        [StringLength(25, ErrorMessage = "Bynavnet må højst være 25 tegn langt.")]
        public string? City { get; set; }

        [RegularExpression("\\d{4}", ErrorMessage = "Postnummeret skal være 4 cifre uden tegn.")]
        public string? PostalCode { get; set; }

        [StringLength(60, ErrorMessage = "Landet må højst være 60 tegn langt.")]
        public string? Country { get; set; }

        [StringLength(15, ErrorMessage = "Telefonnummeret må højst være 15 tegn langt.")]
        [Phone(ErrorMessage = "Det indtastede telefonnummer er ikke validt.")]
        public string? PhoneNumber { get; set; }

        public bool DisableEmailNotifications { get; set; }

        public bool EmailIsEmpty => string.IsNullOrEmpty(Email);

        /// <summary>
        /// Depends only on Email being non-empty; the address and phone fields play no part.
        /// </summary>
        public bool IsProfileComplete => !EmailIsEmpty;

        /// <summary>
        /// Builds a new PostalAddress on each call, so changes to it don't touch this model.
        /// </summary>
        public PostalAddress GetPostalAddress() => new()
        {
            Address = Address,
            PostalCode = PostalCode,
            City = City,
            Country = Country
        };
    }
}
