using System.Text.Json;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// One action of an automated workflow, stored as a JSON list in AutomatedWorkflow.ActionsJson.
/// Type "SendMessage" sends Message; type "CreateTask" creates a task titled TaskTitle due
/// TaskDueDays days later.
/// </summary>
public class WorkflowActionDto
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public string Type { get; set; } = "SendMessage";
    public string? Message { get; set; }
    public string? TaskTitle { get; set; }
    public int TaskDueDays { get; set; }

    /// <summary>Reads an actions list; blank or unreadable JSON gives an empty list.</summary>
    public static List<WorkflowActionDto> Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            return JsonSerializer.Deserialize<List<WorkflowActionDto>>(json, JsonOptions)?
                .Where(a => a is not null).ToList() ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    public static string Serialize(IEnumerable<WorkflowActionDto> actions) =>
        JsonSerializer.Serialize(actions, JsonOptions);
}

public class WorkflowExecutionLogDto
{
    public Guid Id { get; set; }
    public Guid WorkflowId { get; set; }
    public string? WorkflowName { get; set; }
    public Guid PatientId { get; set; }
    public DateTime ExecutedAt { get; set; }
    public bool Success { get; set; }
    public string? ResultMessage { get; set; }
}
