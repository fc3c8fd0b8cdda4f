/*
 * Describes employees and their jobs. The read shape adds the job name and a linked user id. The
 * create-or-update shape takes a nullable Id and an optional Code instead. Branch membership
 * travels as a list of branch ids that starts empty. The job shapes hold a name and a description,
 * and only the read side has the id.
 */
namespace ValmeRex.Services.DTOs;

public class EmployeeDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Guid? JobId { get; set; }
    public string? JobName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public DateTime? HireDate { get; set; }
    public bool IsActive { get; set; }
    public bool IsClinician { get; set; }
    /// <summary>
    /// Nullable on both shapes, so a missing commission stays null and is not the same as zero
    /// percent.
    /// </summary>
    public decimal? CommissionPercent { get; set; }
    public Guid? UserId { get; set; }
    public List<Guid> BranchIds { get; set; } = new();
}

public class EmployeeCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = string.Empty;
    public Guid? JobId { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public DateTime? HireDate { get; set; }
    public bool IsActive { get; set; }
    public bool IsClinician { get; set; }
    public decimal? CommissionPercent { get; set; }
    public List<Guid> BranchIds { get; set; } = new();
}

public class JobDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}

public class JobCreateUpdateDto
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}
