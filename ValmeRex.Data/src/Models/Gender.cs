/*
 * Defines Gender as a NamedEntity with no members of its own.
 */
namespace ValmeRex.Data.Models;

public class Gender : NamedEntity
{
}
