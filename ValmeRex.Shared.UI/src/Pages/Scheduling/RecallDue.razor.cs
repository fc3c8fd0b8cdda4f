/*
 * Shows staff the patients who are due for a recall or a follow-up visit within a chosen number of
 * days, with retention figures and contact and booking actions for each patient. On first load the
 * component fetches both lists through the recall service and then fetches the retention figures.
 * Choosing a day-range chip, changing a recall's status or running the send job fills both lists
 * again. The render tree is built by hand: the page header and metrics come first, then the range
 * chips, the follow-up section, and the recall cards last. Each card links to the patient's
 * history and can open the booking page pre-filled for that patient.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// The plain attribute requires a signed-in user, and the second adds the scheduling-view policy on
/// top, so both must pass.
/// </summary>
[Authorize]
[Authorize(Policy = AppScopes.SchedulingView)]
[Route("/recall-due")]
public class RecallDue : ComponentBase
{
    [Inject]
    private CultureState CultureState { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IRecallService RecallService { get; set; } = null!;

    /// <summary>
    /// Recalls returned for the current day window. LoadAsync replaces the whole list on every
    /// load, so it is never null.
    /// </summary>
    private List<RecallDueDto> _due = new();
    /// <summary>
    /// Follow-ups due within the same window. LoadAsync replaces this list together with the recall
    /// list.
    /// </summary>
    private List<FollowUpDueDto> _followUps = new();
    /// <summary>
    /// Look-ahead window in days, passed to both service calls. The starting value of 14 matches
    /// the value of the middle chip, so that chip is selected on first render.
    /// </summary>
    private int _days = 14;
    /// <summary>
    /// Starts true so the first render shows the skeleton instead of an empty state before any data
    /// has arrived.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// True while a send run is in progress. It disables the send button so that a second run
    /// cannot be started on top of the first.
    /// </summary>
    private bool _running;
    /// <summary>
    /// Stays null until the retention call returns, and also when that call returns no response.
    /// While it is null the metric cards and the provider note are left out.
    /// </summary>
    private RetentionDto? _retention;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["RecallDue"].Value);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        builder.OpenComponent<PageHeader>(5);
        builder.AddComponentParameter(6, "Title", L["RecallDue"].Value);
        builder.AddComponentParameter(7, "Subtitle", L["RecallDueSubtitle"].Value);
        builder.AddComponentParameter(8, "Eyebrow", L["Bookings"].Value);
        builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(10);
            actions.AddComponentParameter(11, "Variant", Variant.Outlined);
            actions.AddComponentParameter(12, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>");
            actions.AddComponentParameter(13, "Disabled", _running);
            actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunNow));
            actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, L["SendDueRecallsNow"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // The field is copied into a local so that the null check and all the reads below work on
        // the same object.
        var retention = _retention;
        if (retention is not null)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "dashboard-metrics mb-4");
            // Each AddMetricCard call takes four sequence numbers starting at the one given. The
            // calls therefore start five apart (19, 24, 29, 34), and the markup between them takes
            // the gap value, e.g. 23 after 19 to 22.
            AddMetricCard(builder, 19, L["ActivePatients"].Value, retention.ActivePatients.ToString("N0"), L["SeenInLast12Months"].Value);
            builder.AddMarkupContent(23, "\r\n        ");
            AddMetricCard(builder, 24, L["LapsedPatients"].Value, retention.LapsedPatients.ToString("N0"), L["NotSeenIn12Months"].Value);
            builder.AddMarkupContent(28, "\r\n        ");
            AddMetricCard(builder, 29, L["RecallsSent"].Value, retention.RecallsSent.ToString("N0"), L["Last12Months"].Value);
            builder.AddMarkupContent(33, "\r\n        ");
            // The "0.#" format keeps at most one decimal and drops a trailing zero, so 42.56 shows
            // as "42.6%" and 40 shows as "40%".
            AddMetricCard(builder, 34, L["RecallConversion"].Value, $"{retention.ConversionPercent:0.#}%", string.Format(L["RecallsBooked"].Value, retention.RecallsBooked));
            builder.CloseElement();

            // The provider name is itself used as a localizer key, and its translation goes into
            // the note's format string.
            if (!string.IsNullOrEmpty(retention.SmsProvider))
            {
                builder.OpenComponent<MudText>(38);
                builder.AddComponentParameter(39, "Typo", Typo.caption);
                builder.AddComponentParameter(40, "Class", "d-block mb-2");
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(note =>
                    note.AddContent(42, string.Format(L["SmsProviderNote"].Value, L[retention.SmsProvider]))));
                builder.CloseComponent();
            }
        }

        builder.OpenComponent<MudPaper>(43);
        builder.AddComponentParameter(44, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(45, "Outlined", true);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(paper =>
        {
            // Single selection with a value type of int. The chip the user picks comes back
            // through OnDaysChanged, which sets the window and reloads both lists.
            paper.OpenComponent<MudChipSet<int>>(47);
            paper.AddComponentParameter(48, "SelectedValue", _days);
            paper.AddComponentParameter(49, "SelectedValueChanged", EventCallback.Factory.Create<int>(this, OnDaysChanged));
            paper.AddComponentParameter(50, "SelectionMode", SelectionMode.SingleSelection);
            paper.AddComponentParameter(51, "CheckMark", false);
            paper.AddAttribute(52, "ChildContent", (RenderFragment)(chips =>
            {
                chips.OpenComponent<MudChip<int>>(53);
                // A value of 0 asks the service for a window of zero days ahead, which the label
                // presents as overdue and today.
                chips.AddComponentParameter(54, "Value", 0);
                chips.AddComponentParameter(55, "Text", L["OverdueAndToday"].Value);
                chips.CloseComponent();
                chips.AddMarkupContent(56, "\r\n        ");
                chips.OpenComponent<MudChip<int>>(57);
                chips.AddComponentParameter(58, "Value", 14);
                chips.AddComponentParameter(59, "Text", L["Next2Weeks"].Value);
                chips.CloseComponent();
                chips.AddMarkupContent(60, "\r\n        ");
                chips.OpenComponent<MudChip<int>>(61);
                chips.AddComponentParameter(62, "Value", 60);
                chips.AddComponentParameter(63, "Text", L["Next2Months"].Value);
                chips.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // Follow-ups render before the loading check, but only once loading has finished and there
        // is at least one item. This section can therefore appear even when the recall list below
        // is empty.
        if (!_isLoading && _followUps.Count > 0)
        {
            builder.OpenComponent<Section>(64);
            builder.AddComponentParameter(65, "Title", L["FollowUpsDue"].Value);
            builder.AddComponentParameter(66, "Description", L["FollowUpsDueHint"].Value);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(section =>
            {
                foreach (var followUp in _followUps)
                {
                    RenderFollowUp(section, followUp);
                }
            }));
            builder.CloseComponent();
        }

        // While loading, the skeleton replaces everything below the chips, and the render stops
        // here.
        if (_isLoading)
        {
            builder.OpenComponent<SkeletonLoader>(142);
            builder.AddComponentParameter(143, "Rows", 5);
            builder.CloseComponent();
            return;
        }

        // With no recalls the render stops early. The empty state appears only when both lists are
        // empty, because a non-empty follow-up section has already been drawn above.
        if (_due.Count == 0)
        {
            if (_followUps.Count == 0)
            {
                builder.OpenComponent<EmptyState>(144);
                builder.AddComponentParameter(145, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm5.56 10.46l5.93-5.93-1.06-1.06-4.87 4.87-2.11-2.11-1.06 1.06z\"/>");
                builder.AddComponentParameter(146, "Title", L["NoRecallsDue"].Value);
                builder.AddComponentParameter(147, "Subtitle", L["NoRecallsDueHint"].Value);
                builder.CloseComponent();
            }

            return;
        }

        // The heading separates recalls from follow-ups. It is shown only when there are
        // follow-ups, since with recalls alone there is nothing to tell apart.
        if (_followUps.Count > 0)
        {
            builder.OpenComponent<MudText>(148);
            builder.AddComponentParameter(149, "Typo", Typo.h6);
            builder.AddComponentParameter(150, "Class", "mt-4 mb-2");
            builder.AddAttribute(151, "ChildContent", (RenderFragment)(text => text.AddContent(152, L["CheckUpRecalls"].Value)));
            builder.CloseComponent();
        }

        foreach (var recall in _due)
        {
            RenderRecall(builder, recall);
        }
    }

    /// <summary>
    /// Uses sequence through sequence + 3, so callers must leave four numbers free for each card.
    /// </summary>
    private static void AddMetricCard(RenderTreeBuilder builder, int sequence, string label, string value, string description)
    {
        builder.OpenComponent<MetricCard>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Value", value);
        builder.AddComponentParameter(sequence + 3, "Description", description);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws one follow-up card with a history link, due and last-visit dates, doctor, phone,
    /// contact buttons and a booking button. Every item in the loop uses the same sequence numbers.
    /// </summary>
    private void RenderFollowUp(RenderTreeBuilder builder, FollowUpDueDto followUp)
    {
        // The check compares dates only, so a follow-up due today is not overdue. One due
        // yesterday is overdue, and its date shows in error colour with an Overdue pill.
        var overdue = followUp.DueDate.Date < DateTime.Today;

        builder.OpenComponent<MudPaper>(68);
        builder.AddComponentParameter(69, "Class", "pa-3 mb-2");
        builder.AddComponentParameter(70, "Outlined", true);
        builder.AddAttribute(71, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(72);
            paper.AddComponentParameter(73, "Row", true);
            paper.AddComponentParameter(74, "Justify", Justify.SpaceBetween);
            paper.AddComponentParameter(75, "AlignItems", AlignItems.Center);
            paper.AddComponentParameter(76, "Wrap", Wrap.Wrap);
            paper.AddComponentParameter(77, "Spacing", 2);
            paper.AddAttribute(78, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(79, "div");

                row.OpenComponent<MudText>(80);
                row.AddComponentParameter(81, "Typo", Typo.subtitle1);
                row.AddAttribute(82, "ChildContent", (RenderFragment)(name =>
                {
                    name.OpenComponent<MudLink>(83);
                    name.AddComponentParameter(84, "Href", $"patients/{followUp.PatientId}/history");
                    name.AddAttribute(85, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenElement(86, "b");
                        link.AddContent(87, followUp.PatientName);
                        link.CloseElement();
                    }));
                    name.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(88, "\r\n                        ");

                row.OpenComponent<MudText>(89);
                row.AddComponentParameter(90, "Typo", Typo.caption);
                row.AddComponentParameter(91, "Class", "d-block");
                row.AddAttribute(92, "ChildContent", (RenderFragment)(details =>
                {
                    details.AddContent(93, L["FollowUpDate"].Value);
                    details.AddContent(94, ": ");
                    details.OpenElement(95, "span");
                    // A null class value makes the renderer leave the attribute out, so dates that
                    // are not overdue carry no class at all.
                    details.AddAttribute(96, "class", overdue ? "mud-error-text" : null);
                    details.AddContent(97, followUp.DueDate.ToString("d"));
                    details.CloseElement();
                    details.AddMarkupContent(98, "\r\n                            ");
                    details.OpenElement(99, "span");
                    details.AddMarkupContent(100, " · ");
                    details.AddContent(101, L["LastVisit"].Value);
                    details.AddContent(102, ": ");
                    details.AddContent(103, followUp.VisitDate.ToString("d"));
                    details.CloseElement();

                    if (!string.IsNullOrEmpty(followUp.DoctorName))
                    {
                        details.OpenElement(104, "span");
                        details.AddMarkupContent(105, " · ");
                        details.AddContent(106, followUp.DoctorName);
                        details.CloseElement();
                    }
                }));
                row.CloseComponent();
                row.AddMarkupContent(107, "\r\n                        ");

                row.OpenComponent<MudText>(108);
                row.AddComponentParameter(109, "Typo", Typo.caption);
                row.AddComponentParameter(110, "Class", "d-block");
                row.AddAttribute(111, "ChildContent", (RenderFragment)(phone =>
                    phone.AddContent(112, followUp.Phone ?? L["NoPhone"].Value)));
                row.CloseComponent();

                row.CloseElement();
                row.AddMarkupContent(113, "\r\n                    ");

                row.OpenComponent<MudStack>(114);
                row.AddComponentParameter(115, "Row", true);
                row.AddComponentParameter(116, "Spacing", 1);
                row.AddComponentParameter(117, "AlignItems", AlignItems.Center);
                row.AddComponentParameter(118, "Wrap", Wrap.Wrap);
                row.AddAttribute(119, "ChildContent", (RenderFragment)(actions =>
                {
                    if (overdue)
                    {
                        actions.OpenComponent<StatusPill>(120);
                        actions.AddComponentParameter(121, "Tone", StatusTone.Danger);
                        actions.AddComponentParameter(122, "Label", L["Overdue"].Value);
                        actions.CloseComponent();
                    }

                    // The contact buttons take sequence numbers 123 to 134, which is why the Book
                    // button below starts at 135.
                    AddContactButtons(actions, 123, followUp.Phone, followUp.InternationalPhone);

                    actions.OpenComponent<MudButton>(135);
                    actions.AddComponentParameter(136, "Size", Size.Small);
                    actions.AddComponentParameter(137, "Variant", Variant.Filled);
                    actions.AddComponentParameter(138, "Color", Color.Primary);
                    // The lambda captures this loop's follow-up, so each button books its own
                    // patient.
                    actions.AddComponentParameter(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BookFollowUp(followUp)));
                    actions.AddAttribute(140, "ChildContent", (RenderFragment)(text => text.AddContent(141, L["Book"].Value)));
                    actions.CloseComponent();
                }));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws one recall card with campaign, due date, last visit, phone, send info, a status pill,
    /// contact buttons, a Book button and a menu for changing the status.
    /// </summary>
    private void RenderRecall(RenderTreeBuilder builder, RecallDueDto recall)
    {
        // Same date-only comparison as for follow-ups: a recall due today is not overdue.
        var overdue = recall.DueDate.Date < DateTime.Today;

        builder.OpenComponent<MudPaper>(153);
        builder.AddComponentParameter(154, "Class", "pa-3 mb-2");
        builder.AddComponentParameter(155, "Outlined", true);
        builder.AddAttribute(156, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(157);
            paper.AddComponentParameter(158, "Row", true);
            paper.AddComponentParameter(159, "Justify", Justify.SpaceBetween);
            paper.AddComponentParameter(160, "AlignItems", AlignItems.Center);
            paper.AddComponentParameter(161, "Wrap", Wrap.Wrap);
            paper.AddComponentParameter(162, "Spacing", 2);
            paper.AddAttribute(163, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(164, "div");

                row.OpenComponent<MudText>(165);
                row.AddComponentParameter(166, "Typo", Typo.subtitle1);
                row.AddAttribute(167, "ChildContent", (RenderFragment)(name =>
                {
                    name.OpenComponent<MudLink>(168);
                    name.AddComponentParameter(169, "Href", $"patients/{recall.PatientId}/history");
                    name.AddAttribute(170, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenElement(171, "b");
                        link.AddContent(172, recall.PatientName);
                        link.CloseElement();
                    }));
                    name.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(173, "\r\n                    ");

                row.OpenComponent<MudText>(174);
                row.AddComponentParameter(175, "Typo", Typo.caption);
                row.AddComponentParameter(176, "Class", "d-block");
                row.AddAttribute(177, "ChildContent", (RenderFragment)(details =>
                {
                    details.AddContent(178, recall.CampaignName);
                    details.AddMarkupContent(179, " · ");
                    details.AddContent(180, L["DueDate"].Value);
                    details.AddContent(181, ": ");
                    details.OpenElement(182, "span");
                    details.AddAttribute(183, "class", overdue ? "mud-error-text" : null);
                    details.AddContent(184, recall.DueDate.ToString("d"));
                    details.CloseElement();

                    // LastVisit is nullable on recalls, so the segment is added only when a date
                    // exists.
                    if (recall.LastVisit is DateTime lastVisit)
                    {
                        details.OpenElement(185, "span");
                        details.AddMarkupContent(186, " · ");
                        details.AddContent(187, L["LastVisit"].Value);
                        details.AddContent(188, ": ");
                        details.AddContent(189, lastVisit.ToString("d"));
                        details.CloseElement();
                    }
                }));
                row.CloseComponent();
                row.AddMarkupContent(190, "\r\n                    ");

                row.OpenComponent<MudText>(191);
                row.AddComponentParameter(192, "Typo", Typo.caption);
                row.AddComponentParameter(193, "Class", "d-block");
                row.AddAttribute(194, "ChildContent", (RenderFragment)(contact =>
                {
                    contact.AddContent(195, recall.Phone ?? L["NoPhone"].Value);

                    // SentDate is converted with ToLocalTime before it is formatted. The send info
                    // appears only after the recall has a sent date.
                    if (recall.SentDate is DateTime sent)
                    {
                        contact.OpenElement(196, "span");
                        contact.AddMarkupContent(197, " · ");
                        contact.AddContent(198, string.Format(L["RecallSentVia"].Value, recall.ContactMethod, sent.ToLocalTime().ToString("d")));
                        contact.CloseElement();
                    }
                }));
                row.CloseComponent();

                row.CloseElement();
                row.AddMarkupContent(199, "\r\n                ");

                row.OpenComponent<MudStack>(200);
                row.AddComponentParameter(201, "Row", true);
                row.AddComponentParameter(202, "Spacing", 1);
                row.AddComponentParameter(203, "AlignItems", AlignItems.Center);
                row.AddComponentParameter(204, "Wrap", Wrap.Wrap);
                row.AddAttribute(205, "ChildContent", (RenderFragment)(actions =>
                {
                    // Status takes priority over lateness. Sent gives Info and NoResponse gives
                    // Warning even when overdue. Any other status gives Danger if overdue,
                    // otherwise Neutral.
                    var tone = recall.Status == RecallStatus.Sent ? StatusTone.Info
                        : recall.Status == RecallStatus.NoResponse ? StatusTone.Warning
                        : overdue ? StatusTone.Danger
                        : StatusTone.Neutral;

                    actions.OpenComponent<StatusPill>(206);
                    actions.AddComponentParameter(207, "Tone", tone);
                    // The pill label comes from a localizer key built from the enum name, e.g.
                    // "RecallStatus_Sent", so each status value needs a matching resource key.
                    actions.AddComponentParameter(208, "Label", L[$"RecallStatus_{recall.Status}"].Value);
                    actions.CloseComponent();

                    // The contact buttons take sequence numbers 209 to 220, and the Book button
                    // follows at 221.
                    AddContactButtons(actions, 209, recall.Phone, recall.InternationalPhone);

                    actions.OpenComponent<MudButton>(221);
                    actions.AddComponentParameter(222, "Size", Size.Small);
                    actions.AddComponentParameter(223, "Variant", Variant.Filled);
                    actions.AddComponentParameter(224, "Color", Color.Primary);
                    actions.AddComponentParameter(225, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Book(recall)));
                    actions.AddAttribute(226, "ChildContent", (RenderFragment)(text => text.AddContent(227, L["Book"].Value)));
                    actions.CloseComponent();
                    actions.AddMarkupContent(228, "\r\n                    ");

                    actions.OpenComponent<MudMenu>(229);
                    actions.AddComponentParameter(230, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
                    actions.AddComponentParameter(231, "Size", Size.Small);
                    actions.AddComponentParameter(232, "AriaLabel", L["More"].Value);
                    // The menu's anchor and transform origins depend on text direction, so in
                    // right-to-left cultures the menu opens from the mirrored side.
                    actions.AddComponentParameter(233, "AnchorOrigin", EndMenuOrigin.Anchor(CultureState.IsRightToLeft));
                    actions.AddComponentParameter(234, "TransformOrigin", EndMenuOrigin.Transform(CultureState.IsRightToLeft));
                    actions.AddAttribute(235, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<MudMenuItem>(236);
                        // The booked choice sets the Responded status. Each menu item calls
                        // SetStatus, which reloads the lists when it succeeds.
                        menu.AddComponentParameter(237, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(recall, RecallStatus.Responded)));
                        menu.AddAttribute(238, "ChildContent", (RenderFragment)(text => text.AddContent(239, L["RecallMarkBooked"].Value)));
                        menu.CloseComponent();
                        menu.AddMarkupContent(240, "\r\n                        ");
                        menu.OpenComponent<MudMenuItem>(241);
                        menu.AddComponentParameter(242, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(recall, RecallStatus.NoResponse)));
                        menu.AddAttribute(243, "ChildContent", (RenderFragment)(text => text.AddContent(244, L["RecallMarkNoAnswer"].Value)));
                        menu.CloseComponent();
                        menu.AddMarkupContent(245, "\r\n                        ");
                        menu.OpenComponent<MudMenuItem>(246);
                        menu.AddComponentParameter(247, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(recall, RecallStatus.Cancelled)));
                        menu.AddAttribute(248, "ChildContent", (RenderFragment)(text => text.AddContent(249, L["RecallMarkCancelled"].Value)));
                        menu.CloseComponent();
                    }));
                    actions.CloseComponent();
                }));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a call button when the local phone is non-empty and a chat-link button when the
    /// international number is non-empty. Either button, both or neither may appear.
    /// </summary>
    private void AddContactButtons(RenderTreeBuilder builder, int sequence, string? phone, string? internationalPhone)
    {
        // The first button uses sequence through sequence + 4 and the second uses sequence + 5
        // through sequence + 11, so callers must reserve twelve numbers.
        if (!string.IsNullOrEmpty(phone))
        {
            builder.OpenComponent<MudIconButton>(sequence);
            // The tel: scheme lets the device's dialer handle the click.
            builder.AddComponentParameter(sequence + 1, "Href", "tel:" + phone);
            builder.AddComponentParameter(sequence + 2, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.01 15.38c-1.23 0-2.42-.2-3.53-.56-.35-.12-.74-.03-1.01.24l-1.57 1.97c-2.83-1.35-5.48-3.9-6.89-6.83l1.95-1.66c.27-.28.35-.67.24-1.02-.37-1.11-.56-2.3-.56-3.53 0-.54-.45-.99-.99-.99H4.19C3.65 3 3 3.24 3 3.99 3 13.28 10.73 21 20.01 21c.71 0 .99-.63.99-1.18v-3.45c0-.54-.45-.99-.99-.99z\"/>");
            builder.AddComponentParameter(sequence + 3, "Size", Size.Small);
            builder.AddComponentParameter(sequence + 4, "aria-label", L["Call"]);
            builder.CloseComponent();
        }

        if (!string.IsNullOrEmpty(internationalPhone))
        {
            builder.OpenComponent<MudIconButton>(sequence + 5);
            // The international number is appended to the wa.me chat link as it is and opened in a
            // new tab.
            builder.AddComponentParameter(sequence + 6, "Href", "https://wa.me/" + internationalPhone);
            builder.AddComponentParameter(sequence + 7, "Target", "_blank");
            builder.AddComponentParameter(sequence + 8, "Icon", "<path d=\"M16.75 13.96c.25.13.41.2.46.3.06.11.04.61-.21 1.18-.2.56-1.24 1.1-1.7 1.12-.46.02-.47.36-2.96-.73-2.49-1.09-3.99-3.75-4.11-3.92-.12-.17-.96-1.38-.92-2.61.05-1.22.69-1.8.95-2.04.24-.26.51-.29.68-.26h.47c.15 0 .36-.06.55.45l.69 1.87c.06.13.1.28.01.44l-.27.41-.39.42c-.12.12-.26.25-.12.5.12.26.62 1.09 1.32 1.78.91.88 1.71 1.17 1.95 1.3.24.14.39.12.54-.04l.81-.94c.19-.25.35-.19.58-.11l1.67.88M12 2a10 10 0 0 1 10 10 10 10 0 0 1-10 10c-1.97 0-3.8-.57-5.35-1.55L2 22l1.55-4.65A9.969 9.969 0 0 1 2 12 10 10 0 0 1 12 2m0 2a8 8 0 0 0-8 8c0 1.72.54 3.31 1.46 4.61L4.5 19.5l2.89-.96A7.950 7.950 0 0 0 12 20a8 8 0 0 0 8-8 8 8 0 0 0-8-8z\"/>");
            builder.AddComponentParameter(sequence + 9, "Size", Size.Small);
            builder.AddComponentParameter(sequence + 10, "Color", Color.Success);
            builder.AddComponentParameter(sequence + 11, "aria-label", "WhatsApp");
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The lists load first and the retention figures second. The metric cards therefore appear
    /// only after the second call returns.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();

        // No error is reported for this call. Whatever Response holds is stored, and a null value
        // simply hides the metrics.
        var result = await RecallService.GetRetentionAsync();
        _retention = result.Response;
    }

    /// <summary>
    /// Reloads both lists one after the other using the current _days. A failed call shows its
    /// error in a snackbar, and its list falls back to empty, so the page never keeps stale rows
    /// from an earlier window.
    /// </summary>
    private async Task LoadAsync()
    {
        // When this runs from an event handler, Blazor renders at the first incomplete await, so
        // the skeleton shows while the service calls are pending.
        _isLoading = true;

        var recalls = await RecallService.GetDueAsync(_days);

        if (!recalls.Valid)
            Snackbar.Add(recalls.GetErrorMessage(), Severity.Error);

        // The list is replaced even after an error, so a failed load shows no items instead of
        // leaving the old results in place.
        _due = recalls.Response ?? [];

        var followUps = await RecallService.GetFollowUpsDueAsync(_days);

        if (!followUps.Valid)
            Snackbar.Add(followUps.GetErrorMessage(), Severity.Error);

        // A failed follow-up call empties only this list and leaves the recalls already loaded
        // above.
        _followUps = followUps.Response ?? [];

        _isLoading = false;
    }

    /// <summary>
    /// Called when the chip selection changes. The window is stored first because LoadAsync reads
    /// _days.
    /// </summary>
    private async Task OnDaysChanged(int days)
    {
        _days = days;
        await LoadAsync();
    }

    /// <summary>
    /// Starts the recall send job at once, reports how many recalls were created and sent, then
    /// refreshes the lists and the retention figures so that the counters reflect the run.
    /// </summary>
    private async Task RunNow()
    {
        // Setting the flag before the first await lets the render at that await show the send
        // button disabled.
        _running = true;

        try
        {
            var result = await RecallService.RunNowAsync();

            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                // On failure it returns before any reload, and the finally block still clears
                // _running.
                return;
            }

            // The run result's Response is taken to be present whenever Valid is true. Created and
            // Sent fill the two placeholders in the localized message.
            Snackbar.Add(
                string.Format(
                    L["RecallRunResult"],
                    result.Response!.Created,
                    result.Response.Sent),
                Severity.Success);

            await LoadAsync();

            var retention = await RecallService.GetRetentionAsync();
            _retention = retention.Response;
        }
        finally
        {
            // Runs on success, on the early return and on an exception, so the button is always
            // enabled again afterwards.
            _running = false;
        }
    }

    /// <summary>
    /// Stores the new status through the service and reloads both lists so the card reflects the
    /// change. The retention figures are not refreshed here.
    /// </summary>
    private async Task SetStatus(RecallDueDto recall, RecallStatus status)
    {
        var result = await RecallService.SetStatusAsync(recall.Id, status);

        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        await LoadAsync();
    }

    /// <summary>
    /// Opens the booking page with only the patient pre-selected. A recall carries no date or
    /// doctor to pass along.
    /// </summary>
    private void Book(RecallDueDto recall)
    {
        Navigation.NavigateTo($"bookings/new?patientId={recall.PatientId}");
    }

    /// <summary>
    /// Opens the booking page pre-filled for this follow-up. Besides the patient it passes the
    /// doctor and the follow-up booking type.
    /// </summary>
    private void BookFollowUp(FollowUpDueDto followUp)
    {
        // Never pre-fill a past date.
        var start = followUp.DueDate.Date < DateTime.Today
            ? DateTime.Today
            : followUp.DueDate.Date;

        // GetUriWithQueryParameters escapes each value, and it drops any parameter whose value is
        // null, such as a follow-up with no doctor. The date uses the invariant yyyy-MM-dd form so
        // the query does not depend on the current culture. For example, a date due three days ago
        // becomes today's date, while one due in five days is passed unchanged.
        Navigation.NavigateTo(Navigation.GetUriWithQueryParameters(
            "bookings/new",
            new Dictionary<string, object?>
            {
                ["patientId"] = followUp.PatientId,
                ["start"] = start.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                ["doctorId"] = followUp.DoctorEmployeeId,
                ["type"] = (int)BookingType.FollowUp
            }));
    }
}
