// Builds the local stand-in server for the outside HTTP services ValmeRex calls (Stripe API, Paymob,
// Meta WhatsApp Graph API, Google sign-in, the medication catalog CSV), and the SMTP sink when
// OutsideServices:SmtpPort is set. Used by Program (dotnet run) and by OutsideServicesHost (in-process, from tests).
using ValmeRex.OutsideServices.Catalog;
using ValmeRex.OutsideServices.Google;
using ValmeRex.OutsideServices.Mail;
using ValmeRex.OutsideServices.Paymob;
using ValmeRex.OutsideServices.Stripe;
using ValmeRex.OutsideServices.WhatsApp;

namespace ValmeRex.OutsideServices;

public sealed class OutsideServicesApp
{
    public OutsideServicesApp(OutsideServicesOptions options)
    {
        Options = options;
        Webhooks = new WebhookSender();
        Stripe = new StripeStandIn(options, Webhooks);
        Paymob = new PaymobStandIn(options, Webhooks);
        WhatsApp = new MetaGraphStandIn(options, Webhooks);
        Google = new GoogleOAuthStandIn(options);
        Mail = options.SmtpPort > 0 ? new MailSinkStandIn(options.SmtpPort) : null;
    }

    public OutsideServicesOptions Options { get; }
    public WebhookSender Webhooks { get; }
    public StripeStandIn Stripe { get; }
    public PaymobStandIn Paymob { get; }
    public MetaGraphStandIn WhatsApp { get; }
    public GoogleOAuthStandIn Google { get; }
    /// <summary>The SMTP sink; null unless <see cref="OutsideServicesOptions.SmtpPort"/> is set.</summary>
    public MailSinkStandIn? Mail { get; }

    public void Map(IEndpointRouteBuilder app)
    {
        Stripe.Map(app);
        Paymob.Map(app);
        WhatsApp.Map(app);
        Google.Map(app);
        Mail?.Map(app);
        MedicationCatalogStandIn.Map(app);
        app.MapGet("/_test/deliveries", () => Results.Json(Webhooks.Deliveries));
        app.MapGet("/_test/health", () => Results.Text("ok"));
    }
}
