namespace ValmeRex.Services.DTOs;

/// <summary>
/// Tasks split into the four board columns.
/// </summary>
public class TaskBoardDto
{
    public List<ClinicTaskDto> Todo { get; set; } = new();
    public List<ClinicTaskDto> InProgress { get; set; } = new();
    public List<ClinicTaskDto> Review { get; set; } = new();
    public List<ClinicTaskDto> Completed { get; set; } = new();
}
