using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces
{
    /// <summary>
    /// Interfaz del servicio de copias de seguridad
    /// </summary>
    [RemoteService(RemoteAccess.Administration)]
    public interface IBackupService
    {
        /// <summary>
        /// Obtiene la lista de copias de seguridad
        /// </summary>
        Task<List<BackupRecordDto>> GetBackupsAsync(string? type = null, string? status = null);

        /// <summary>
        /// Obtiene una copia de seguridad por ID
        /// </summary>
        Task<BackupRecordDto?> GetBackupByIdAsync(Guid id);

        /// <summary>
        /// Crea una nueva copia de seguridad manual
        /// </summary>
        Task<BackupRecordDto> CreateBackupAsync(CreateBackupDto dto, [RemoteCaller] Guid? userId = null);

        /// <summary>
        /// Elimina una copia de seguridad
        /// </summary>
        Task<bool> DeleteBackupAsync(Guid id);

        /// <summary>
        /// Restaura la base de datos desde una copia de seguridad
        /// </summary>
        Task<bool> RestoreBackupAsync(RestoreBackupDto dto);

        /// <summary>
        /// Verifica la integridad de una copia de seguridad
        /// </summary>
        Task<bool> VerifyBackupAsync(Guid id);

        /// <summary>
        /// Descarga el contenido de una copia de seguridad
        /// </summary>
        Task<byte[]?> DownloadBackupAsync(Guid id);

        /// <summary>
        /// Obtiene la configuración de copias de seguridad
        /// </summary>
        Task<BackupSettingsDto> GetSettingsAsync();

        /// <summary>
        /// Actualiza la configuración de copias de seguridad
        /// </summary>
        Task<BackupSettingsDto> UpdateSettingsAsync(BackupSettingsDto dto);

        /// <summary>
        /// Obtiene estadísticas de copias de seguridad
        /// </summary>
        Task<BackupStatisticsDto> GetStatisticsAsync();

        /// <summary>
        /// Procesa copias de seguridad programadas pendientes
        /// (Llamado por background job)
        /// </summary>
        [RemoteAccess(RemoteAccess.ServerOnly)]
        Task ProcessScheduledBackupsAsync();
    }
}
