// Stands in for the SMTP server the ValmeRex server sends its mails to (Email:Host/Email:Port):
// netDumbster, the SMTP sink the tests use, listening on OutsideServices:SmtpPort. Nothing is
// delivered; GET /mail lists what it received (to, subject, text body with its links).
using System.Text.RegularExpressions;
using netDumbster.smtp;
using static ValmeRex.OutsideServices.StandInJson;

namespace ValmeRex.OutsideServices.Mail;

public sealed partial class MailSinkStandIn : IDisposable
{
    private readonly SimpleSmtpServer _smtp;

    public MailSinkStandIn(int port)
    {
        _smtp = Configuration.Configure().WithAddress(System.Net.IPAddress.Loopback).WithPort(port).Build();
    }

    public void Map(IEndpointRouteBuilder app) => app.MapGet("/mail", MailPage);

    private IResult MailPage()
    {
        var mails = _smtp.ReceivedEmail.Select(m =>
            $"<section><h2>{Html(m.Subject ?? string.Empty)}</h2>" +
            $"<p>To: {Html(string.Join(", ", m.ToAddresses.Select(a => a.Address)))}</p>" +
            $"<pre>{Link().Replace(Html(TextBody(m)), "<a href=\"$0\">$0</a>")}</pre></section><hr>");
        return Results.Content("<!doctype html><html><body><h1>Mails received (local SMTP stand-in)</h1>" +
            $"<p>{_smtp.ReceivedEmailCount} mail(s)</p>{string.Concat(mails)}</body></html>", "text/html; charset=utf-8");
    }

    /// <summary>The plain-text part (the server also sends an HTML view of the same text).</summary>
    private static string TextBody(SmtpMessage mail) =>
        (mail.MessageParts.FirstOrDefault(p => p.HeaderData.Contains("text/plain", StringComparison.OrdinalIgnoreCase))
         ?? mail.MessageParts.FirstOrDefault())?.BodyData ?? string.Empty;

    [GeneratedRegex("https?://[^\\s<\"]+")]
    private static partial Regex Link();

    public void Dispose() => _smtp.Stop();
}
