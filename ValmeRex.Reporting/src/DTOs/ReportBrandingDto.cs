/*
 * Carries the clinic name, optional contact details and header or footer text, plus display
 * switches. Patient age and doctor signature are shown by default, while the logo is hidden by
 * default.
 */
namespace ValmeRex.Reporting.DTOs
{
    public class ReportBrandingDto
    {
        public string ClinicName { get; set; } = string.Empty;
        public string? ClinicAddress { get; set; }
        public string? ClinicPhone { get; set; }
        public bool ShowLogo { get; set; }
        public bool ShowPatientAge { get; set; } = true;
        public bool ShowDoctorSignature { get; set; } = true;
        public string? PrescriptionHeader { get; set; }
        public string? PrescriptionFooter { get; set; }
    }
}
