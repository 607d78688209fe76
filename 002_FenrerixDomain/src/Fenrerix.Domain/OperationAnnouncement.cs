/*
 * Titled announcement with a message and an active-from to active-to time window; every field is
 * marked required.
 */
namespace Fenrerix.Domain;

public class OperationAnnouncement
{
    [Required]
    public Guid Id { get; set; }
    [Required]
    public string Title { get; set; } = null!;
    [Required]
    public string Message { get; set; } = null!;
    [Required]
    public DateTimeOffset ActiveFrom { get; set; }
    [Required]
    public DateTimeOffset ActiveTo { get; set; }
}
