/*
 * Kinds of C-CDA clinical document, from a CCD to a progress note.
 */
namespace ValmeRex.Data.Models;

public enum CcdaDocumentType
{
    CCD,
    DischargeSummary,
    ReferralNote,
    TransferSummary,
    ProgressNote
}
