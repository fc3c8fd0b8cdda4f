using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Servicio del módulo de cierre de caja diario.
/// Calcula la vista calculada (sistema) de un día y los cierres manuales, permite guardar/cerrar/reabrir el día
/// y consultar histórico de cierres. Legacy: FormCierreCaja.cs (LlenarHojaCajaDia, ListarDia,
/// eliminarFichero, ListHistoricoCierreDiario, ListandoHistorioCierreCajaManual).
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface ICashClosingService
{
    /// <summary>Vista completa del día: sesiones de caja, pagos calculados agrupados por forma de pago, gastos y cierres manuales.</summary>
    Task<OperationResult<CashDayDto>> GetDayAsync(DateTime date, Guid? branchId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cierra el día: reemplaza los cierres manuales (Source=Manual) guardados para la fecha y marca el día
    /// como cerrado y cierra todas las sesiones de caja abiertas del día.
    /// </summary>
    Task<OperationResult<CashDayDto>> CloseDayAsync(CashClosingSaveDto dto, [RemoteCaller] Guid? closedByUserId = null, CancellationToken cancellationToken = default);

    /// <summary>Reabre el día: elimina el día y sus cierres manuales. Solo administradores.</summary>
    [RemoteAccess(RemoteAccess.Administration)]
    Task<OperationResult<CashDayDto>> ReopenDayAsync(DateTime date, Guid? branchId = null, [RemoteCaller] Guid? reopenedByUserId = null, CancellationToken cancellationToken = default);

    /// <summary>Lista días con cierre (o día vacío) dentro de un rango de fechas.</summary>
    Task<OperationResult<List<CashClosingSummaryDto>>> GetClosingsAsync(DateTime from, DateTime to, Guid? branchId = null, CancellationToken cancellationToken = default);
}
