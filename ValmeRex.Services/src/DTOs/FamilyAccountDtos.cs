/*
 * Describes a family account: a primary patient, an optional credit limit, a current balance, a
 * status and the account's members. The create-or-update shape sets only the name, the primary
 * patient, the limit and the notes, so balance and status are not set through it. Members are
 * added one at a time through a shape that names the account and the patient.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class FamilyAccountDto
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public Guid PrimaryPatientId { get; set; }
    public string PrimaryPatientName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an account can have no limit at all, which differs from a limit of zero.
    /// </summary>
    public decimal? CreditLimit { get; set; }
    public decimal CurrentBalance { get; set; }
    public FamilyAccountStatus Status { get; set; }
    public List<FamilyAccountMemberDto> Members { get; set; } = new();
}

public class FamilyAccountCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public Guid PrimaryPatientId { get; set; }
    public decimal? CreditLimit { get; set; }
    public string? Notes { get; set; }
}

public class FamilyAccountMemberDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public DateTime JoinedDate { get; set; }
}

public class FamilyAccountMemberCreateDto
{
    public Guid FamilyAccountId { get; set; }
    public Guid PatientId { get; set; }
}
