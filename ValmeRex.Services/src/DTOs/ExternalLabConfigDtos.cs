/*
 * Describes an external lab connection by name, code, endpoint and protocol. An API key can be
 * supplied through the create-or-update shape. The read shape has no field for the key, so it
 * never carries it back.
 */
namespace ValmeRex.Services.DTOs;

public class ExternalLabConfigDto
{
    public Guid Id { get; set; }
    public string LabName { get; set; } = string.Empty;
    public string LabCode { get; set; } = string.Empty;
    public string? EndpointUrl { get; set; }
    public string? Protocol { get; set; }
    public bool IsActive { get; set; }
}

public class ExternalLabConfigCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string LabName { get; set; } = string.Empty;
    public string LabCode { get; set; } = string.Empty;
    public string? EndpointUrl { get; set; }
    public string? ApiKey { get; set; }
    public string? Protocol { get; set; }
    public bool IsActive { get; set; }
}
