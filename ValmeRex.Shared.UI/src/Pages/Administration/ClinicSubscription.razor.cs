using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Lets a clinic subscribe (one of the platform's selectable plans, monthly or
/// annually), switch plan, manage billing, and - when blocked - pay to restore access.
/// Backed by ValmeRexSubscriptionService; payment happens on Stripe's or PayMob's
/// hosted pages.
///
/// Reachable from /tenant-selection. On the desktop, a clinic other than the one
/// the desktop is logged into is sent to the website instead.
/// </summary>
[Authorize]
[Route("/subscription")]
[Route("/subscription/{TenantId:guid}")]
public class ClinicSubscription : ComponentBase, IDisposable
{
    /// <summary>The clinic whose subscription this is. When absent from the
    /// address, the clinic chosen in the session is used.</summary>
    [Parameter] public Guid? TenantId { get; set; }

    /// <summary>Set by Stripe Checkout's success_url.</summary>
    [SupplyParameterFromQuery(Name = "checkout")] public string? Checkout { get; set; }

    /// <summary>PayMob's redirection_url declares `success` as a bool, not Stripe's
    /// `checkout=success` token. Captured separately so the page can tell a
    /// Stripe return apart from a PayMob one - PayMob's counterpart to
    /// `Checkout=paymob` carrying the outcome.</summary>
    [SupplyParameterFromQuery(Name = "success")] public string? PaymobSuccess { get; set; }

    /// <summary>PayMob's merchant_order_id, echoed back verbatim - the reference
    /// matched against the invoice written for this purchase.</summary>
    [SupplyParameterFromQuery(Name = "merchant_order_id")] public string? PaymobReference { get; set; }

    [Inject] private CultureState CultureState { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ValmeRexSubscriptionService SubscriptionService { get; set; } = null!;

    // Disposed: OnInitializedAsync's tail awaits up to 30 seconds of
    // Task.Delay before it gives up confirming a checkout return (see
    // ConfirmCheckoutAsync) - a user can easily navigate away in that
    // window, and a still-running loop would call StateHasChanged on a
    // component that has already been disposed, which throws on the next
    // render cycle. This token is what cancels that loop's Task.Delay so
    // it stops immediately on navigation instead of polling a dead component.
    private readonly CancellationTokenSource _disposed = new();

    /// <summary>
    /// Together these bound the post-checkout wait to 10 × 3 s = 30 s, plus request time.
    /// </summary>
    private const int ConfirmAttempts = 10;
    private static readonly TimeSpan ConfirmInterval = TimeSpan.FromSeconds(3);

    private const string OpenInBrowserIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 4H5c-1.11 0-2 .9-2 2v12c0 1.1.89 2 2 2h4v-2H5V8h14v10h-4v2h4c1.1 0 2-.9 2-2V6c0-1.1-.89-2-2-2zm-7 6l-4 4h3v6h2v-6h3l-4-4z\"/>";
    private const string CreditCardIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";
    private const string OpenInNewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
    private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    private ClinicSubscriptionDto? _view;
    private string? _loadError;
    private string? _notice;
    private Severity _noticeSeverity = Severity.Info;
    private bool _busy;
    private bool _loading = true;
    private bool _annual;

    /// <summary>
    /// True on the desktop when the clinic being asked about is not the clinic
    /// this desktop is logged into - there the whole page is redirected to the
    /// website, which is the only place that clinic's billing can be read and
    /// changed. Decided before anything is loaded, because switching the clinic
    /// lives there.
    /// </summary>
    private bool _needsWebsite;

    /// <summary>
    /// Set the moment a payment page is opened in the browser on the desktop.
    /// Nothing on this machine learns about the outcome of that page, so the
    /// only way to know anything changed is to ask again - the Refresh button
    /// does that, and LoadAsync looks at this flag to say once that payment
    /// arrived rather than going quiet.
    /// </summary>
    private bool _waitingForBrowser;

    /// <summary>
    /// The CurrentPeriodEnd a checkout was started against, captured right
    /// before opening the payment page - how IsPaid tells a prepaid period
    /// that actually moved from the one that was there before.
    /// </summary>
    private DateTime? _periodEndBeforePayment;

    /// <summary>
    /// The `merchant_order_id` PayMob's own redirection_url echoes back - null
    /// on any other Checkout return (Stripe). This is the *exact* invoice to
    /// wait for on the prepaid path - IsPaid looks for THIS row specifically
    /// rather than "the latest PayMob invoice" (which could be an older,
    /// unrelated one).
    /// </summary>
    private string? _awaitedReference;

    /// <summary>
    /// A TenantId in the address overrides the session's selection, so the page can show a clinic
    /// other than the selected one.
    /// </summary>
    private Guid? ClinicId => TenantId ?? Session.SelectedTenant?.Id;

    /// <summary>
    /// Guid.Empty when the session has no user. The value is passed to the service as it is.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

    /// <summary>
    /// Offers a way into the clinic only when it is not blocked and is not already the session's
    /// subscription-eligible selected clinic.
    /// </summary>
    private bool CanOpenClinic =>
        _view is { IsBlocked: false } view
        && (Session.SelectedTenant is not { IsSubscriptionEligible: true } selected || selected.Id != view.TenantId);

    /// <summary>
    /// Hand-written render tree. Each sequence number must stay fixed to its call site and never be
    /// reused at another site, because Blazor's diff matches frames by them; renumbering makes it
    /// replace elements instead of updating them. Each state check returns early, so exactly one
    /// screen shows: loading, no clinic, website, load error, or the full page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", TextFragment(L["Subscription"]));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", L["Subscription"].Value);
        builder.AddComponentParameter(4, "Subtitle", _view?.ClinicName ?? L["SubscriptionSubtitle"].Value);
        builder.AddComponentParameter(5, "Eyebrow", L["Administration"].Value);
        builder.CloseComponent();

        // While loading nothing else renders, because ClinicId and _needsWebsite are not settled
        // until OnInitializedAsync has awaited the session.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(6);
            builder.AddComponentParameter(7, "Indeterminate", true);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.CloseComponent();
            return;
        }

        if (ClinicId is null)
        {
            builder.OpenComponent<MudAlert>(9);
            builder.AddComponentParameter(10, "Severity", Severity.Info);
            builder.AddComponentParameter(11, "ChildContent", TextFragment(L["ChooseClinicFirst"]));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(12);
            builder.AddComponentParameter(13, "Class", "mt-3");
            builder.AddComponentParameter(14, "Variant", Variant.Outlined);
            builder.AddComponentParameter(15, "Href", "/tenant-selection");
            builder.AddComponentParameter(16, "ChildContent", TextFragment(L["Tenants"]));
            builder.CloseComponent();
            return;
        }

        if (_needsWebsite)
        {
            builder.OpenComponent<MudAlert>(17);
            builder.AddComponentParameter(18, "Severity", Severity.Warning);
            builder.AddComponentParameter(19, "ChildContent", TextFragment(L["RenewOnWebsiteHint"]));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Class", "mt-3");
            builder.AddComponentParameter(22, "Variant", Variant.Filled);
            builder.AddComponentParameter(23, "Color", Color.Primary);
            builder.AddComponentParameter(24, "StartIcon", OpenInBrowserIcon);
            builder.AddComponentParameter(25, "Disabled", _busy);
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenOnWebsiteAsync));
            builder.AddComponentParameter(27, "ChildContent", TextFragment(L["RenewOnWebsite"]));
            builder.CloseComponent();
            return;
        }

        // Checked after ClinicId and _needsWebsite on purpose. Both of those paths return from
        // OnInitializedAsync without loading, so _view is null there and this error alert would
        // otherwise show with a null _loadError.
        if (_view is not { } view)
        {
            builder.OpenComponent<MudAlert>(28);
            builder.AddComponentParameter(29, "Severity", Severity.Error);
            builder.AddComponentParameter(30, "ChildContent", TextFragment(L.ServerMessage(_loadError)));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(31);
            builder.AddComponentParameter(32, "Class", "mt-3");
            builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddComponentParameter(34, "ChildContent", TextFragment(L["Retry"]));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "settings-page");

        if (_notice is { } notice)
        {
            builder.OpenComponent<MudAlert>(37);
            builder.AddComponentParameter(38, "Severity", _noticeSeverity);
            builder.AddComponentParameter(39, "ShowCloseIcon", true);
            // Closing clears only the notice. _waitingForBrowser stays set, so the next load can
            // still announce the payment.
            builder.AddComponentParameter(40, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => { _notice = null; }));
            builder.AddComponentParameter(41, "ChildContent", NoticeContent(notice));
            builder.CloseComponent();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "settings-grid");

        builder.OpenComponent<Section>(44);
        builder.AddComponentParameter(45, "Title", L["PlanAndBilling"].Value);
        builder.AddComponentParameter(46, "Bordered", true);
        builder.AddComponentParameter(47, "Actions", PlanAndBillingIcon);
        builder.AddComponentParameter(48, "ChildContent", PlanAndBillingContent(view));
        builder.CloseComponent();

        // The plan picker shows only without a paid subscription. For a prepaid clinic its title
        // offers renewal.
        if (!view.HasPaidSubscription)
        {
            builder.OpenComponent<Section>(49);
            builder.AddComponentParameter(50, "Title", (view.IsPrepaid ? L["RenewOrChangePlan"] : L["ChooseAPlan"]).Value);
            builder.AddComponentParameter(51, "Description", PlanHint());
            builder.AddComponentParameter(52, "Bordered", true);
            builder.AddComponentParameter(53, "Actions", AnnualSwitch);
            builder.AddComponentParameter(54, "ChildContent", PlanCards(view));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The invoice section is left out entirely when the list is empty, so no bare table header
        // appears.
        if (view.Invoices.Count > 0)
        {
            builder.OpenComponent<Section>(55);
            builder.AddComponentParameter(56, "Title", L["InvoiceHistory"].Value);
            builder.AddComponentParameter(57, "Bordered", true);
            builder.AddComponentParameter(58, "ChildContent", InvoiceTable(view));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private static RenderFragment TextFragment(string? text) => builder => builder.AddContent(0, text);

    private RenderFragment NoticeContent(string notice) => builder =>
    {
        builder.AddContent(0, notice);
        // The Refresh button appears only while a payment made in the browser is awaited; all
        // other notices are plain text.
        if (!_waitingForBrowser) return;

        builder.OpenComponent<MudButton>(1);
        builder.AddComponentParameter(2, "Class", "ms-2");
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Variant", Variant.Text);
        builder.AddComponentParameter(5, "Disabled", _busy);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddComponentParameter(7, "ChildContent", TextFragment(L["Refresh"]));
        builder.CloseComponent();
    };

    private RenderFragment PlanAndBillingIcon => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "settings-icon");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", CreditCardIcon);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment PlanAndBillingContent(ClinicSubscriptionDto view) => builder =>
    {
        if (!view.HasSubscription)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "ChildContent", TextFragment(L["NoSubscriptionNeeded"]));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(3, "dl");
            builder.AddAttribute(4, "class", "settings-system__list");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "settings-system__row");
            builder.OpenElement(7, "dt");
            builder.AddContent(8, L["Plan"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "dd");
            builder.AddContent(10, view.IsTrial ? L["FreeTrial"].Value : view.PlanName);
            builder.CloseElement();
            builder.CloseElement();

            if (view.Status is { } status)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "settings-system__row");
                builder.OpenElement(13, "dt");
                builder.AddContent(14, L["Status"].Value);
                builder.CloseElement();
                builder.OpenElement(15, "dd");
                builder.OpenComponent<StatusPill>(16);
                builder.AddComponentParameter(17, "Tone", Tone(status));
                builder.AddComponentParameter(18, "Label", StatusLabel(status));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (view.Price is { } price)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "settings-system__row");
                builder.OpenElement(21, "dt");
                builder.AddContent(22, L["Price"].Value);
                builder.CloseElement();
                builder.OpenElement(23, "dd");
                builder.AddAttribute(24, "class", "ds-tabular");
                builder.AddContent(25, PriceLabel(price, view.Currency, view.BillingInterval == SubscriptionBillingInterval.Annual));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (DateLine() is { } dateLine)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "settings-system__row");
                builder.OpenElement(28, "dt");
                builder.AddContent(29, dateLine.Label);
                builder.CloseElement();
                builder.OpenElement(30, "dd");
                builder.AddContent(31, FormatDate(dateLine.At));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Blocked takes precedence. The past-due warning shows only for an unblocked clinic whose
        // AccessExpiresAt is known.
        if (view.IsBlocked)
        {
            builder.OpenComponent<MudAlert>(32);
            builder.AddComponentParameter(33, "Severity", Severity.Error);
            builder.AddComponentParameter(34, "Dense", true);
            builder.AddComponentParameter(35, "Class", "mt-3");
            builder.AddComponentParameter(36, "ChildContent", BlockedContent(view));
            builder.CloseComponent();
        }
        else if (view.Status == SubscriptionStatus.PastDue && view.AccessExpiresAt is { } accessEnds)
        {
            builder.OpenComponent<MudAlert>(37);
            builder.AddComponentParameter(38, "Severity", Severity.Warning);
            builder.AddComponentParameter(39, "Dense", true);
            builder.AddComponentParameter(40, "Class", "mt-3");
            builder.AddComponentParameter(41, "ChildContent", TextFragment(L["PaymentPastDueAccessEnds", FormatDate(accessEnds)]));
            builder.CloseComponent();
        }

        if (view.HasPaidSubscription)
        {
            builder.OpenComponent<MudText>(42);
            builder.AddComponentParameter(43, "Typo", Typo.body2);
            builder.AddComponentParameter(44, "Class", "mud-text-secondary mt-3");
            builder.AddComponentParameter(45, "ChildContent", TextFragment(L["ManageBillingHint"]));
            builder.CloseComponent();
        }
        else if (view.IsPrepaid)
        {
            builder.OpenComponent<MudText>(46);
            builder.AddComponentParameter(47, "Typo", Typo.body2);
            builder.AddComponentParameter(48, "Class", "mud-text-secondary mt-3");
            builder.AddComponentParameter(49, "ChildContent", TextFragment(L["PrepaidRenewalHint"]));
            builder.CloseComponent();
        }

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "settings-actions mt-3");

        if (view.CanManageBilling)
        {
            builder.OpenComponent<MudButton>(52);
            builder.AddComponentParameter(53, "Variant", Variant.Filled);
            builder.AddComponentParameter(54, "Color", Color.Primary);
            builder.AddComponentParameter(55, "StartIcon", OpenInNewIcon);
            builder.AddComponentParameter(56, "Disabled", _busy);
            builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBillingPortalAsync));
            builder.AddComponentParameter(58, "ChildContent", TextFragment(L["ManageBilling"]));
            builder.CloseComponent();
        }

        if (CanOpenClinic)
        {
            builder.OpenComponent<MudButton>(59);
            builder.AddComponentParameter(60, "Variant", Variant.Outlined);
            builder.AddComponentParameter(61, "Href", "/tenant-selection");
            builder.AddComponentParameter(62, "ChildContent", TextFragment(L["OpenTheClinic"]));
            builder.CloseComponent();
        }

        builder.CloseElement();
    };

    private RenderFragment BlockedContent(ClinicSubscriptionDto view) => builder =>
    {
        builder.AddContent(0, L["ClinicBlockedUntilRenewed"].Value);
        // A blank or whitespace reason adds nothing under the fixed blocked message.
        if (string.IsNullOrWhiteSpace(view.BlockedReason)) return;

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "mt-1");
        builder.AddContent(3, L.ServerMessage(view.BlockedReason));
        builder.CloseElement();
    };

    private RenderFragment AnnualSwitch => builder =>
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "Label", L["BillAnnually"].Value);
        builder.AddComponentParameter(3, "Value", _annual);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _annual = value; }));
        builder.CloseComponent();
    };

    private RenderFragment PlanCards(ClinicSubscriptionDto view) => builder =>
    {
        if (view.Plans.Count == 0)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "ChildContent", TextFragment(L["NoPlansOnSale"]));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "plan-grid");

        foreach (var plan in view.Plans)
        {
            // The switch decides both which price shows and whether the plan can be chosen. A plan
            // lacking the selected interval keeps its card, but its button is disabled.
            var offered = _annual ? plan.OffersAnnual : plan.OffersMonthly;

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "plan-card " + (plan.IsCurrent ? "is-current" : ""));

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "plan-card__name");
            builder.AddContent(9, plan.Name);
            builder.CloseElement();

            if (offered)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "plan-card__price ds-tabular");
                builder.AddContent(12, PriceLabel(_annual ? plan.AnnualPrice : plan.MonthlyPrice, plan.Currency, _annual));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "plan-card__unavailable");
                builder.AddContent(15, L["NotOfferedForThisPeriod"].Value);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(plan.Description))
            {
                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "class", "plan-card__description");
                builder.AddContent(18, plan.Description);
                builder.CloseElement();
            }

            builder.OpenElement(19, "ul");
            builder.AddAttribute(20, "class", "plan-card__limits");
            if (plan.MaxUsers is { } maxUsers)
            {
                builder.OpenElement(21, "li");
                builder.AddContent(22, L["UpToUsers", maxUsers].Value);
                builder.CloseElement();
            }
            if (plan.MaxPatients is { } maxPatients)
            {
                builder.OpenElement(23, "li");
                builder.AddContent(24, L["UpToPatients", maxPatients].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<MudButton>(25);
            builder.AddComponentParameter(26, "Variant", plan.IsCurrent ? Variant.Filled : Variant.Outlined);
            builder.AddComponentParameter(27, "Color", Color.Primary);
            builder.AddComponentParameter(28, "FullWidth", true);
            builder.AddComponentParameter(29, "Disabled", _busy || !offered);
            builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubscribeAsync(plan)));
            // Reads Renew only when the plan is prepaid, is the current plan, and the clinic is on
            // a prepaid plan; every other case reads Subscribe.
            builder.AddComponentParameter(31, "ChildContent",
                TextFragment(plan.IsPrepaid && plan.IsCurrent && view.IsPrepaid ? L["RenewPlan"] : L["Subscribe"]));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    };

    private RenderFragment InvoiceTable(ClinicSubscriptionDto view) => builder =>
    {
        builder.OpenComponent<MudSimpleTable>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Elevation", 0);
        builder.AddComponentParameter(4, "ChildContent", InvoiceRows(view));
        builder.CloseComponent();
    };

    private RenderFragment InvoiceRows(ClinicSubscriptionDto view) => builder =>
    {
        builder.OpenElement(0, "thead");
        builder.OpenElement(1, "tr");
        builder.OpenElement(2, "th");
        builder.AddContent(3, L["Period"].Value);
        builder.CloseElement();
        builder.OpenElement(4, "th");
        builder.AddContent(5, L["Amount"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "th");
        builder.AddContent(7, L["Status"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "th");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "tbody");
        foreach (var invoice in view.Invoices)
        {
            builder.OpenElement(10, "tr");

            builder.OpenElement(11, "td");
            builder.AddContent(12, FormatDate(invoice.PeriodStart));
            builder.AddMarkupContent(13, " – ");
            builder.AddContent(14, FormatDate(invoice.PeriodEnd));
            builder.CloseElement();

            builder.OpenElement(15, "td");
            builder.AddAttribute(16, "class", "ds-tabular");
            builder.AddContent(17, Money(invoice.AmountDue, invoice.Currency));
            builder.CloseElement();

            builder.OpenElement(18, "td");
            builder.OpenComponent<StatusPill>(19);
            builder.AddComponentParameter(20, "Tone", InvoiceTone(invoice.Status));
            // The resource key is built from the enum member name, so Paid gives
            // "InvoiceStatusPaid". Renaming a member needs a matching resource entry.
            builder.AddComponentParameter(21, "Label", L["InvoiceStatus" + invoice.Status].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "td");
            // The PDF link is preferred over the hosted invoice page. With neither, the cell stays
            // empty.
            var link = invoice.InvoicePdfUrl ?? invoice.HostedInvoiceUrl;
            if (link != null)
            {
                // On the desktop the link goes to the external launcher instead of being rendered
                // as an Href. If no launcher is registered, the click does nothing. On the web it
                // opens in a new tab with noopener.
                if (HostMode.IsHybrid)
                {
                    builder.OpenComponent<MudIconButton>(23);
                    builder.AddComponentParameter(24, "Icon", DownloadIcon);
                    builder.AddComponentParameter(25, "Size", Size.Small);
                    builder.AddComponentParameter(26, "aria-label", L["DownloadInvoice"].Value);
                    builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenExternalAsync(link)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudIconButton>(28);
                    builder.AddComponentParameter(29, "Icon", DownloadIcon);
                    builder.AddComponentParameter(30, "Size", Size.Small);
                    builder.AddComponentParameter(31, "aria-label", L["DownloadInvoice"].Value);
                    builder.AddComponentParameter(32, "Href", link);
                    builder.AddComponentParameter(33, "Target", "_blank");
                    builder.AddComponentParameter(34, "Rel", "noopener");
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    };

    protected override async Task OnInitializedAsync()
    {
        // Both read a localStorage value, so neither exists until this runs -
        // Session and CultureState are render state, and these run during
        // prerendering, before that wait.
        await Session.EnsureInitializedAsync();

        // Only the desktop redirects. Without a TenantId in the address, ClinicId is the selected
        // clinic itself, so this is true there only when that clinic is not subscription-eligible.
        // With a TenantId, it is also true for any clinic other than the selected one.
        _needsWebsite = HostMode.IsHybrid && ClinicId is { } target
                     && (Session.SelectedTenant is not { IsSubscriptionEligible: true } local
                      || local.Id != target);

        // No clinic asked about at all, or one only the website can answer
        // for: there is nothing to load here.
        if (ClinicId is null || _needsWebsite)
        {
            _loading = false;
            return;
        }

        await LoadAsync();

        // Runs after LoadAsync so the confirm loop starts from a loaded view. Any other checkout
        // value, or none, shows no notice. Any success value other than "false", including none,
        // is treated as a possible payment.
        if (string.Equals(Checkout, "paymob", StringComparison.OrdinalIgnoreCase))
        {
            // "success=false" is PayMob's own signal that card processing
            // failed (3DS rejected, insufficient funds, ...) regardless of what
            // the page itself showed - don't bother confirming a webhook that
            // by definition never arrived
            if (string.Equals(PaymobSuccess, "false", StringComparison.OrdinalIgnoreCase))
                ShowNotice(L["PaymentFailed"], Severity.Error);
            else
            {
                // PaymobReference may be null or empty. IsPaid uses it only when it has at least
                // one character and otherwise falls back to its other checks.
                _awaitedReference = PaymobReference;
                await ConfirmCheckoutAsync(L["PaymentConfirming"], L["PaymentStillConfirming"]);
            }
        }
        else if (string.Equals(Checkout, "success", StringComparison.OrdinalIgnoreCase))
            await ConfirmCheckoutAsync(L["CheckoutConfirming"], L["CheckoutStillConfirming"]);
        else if (string.Equals(Checkout, "cancel", StringComparison.OrdinalIgnoreCase))
            ShowNotice(L["CheckoutCanceled"], Severity.Info);
    }

    private async Task LoadAsync()
    {
        if (ClinicId is not { } tenantId) return;

        // _busy disables every action button while the request runs. There is no StateHasChanged
        // here: a button click re-renders when its EventCallback completes, and
        // ConfirmCheckoutAsync renders after each call.
        _busy = true;
        try
        {
            var result = await SubscriptionService.GetAsync(tenantId, ActorUserId, _disposed.Token);
            // A failed load keeps the previous _view. _loadError only appears on screen while
            // _view is null.
            if (result.Valid && result.Response is { } view)
            {
                _view = view;
                // Every successful load resets the monthly/annual switch to the subscription's own
                // interval. A reload while polling, or a Refresh click, overwrites whatever the
                // person toggled.
                _annual = view.BillingInterval == SubscriptionBillingInterval.Annual;

                // Only set once a payment page was opened in the browser, so
                // this announces a payment that arrived while the person was away.
                if (_waitingForBrowser && IsPaid())
                {
                    _waitingForBrowser = false;
                    ShowNotice(L["SubscriptionIsActive"], Severity.Success);
                }
            }
            else _loadError = result.GetErrorMessage();
        }
        catch (OperationCanceledException)
        {
            // Navigated away mid-request - StateHasChanged() would throw on a
            // disposed component, so just stop here
            return;
        }
        catch (Exception ex) { _loadError = ex.Message; }
        finally
        {
            // The finally block also runs on the cancellation path, so _busy and _loading are
            // never left set.
            _busy = false;
            _loading = false;
        }
    }

    // Stripe/PayMob redirect the user back before (well, sometimes exactly
    // when) their own webhook lands, so polling briefly is what turns "paid on
    // the Stripe/PayMob page" into "the page here reflects it" without a
    // manual refresh.
    private async Task ConfirmCheckoutAsync(string confirming, string stillConfirming)
    {
        ShowNotice(confirming, Severity.Info);
        // The first IsPaid check runs against the view OnInitializedAsync just loaded, so a
        // webhook that already landed skips polling entirely. If payment shows on the third
        // reload, the loop stops after about 9 s instead of 30 s.
        for (var attempt = 0; attempt < ConfirmAttempts && !IsPaid(); attempt++)
        {
            try { await Task.Delay(ConfirmInterval, _disposed.Token); }
            catch (OperationCanceledException) { return; }
            await LoadAsync();
            // LoadAsync leaves rendering to its caller.
            StateHasChanged();
        }

        ShowNotice(IsPaid() ? L["SubscriptionIsActive"] : stillConfirming, IsPaid() ? Severity.Success : Severity.Warning);
    }

    /// <summary>
    /// Whether the checkout has gone through: a paid subscription, or - for a
    /// prepaid plan - this checkout's exact PayMob invoice reconciled to Paid,
    /// the paid-until date moved since the checkout started, or failing both a
    /// PayMob invoice paid within the last half hour.
    /// </summary>
    private bool IsPaid()
    {
        // A blocked clinic never counts as paid, even with a paid subscription, so the confirm
        // loop keeps polling until the block lifts or the attempts run out.
        if (_view is not { IsBlocked: false } view) return false;
        if (view.HasPaidSubscription) return true;
        // Only prepaid clinics reach the checks below, and they run in order: the first one that
        // applies decides. A reference that matches no Paid invoice returns false even when the
        // period has moved.
        if (!view.IsPrepaid) return false;

        // Exact-name match on PayMob's merchant_order_id - that PayMob invoice
        // is the *only* row guaranteed to be the one that just got reconciled,
        // so anything else (an older PayMob purchase, a Stripe row) is
        // explicitly not this page's business to act on.
        if (_awaitedReference is { Length: > 0 } reference)
            return view.Invoices.Any(i => i.StripeInvoiceId == reference
                && i.Status == SubscriptionInvoiceStatus.Paid);

        // A checkout started from this page: the prepaid period must have moved.
        if (_periodEndBeforePayment is { } before)
            return view.CurrentPeriodEnd is { } after && after > before;

        // Otherwise fall back to the loosest "a PayMob invoice reconciled
        // recently" signal.
        const int RecentlyPaidWindowMinutes = 30;
        // PaidAt is compared with DateTime.UtcNow, so it has to be stored in UTC. With the
        // 30-minute window, an invoice paid 20 minutes ago counts and one paid 31 minutes ago does
        // not.
        return view.Invoices.Any(i => i.Provider == BillingProvider.Paymob
            && i.Status == SubscriptionInvoiceStatus.Paid
            && i.PaidAt is { } paidAt && paidAt > DateTime.UtcNow.AddMinutes(-RecentlyPaidWindowMinutes));
    }

    /// <summary>The "choose a plan" hint, which has to mention Paymob only when
    /// this clinic is actually going to pay through it and not at all once it
    /// can pay by card.</summary>
    private string PlanHint()
    {
        // An empty list is not "all prepaid": a clinic with nothing to choose
        // must not be told it is about to be sent to Paymob.
        var plans = _view?.Plans;
        return plans is { Count: > 0 } && plans.All(p => p.IsPrepaid)
            ? L["ChooseAPlanHintPaymob"]
            : L["ChooseAPlanHint"];
    }

    private async Task SubscribeAsync(ClinicPlanOptionDto plan)
    {
        if (ClinicId is not { } tenantId) return;

        _busy = true;
        try
        {
            var result = await SubscriptionService.StartCheckoutAsync(
                tenantId, plan.Id, _annual ? "annual" : "monthly", ActorUserId);
            if (result.Valid && result.Response is { } url)
            {
                // Captured only once a checkout URL came back, so a failed start keeps the earlier
                // baseline. With no view loaded the baseline is DateTime.MinValue, and then any
                // period end counts as moved. On the web the forced navigation that follows
                // discards this component, so after the return this field is null again and IsPaid
                // relies on the reference or the recent-invoice window instead.
                _periodEndBeforePayment = _view?.CurrentPeriodEnd ?? DateTime.MinValue;
                await OpenPaymentPageAsync(url, plan.IsPrepaid);
            }
            else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); }
        finally { _busy = false; }
    }

    /// <summary>Stripe's hosted Customer Portal - update card, view invoices - rather
    /// than building a card form in-app.</summary>
    private async Task OpenBillingPortalAsync()
    {
        if (ClinicId is not { } tenantId) return;

        _busy = true;
        try
        {
            var result = await SubscriptionService.OpenBillingPortalAsync(tenantId, ActorUserId);
            if (result.Valid && result.Response is { } url)
            {
                await OpenPaymentPageAsync(url, prepaid: false);
            }
            else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); }
        finally { _busy = false; }
    }

    /// <summary>
    /// On the desktop the payment page opens in the browser and this page waits
    /// for the person to come back; on the web the browser goes there itself.
    /// </summary>
    /// <param name="url">Where the payment page lives.</param>
    /// <param name="prepaid">True for a prepaid plan, paid through PayMob - the
    /// notice on the way out says so.</param>
    private async Task OpenPaymentPageAsync(string url, bool prepaid)
    {
        // On the web, forceLoad makes a full browser navigation to the payment page, which tears
        // this component down. The person comes back through the provider's return address with
        // the checkout query that OnInitializedAsync reads.
        if (HostMode.IsHybrid)
        {
            await OpenExternalAsync(url);
            // Set after the launch call returns. It puts the Refresh button next to the notice and
            // lets the next successful load announce the payment once.
            _waitingForBrowser = true;
            ShowNotice(prepaid ? L["PaymentOpenedInBrowser"] : L["StripeOpenedInBrowser"], Severity.Info);
        }
        else Navigation.NavigateTo(url, forceLoad: true);
    }

    /// <summary>
    /// A browser window outside the app - Stripe's Checkout or PayMob's hosted
    /// window here, or an invoice download.
    /// </summary>
    private async Task OpenExternalAsync(string url)
    {
        // GetService returns null when the host registers no launcher, so on such a host the call
        // is skipped instead of throwing.
        if (Services.GetService<IExternalUriLauncher>() is { } launcher)
            await launcher.OpenAsync(new Uri(url));
    }

    /// <summary>
    /// Sends the renewal to the website, the only place this clinic's billing
    /// can be changed from this desktop.
    /// </summary>
    private async Task OpenOnWebsiteAsync()
    {
        // Does nothing when no clinic is known or the host has no IOnlineModuleLauncher.
        if (ClinicId is not { } tenantId || Services.GetService<IOnlineModuleLauncher>() is not { } launcher) return;

        _busy = true;
        try { await launcher.LaunchWebPageAsync(PagePath(tenantId)); }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); }
        finally { _busy = false; }
    }

    /// <summary>
    /// The website page that shows this clinic's renewal. The website's route is
    /// {tenantId:guid}, so adding a segment gives a clinic a 404 on the one
    /// screen it came to see.
    /// </summary>
    public static string PagePath(Guid tenantId) => $"/subscription/{tenantId}";

    private void ShowNotice(string notice, Severity severity)
    {
        _notice = notice;
        _noticeSeverity = severity;
    }

    /// <summary>
    /// The label and date of the current period's end.
    ///
    /// Trialing is checked first because a trial clinic's CurrentPeriodEnd is
    /// when the *trial* runs out, not a billing period - calling that "renews
    /// on" would promise a charge that never happens.
    /// </summary>
    private (string Label, DateTime At)? DateLine()
    {
        if (_view is null) return null;

        // A trial without TrialEndsAt falls through and shows CurrentPeriodEnd under the paid
        // labels.
        if (_view.IsTrial && _view.TrialEndsAt is { } trialEndsAt)
            return (L["TrialEnds"], trialEndsAt);

        if (_view.CurrentPeriodEnd is { } end)
        {
            // Prepaid takes precedence over CancelAtPeriodEnd. Only a non-prepaid plan chooses
            // between an end date and a renewal date.
            return (_view.IsPrepaid
                ? L["PaidUntil"]
                : _view.CancelAtPeriodEnd ? L["SubscriptionEnds"] : L["RenewsOn"], end);
        }

        return null;
    }

    private string FormatDate(DateTime utc)
    {
        // SpecifyKind makes the value read as UTC whatever Kind it arrived with; ToLocalTime on a
        // Local-kind value would otherwise leave it unshifted. "d" is the chosen culture's short
        // date, so 23:30 UTC shows as the next day at UTC+2.
        return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime()
            .ToString("d", CultureState.GetCurrentCulture());
    }

    private string Money(decimal amount, string currency) =>
        CurrencyFormatter.Format(amount, ClinicCurrencies.Normalize(currency), CultureState.GetCurrentCulture());

    /// <summary>Pre-formatted "{0} / year" style string for the plan-card price line -
    /// the resource string itself stays a single localized template (RTL-safe:
    /// see AppStrings.resx's PerMonth/PerYear), this just picks which one.</summary>
    private string PriceLabel(decimal amount, string currency, bool annual) =>
        L[annual ? "PerYear" : "PerMonth", Money(amount, currency)];

    /// <summary>
    /// Trialing reads Free trial only when the view also flags IsTrial. Otherwise the key comes
    /// from the enum name, for example "SubscriptionStatusPastDue", so a renamed member needs a
    /// matching resource.
    /// </summary>
    private string StatusLabel(SubscriptionStatus status) =>
        (_view?.IsTrial ?? false) && status == SubscriptionStatus.Trialing
            ? L["FreeTrial"]
            : L["SubscriptionStatus" + status];

    /// <summary>
    /// Any status not listed here falls back to Neutral; in InvoiceTone, unlisted invoice statuses
    /// fall back to Muted.
    /// </summary>
    private static StatusTone Tone(SubscriptionStatus status) => status switch
    {
        SubscriptionStatus.Active => StatusTone.Success,
        SubscriptionStatus.Trialing => StatusTone.Info,
        SubscriptionStatus.PastDue => StatusTone.Warning,
        SubscriptionStatus.Canceled or SubscriptionStatus.Expired => StatusTone.Danger,
        _ => StatusTone.Neutral,
    };

    private static StatusTone InvoiceTone(SubscriptionInvoiceStatus status) => status switch
    {
        SubscriptionInvoiceStatus.Paid => StatusTone.Success,
        SubscriptionInvoiceStatus.Open => StatusTone.Warning,
        SubscriptionInvoiceStatus.Void => StatusTone.Danger,
        _ => StatusTone.Muted,
    };

    public void Dispose()
    {
        // Cancel comes before Dispose so a pending Task.Delay or GetAsync observes the
        // cancellation and ends. Cancelling after Dispose would throw ObjectDisposedException.
        _disposed.Cancel();
        _disposed.Dispose();
    }
}
