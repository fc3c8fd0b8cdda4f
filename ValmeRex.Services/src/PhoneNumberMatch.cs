namespace ValmeRex.Services;

/// <summary>
/// Strength of a phone-number match; values rise with strength, so None is lowest and Exact
/// beats Suffix.
/// </summary>
public enum PhoneNumberMatch
{
    None,
    Suffix,
    Exact
}
