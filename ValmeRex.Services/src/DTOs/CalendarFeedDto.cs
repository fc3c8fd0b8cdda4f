namespace ValmeRex.Services.DTOs;

/// <summary>
/// A doctor's calendar subscription link. The client exposes the
/// <see cref="Url"/> value directly (e.g. <c>https://&lt;host&gt;/cal/&lt;token&gt;.ics</c>)
/// — it already carries the per-feed token in the path.
/// </summary>
public class CalendarFeedDto
{
    /// <summary>
    /// Id identifies the feed; the token itself travels in Url, not in a separate property.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>Relative token path: <c>/cal/&lt;token&gt;.ics</c>. Combined with
    /// the web client's origin to form the absolute subscription URL.</summary>
    public string Url { get; set; } = string.Empty;
}
