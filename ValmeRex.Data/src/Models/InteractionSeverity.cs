/*
 * Severity grades for interactions, rising from Minor (0) to Contraindicated (3).
 */
namespace ValmeRex.Data.Models;

public enum InteractionSeverity
{
    Minor,
    Moderate,
    Major,
    Contraindicated,
}
