/*
 * Declares access to the material list attached to a medical service. Reading uses FrontDesk
 * access, and saving carries a stricter Administration attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IServiceMaterialService
{
    Task<OperationResult<List<ServiceMaterialDto>>> GetMaterialsAsync(Guid medicalServiceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Save takes a whole list for one service id and returns a list.
    /// </summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult<List<ServiceMaterialDto>>> SaveMaterialsAsync(Guid medicalServiceId, List<ServiceMaterialDto> materials, CancellationToken cancellationToken = default);
}
