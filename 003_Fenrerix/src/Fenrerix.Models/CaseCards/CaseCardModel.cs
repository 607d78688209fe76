/*
 * Abstract base for the case card models, carrying the card id, a header that starts as an empty
 * string, permission flags, the card type and who last changed it.
 */
using Fenrerix.Domain.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards
{
    public abstract class CaseCardModel
    {
        public string CaseCardHeader { get; set; } = "";
        public Guid CaseCardId { get; set; }

        public bool AllowAttachments { get; set; }

        public bool UserIsAllowedToModify { get; set; }

        public bool UserIsAllowedToDelete { get; set; }

        public CaseCardType CaseCardType { get; set; }

        public UserTransactionInfo LastChangeTransaction { get; set; }
    }
}
