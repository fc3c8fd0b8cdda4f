/*
 * A message in a patient portal account's thread. IsFromPatient gives its direction and IsRead its
 * read state.
 */
namespace ValmeRex.Data.Models
{
    public class PortalMessage : BaseEntity
    {
        public Guid PatientPortalAccountId { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public bool IsFromPatient { get; set; }
        public bool IsRead { get; set; }
    }
}
