/*
 * BBR card model that adds a status and a start time to the shared case card fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class BbrCaseCardModel : CaseCardModel
{
    [Required]
    public BbrStatusEnum Status { get; set; }

    [Required]
    public DateTimeOffset StartedTime { get; set; }
}
