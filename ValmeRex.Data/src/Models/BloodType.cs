/*
 * A blood type that adds nothing beyond what NamedEntity provides.
 */
namespace ValmeRex.Data.Models;

public class BloodType : NamedEntity
{
}
