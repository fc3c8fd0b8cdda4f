/*
 * Clinical photos per patient, tagged at the Clinical level. Photos are uploaded as
 * ClinicalPhotoDto, their image bytes are read through a separate call, annotations are saved as a
 * string, and photos can be deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalPhotoService
{
    Task<OperationResult<IEnumerable<ClinicalPhotoDto>>> GetPatientPhotosAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicalPhotoDto>> UploadPhotoAsync(ClinicalPhotoDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<byte[]>> GetPhotoDataAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> SaveAnnotationsAsync(Guid id, string annotations, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePhotoAsync(Guid id, CancellationToken cancellationToken = default);
}
