/*
 * Stages of an intake form, from draft to completed or expired.
 */
namespace ValmeRex.Data.Models;

public enum IntakeFormStatus
{
    Draft,
    Sent,
    Completed,
    Expired
}
