/*
 * Records one run of a purge: the entity type and action, when it ran, how many records it
 * touched, and whether it succeeded, with an optional error message.
 */
namespace ValmeRex.Services.DTOs;

public class PurgeLogDto
{
    public string Action { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    public DateTime ExecutedAt { get; set; }
    public Guid Id { get; set; }
    public bool IsSuccessful { get; set; }
    public string? PolicyName { get; set; }
    public int RecordsAffected { get; set; }
}
