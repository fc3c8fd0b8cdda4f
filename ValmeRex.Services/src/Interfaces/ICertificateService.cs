/*
 * Certificate operations, tagged for remote access at the Patients level, covering each patient's
 * certificates and the templates behind them. A certificate is created from its own create DTO.
 * Templates use the same CertificateTemplateDto for both create and update, so an update must
 * carry its target inside the DTO.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Patients)]
public interface ICertificateService
{
    Task<OperationResult<IEnumerable<MedicalCertificateDto>>> GetCertificatesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicalCertificateDto>> GetCertificateByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicalCertificateDto>> CreateCertificateAsync(MedicalCertificateCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteCertificateAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<CertificateTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<CertificateTemplateDto>> CreateTemplateAsync(CertificateTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CertificateTemplateDto>> UpdateTemplateAsync(CertificateTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other members, the number comes back as a bare string with no OperationResult, so
    /// a failure cannot be reported through a result status.
    /// </summary>
    Task<string> GenerateCertificateNumberAsync(CancellationToken cancellationToken = default);
}
