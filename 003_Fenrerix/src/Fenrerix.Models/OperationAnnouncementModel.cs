/*
 * Operation announcement form in which title, message and both active dates are required. The
 * dates are nullable so that Required rejects unset values.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class OperationAnnouncementModel
{
    public Guid? Id { get; set; }
    
    [Required(ErrorMessage = "Titel skal angives")]
    public string Title { get; set; }

    [Required(ErrorMessage = "Meddelelse skal angives")]
    public string Message { get; set; }

    [Required(ErrorMessage = "Aktiv fra skal angives")]
    public DateTimeOffset? ActiveFrom { get; set; }

    [Required(ErrorMessage = "Aktiv til skal angives")]
    public DateTimeOffset? ActiveTo { get; set; }
}
