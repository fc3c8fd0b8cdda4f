namespace ValmeRex.Services;

/// <summary>
/// How well a caller number matches a phone field. Values rise with strength, None lowest.
/// </summary>
public enum PhoneNumberMatch
{
    None,
    Suffix,
    Exact
}
