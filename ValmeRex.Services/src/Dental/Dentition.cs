namespace ValmeRex.Services.Dental;

/// <summary>
/// Which arches a dental chart shows: the permanent teeth, both (mixed) or the primary teeth.
/// </summary>
public enum Dentition
{
    Permanent,
    Mixed,
    Primary
}
