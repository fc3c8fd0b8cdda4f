using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Servicio unificado de vistas del calendario (agenda diaria, vista semanal y calendario mensual).
/// Agrega los datos de Booking, Examination y CareEpisode en un contrato único por vista.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface ICalendarService
{
    /// <summary>Eventos del calendario que solapan el rango [start, end).</summary>
    Task<List<CalendarEventDto>> GetEventsAsync(DateTime start, DateTime end);

    /// <summary>Vista de agenda diaria para la fecha indicada.</summary>
    Task<CalendarDayDto> GetDayAsync(DateTime date);

    /// <summary>Vista semanal (7 días) a partir de <paramref name="weekStart"/>.</summary>
    Task<CalendarWeekDto> GetWeekAsync(DateTime weekStart);

    /// <summary>Vista mensual (cuadrícula lunes–domingo) para el año/mes indicado.</summary>
    Task<CalendarMonthDto> GetMonthAsync(int year, int month);

    /// <summary>Huecos libres en la agenda de la fecha indicada.</summary>
    Task<List<DateTime>> GetAvailableSlotsAsync(DateTime date, int durationMinutes = 30);
}
