/*
 * An entity with no members beyond those of BaseEntity.
 */
namespace ValmeRex.Data.Models
{
    public class PlanInstallment : BaseEntity
    {
    }
}
