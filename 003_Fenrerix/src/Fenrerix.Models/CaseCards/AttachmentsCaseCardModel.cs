/*
 * Attachments card model whose only own field, Title, must be non-blank and at most 50 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards
{
    public class AttachmentsCaseCardModel : CaseCardModel
    {
        [Required]
        [StringLength(50)]
        public string Title { get; set; }
    }
}
