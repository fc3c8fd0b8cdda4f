/*
 * Identifies a caller from a phone number by fetching up to 50 patients that share a digit search
 * key, checking each patient's three stored phones with PhoneNumberMatcher, and keeping those that
 * match. The surviving matches are then given booking data from a single query: the nearest
 * pending booking and the latest visit. Results are ordered with exact matches first, then by
 * soonest upcoming booking, most recent visit and name, and capped at ten. Exceptions raised
 * during the lookup come back as a failed OperationResult carrying the exception message.
 */
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Finds patients and pending bookings from a remote caller's phone number.
/// </summary>
public class CallerIdService : ICallerIdService
{
    /// <summary>
    /// CandidateLimit caps the repository fetch before matching in memory, so candidates beyond 50
    /// are never scored. MatchLimit caps only the sorted output.
    /// </summary>
    private const int CandidateLimit = 50;
    private const int MatchLimit = 10;

    private readonly IPatientRepository _patientRepository;
    private readonly IBookingRepository _bookingRepository;

    public CallerIdService(
        IPatientRepository patientRepository,
        IBookingRepository bookingRepository)
    {
        _patientRepository = patientRepository;
        _bookingRepository = bookingRepository;
    }

    public async Task<OperationResult<CallerIdentificationDto>> IdentifyCallerAsync(
        string phoneNumber,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return OperationResult<CallerIdentificationDto>.Failure("A phone number is required.");

        try
        {
            var identification = new CallerIdentificationDto
            {
                PhoneNumber = phoneNumber.Trim()
            };

            var searchKey = PhoneNumberMatcher.SearchKey(phoneNumber);
            // A missing search key is not an error. The caller still gets success with the trimmed
            // number and an empty match list.
            if (searchKey == null)
                return OperationResult<CallerIdentificationDto>.Success(identification);

            var candidates = await _patientRepository.FindPatientsByPhoneDigitsAsync(
                searchKey, CandidateLimit, cancellationToken);

            // OfType removes the nulls that MatchPatient returns for candidates none of whose
            // phones match.
            var matches = candidates
                .Select(patient => MatchPatient(patient, phoneNumber))
                .OfType<CallerMatchDto>()
                .ToList();

            if (matches.Count == 0)
                return OperationResult<CallerIdentificationDto>.Success(identification);

            await AddBookingSummariesAsync(matches, cancellationToken);

            // Missing dates are replaced so they sort last. No upcoming booking becomes MaxValue
            // and no visit becomes MinValue under the descending sort. For example, among exact
            // matches, a patient booked tomorrow precedes one with no booking. Take runs after
            // sorting, so the ten best are kept.
            identification.Matches = matches
                .OrderByDescending(match => match.IsExactMatch)
                .ThenBy(match => match.UpcomingBookingDate ?? DateTime.MaxValue)
                .ThenByDescending(match => match.LastVisitDate ?? DateTime.MinValue)
                .ThenBy(match => match.Name, StringComparer.CurrentCultureIgnoreCase)
                .Take(MatchLimit)
                .ToList();

            return OperationResult<CallerIdentificationDto>.Success(identification);
        }
        catch (Exception exception)
        {
            // Only the message survives. The exception type and stack trace are not returned.
            return OperationResult<CallerIdentificationDto>.Failure(exception.Message);
        }
    }

    private static CallerMatchDto? MatchPatient(
        Data.Models.Patient patient,
        string phoneNumber)
    {
        string? matchedPhone = null;
        var bestMatch = PhoneNumberMatch.None;

        foreach (var candidatePhone in new[] { patient.Phone01, patient.Phone02, patient.Phone03 })
        {
            var candidateMatch = PhoneNumberMatcher.Compare(phoneNumber, candidatePhone);
            // This relies on PhoneNumberMatch values ordering from None upward. The strict
            // comparison keeps the earliest slot on ties, so Phone01 wins over an equally strong
            // Phone03.
            if (candidateMatch <= bestMatch)
                continue;

            bestMatch = candidateMatch;
            matchedPhone = candidatePhone;
        }

        if (bestMatch == PhoneNumberMatch.None)
            return null;

        return new CallerMatchDto
        {
            PatientId = patient.Id,
            Code = patient.Code,
            Name = patient.Name,
            Age = patient.Age,
            MatchedPhone = matchedPhone,
            IsExactMatch = bestMatch == PhoneNumberMatch.Exact
        };
    }

    private async Task AddBookingSummariesAsync(
        List<CallerMatchDto> matches,
        CancellationToken cancellationToken)
    {
        var patientIds = matches
            .Select(match => match.PatientId)
            .ToList();

        // One query covers all matched patients instead of one per match. The Contains call
        // filters by the ID list, and the projection with AsNoTracking loads only the fields used
        // below.
        var bookings = await _bookingRepository.Query()
            .AsNoTracking()
            .Where(booking =>
                booking.PatientId != null &&
                patientIds.Contains(booking.PatientId.Value))
            .Select(booking => new
            {
                booking.Id,
                PatientId = booking.PatientId!.Value,
                booking.Date,
                booking.StartDate,
                booking.Number,
                booking.IsAbsent,
                booking.IsExamined
            })
            .ToListAsync(cancellationToken);

        var today = DateTime.Today;

        foreach (var match in matches)
        {
            var patientBookings = bookings
                .Where(booking => booking.PatientId == match.PatientId)
                .ToList();

            // An upcoming booking is dated today or later and is neither examined nor absent, so a
            // booking for today that is already examined is skipped. Ties are broken by start
            // time, with a null start last, then by number.
            var upcomingBooking = patientBookings
                .Where(booking => booking.Date.Date >= today &&
                                  !booking.IsExamined &&
                                  !booking.IsAbsent)
                .OrderBy(booking => booking.Date)
                .ThenBy(booking => booking.StartDate ?? DateTime.MaxValue)
                .ThenBy(booking => booking.Number)
                .FirstOrDefault();

            if (upcomingBooking != null)
            {
                match.UpcomingBookingId = upcomingBooking.Id;
                match.UpcomingBookingDate = upcomingBooking.Date.Date;
                match.UpcomingBookingStart = upcomingBooking.StartDate;
                match.UpcomingBookingNumber = upcomingBooking.Number;
            }

            // Any examined booking counts as a visit, even one dated in the future, as does any
            // past booking not marked absent. The nullable cast makes Max return null instead of
            // throwing when nothing qualifies.
            match.LastVisitDate = patientBookings
                .Where(booking => booking.IsExamined ||
                                  (booking.Date.Date < today && !booking.IsAbsent))
                .Max(booking => (DateTime?)booking.Date.Date);
        }
    }
}
