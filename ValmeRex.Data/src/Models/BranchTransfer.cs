/*
 * Declares no members of its own, so everything it has comes from BaseEntity.
 */
namespace ValmeRex.Data.Models;

public class BranchTransfer : BaseEntity
{
}
