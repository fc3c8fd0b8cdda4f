/*
 * Categories for order sets, with Custom as the last value, 5.
 */
namespace ValmeRex.Data.Models;

public enum OrderSetCategory
{
    LabWorkup,
    MedicationProtocol,
    PreOp,
    PostOp,
    Screening,
    Custom
}
