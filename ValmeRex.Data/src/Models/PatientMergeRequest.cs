/*
 * A BaseEntity subclass that declares no members of its own.
 */
namespace ValmeRex.Data.Models
{
    public class PatientMergeRequest : BaseEntity
    {
    }
}
