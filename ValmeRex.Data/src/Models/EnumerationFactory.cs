namespace ValmeRex.Data.Models;

/// <summary>
/// A named counter that hands out sequential codes such as patient codes and invoice numbers.
/// CurrentValue holds the last number given out, as text; a value is Prefix plus the number
/// padded with zeros to Padding digits.
/// </summary>
public class EnumerationFactory : BaseEntity
{
    public string Key { get; set; }
    public string CurrentValue { get; set; } = "0";
    public string? Prefix { get; set; }
    public int Padding { get; set; } = 6;

    /// <summary>
    /// Advances the counter by one and returns the new value. An unparsable CurrentValue counts as 0.
    /// </summary>
    public string GenerateNextValue()
    {
        var number = int.TryParse(CurrentValue, out var parsed) ? parsed : 0;
        number++;
        CurrentValue = number.ToString();
        ModifiedAt = DateTime.UtcNow;
        return (Prefix ?? "") + number.ToString().PadLeft(Padding, '0');
    }

    /// <summary>
    /// Sets the counter to a value given out elsewhere, with or without the prefix. A value whose
    /// number cannot be read leaves the counter unchanged.
    /// </summary>
    public void SetCurrentValue(string value)
    {
        var text = value?.Trim() ?? "";
        if (!string.IsNullOrEmpty(Prefix) && text.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            text = text[Prefix.Length..];

        if (!int.TryParse(text, out var number)) return;

        CurrentValue = number.ToString();
        ModifiedAt = DateTime.UtcNow;
    }
}
