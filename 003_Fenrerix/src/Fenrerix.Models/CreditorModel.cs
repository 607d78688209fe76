/*
 * Creditor input model: only Name is required, up to 50 characters. CPR, CVR and comment are
 * optional with maximum lengths only, and the three flags start false.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class CreditorModel
{
    /// <summary>
    /// May stay null; no validation applies to it.
    /// </summary>
    public Guid? CreditorCaseCardId { get; set; }
    [Required(ErrorMessage = "Navn skal angives.")]
    [StringLength(50, ErrorMessage = "Navnet må højst være 50 tegn langt.")]
    public string? Name { get; set; }

    [StringLength(10, ErrorMessage = "CPR skal være 10 tegn langt.")]
    public string? Cpr { get; set; }

    [StringLength(8, ErrorMessage = "CVR skal være 8 tegn langt.")]
    public string? Cvr { get; set; }
    [StringLength(50, ErrorMessage = "Kommentaren må højst være 50 tegn lang.")]
    public string? Comment { get; set; }
    public bool IsForeign { get; set; } = false;
    public bool IsApproved { get; set; } = false;
    public bool IsDeactivated { get; set; } = false;
}
