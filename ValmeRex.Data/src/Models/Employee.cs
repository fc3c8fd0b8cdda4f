namespace ValmeRex.Data.Models;

public class Employee : NamedEntity
{
    public string? Code { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public DateTime? HireDate { get; set; }
    public bool IsActive { get; set; }
    public bool IsClinician { get; set; }
    public decimal? CommissionPercent { get; set; }
    /// <summary>
    /// The branches this employee works in, as written by EmployeeBranches.Format.
    /// </summary>
    public string? BranchIdsJson { get; set; }
    public Guid? JobId { get; set; }
    public Guid? UserId { get; set; }

    public virtual Job? Job { get; set; }
}
