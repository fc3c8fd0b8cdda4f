/*
 * Central patient record with code, birth and creation dates, address, three phone fields, email,
 * optional gender and blood type, and the patient's conditions and bookings.
 */
namespace ValmeRex.Data.Models
{
    public class Patient : NamedEntity
    {
        public string Code { get; set; } = string.Empty;
        public DateTime BirthDate { get; set; }
        public DateTime CreateDate { get; set; }
        public string? Address { get; set; }
        public string? Phone01 { get; set; }
        public string? Phone02 { get; set; }
        public string? Phone03 { get; set; }
        public string? Email { get; set; }
        public Guid? GenderId { get; set; }
        public Guid? BloodTypeId { get; set; }

        public Gender? Gender { get; set; }
        public BloodType? BloodType { get; set; }
        public ICollection<PatientCondition> Conditions { get; set; } = new List<PatientCondition>();
        public ICollection<Booking> Bookings { get; set; } = new List<Booking>();

        /// <summary>
        /// Whole years since BirthDate, as of today. Not stored.
        /// </summary>
        public int Age => DateTime.Today.Year - BirthDate.Year - (BirthDate.Date > DateTime.Today.AddYears(-(DateTime.Today.Year - BirthDate.Year)) ? 1 : 0);

        /// <summary>
        /// The first phone number. Not stored.
        /// </summary>
        public string? Phone => Phone01;
    }
}
