namespace ValmeRex.Services.DTOs;

/// <summary>
/// An outbound email — the to-address, subject, and both a plain-text and an
/// HTML rendering of the body. An SMTP provider is free to send either.
/// </summary>
/// <param name="To">The recipient's email address.</param>
/// <param name="Subject">The email subject line.</param>
/// <param name="TextBody">The plain-text body.</param>
/// <param name="HtmlBody">The HTML body.</param>
public sealed record EmailMessage(string To, string Subject, string TextBody, string HtmlBody);
