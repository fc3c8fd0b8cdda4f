/*
 * Renders the team chat page by hand in BuildRenderTree. A sidebar lists conversations, filtered
 * by the search box, and a thread shows the selected conversation's messages above a composer. A
 * conversation is selected by a click or by the conversation query value; its detail is then
 * loaded through Gate and Chat, it is marked read, and the URL is rewritten. Sending adds an
 * optimistic entry to _pending and renders it, posts it, reloads, and only then drops the entry. A
 * 30-second PeriodicTimer and the ChatActivity event both call RefreshAsync, which stands aside
 * while _busy is set or a send is in flight. DisposeAsync unsubscribes, stops the timer and
 * releases the script module and .NET reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.TeamChat;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.TeamChat;

/// <summary>
/// The team chat page's handlers, state and markup.
/// </summary>
[Authorize]
[Route("/chat")]
public class TeamChat : ComponentBase, IAsyncDisposable
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private CultureState CultureState { get; set; } = null!;
    /// <summary>
    /// Supplies the current user, whose Id is passed to every Chat call below, and the selected
    /// tenant that OnChatActivity compares events against.
    /// </summary>
    [Inject] private AppSessionState Session { get; set; } = null!;
    /// <summary>
    /// Every Chat call in this class goes through Gate.RunAsync. Its result is read through Valid,
    /// Response and GetErrorMessage.
    /// </summary>
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private IChatActivityNotifier ChatActivity { get; set; } = null!;
    [Inject] private IChatService Chat { get; set; } = null!;

    /// <summary>
    /// Fallback poll, so a conversation opened elsewhere away from this page still updates.
    /// </summary>
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How recent two messages from the same person must be to join one visual block.
    /// </summary>
    private static readonly TimeSpan GroupingWindow = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Optional conversation to open, so a notification can link straight to one.
    /// </summary>
    [SupplyParameterFromQuery(Name = "conversation")]
    public Guid? ConversationId { get; set; }

    /// <summary>
    /// Null means the first load has not finished, which shows the progress bar. An empty list
    /// means loading ended with nothing, or failed the first time, and shows the empty state.
    /// </summary>
    private List<ChatConversationDto>? _conversations;
    /// <summary>
    /// Kept in ascending SentAt order: LoadOlderAsync treats index 0 as the oldest message, and the
    /// merge in LoadDetailAsync sorts by SentAt. Loads replace the list object rather than changing
    /// it in place.
    /// </summary>
    private List<ChatMessageDto> _messages = new();
    /// <summary>
    /// A non-null value switches the thread from the pick-a-conversation prompt to the header,
    /// messages and composer. It also adds the team-chat--open class to the root element.
    /// </summary>
    private ChatConversationDetailDto? _detail;

    /// <summary>
    /// Messages that exist server side but are not yet in <see cref="_messages"/>.
    /// A poll replaces <see cref="_messages"/> with whatever the page last fetched, so a
    /// send confirmed in the same tick would briefly vanish until the next load caught up.
    /// Kept one entry per send and removed by its own request, so two overlapping sends is handled, not just the last.
    /// </summary>
    private readonly List<(Guid Conversation, ChatMessageDto Message)> _pending = [];
    /// <summary>
    /// Counts SendAsync calls between adding and removing their pending entry. While it is above
    /// zero, RefreshAsync returns without loading.
    /// </summary>
    private int _sendsInFlight;

    /// <summary>
    /// Set on a fresh open and by LoadOlderAsync. A reload that merges into an already open
    /// conversation leaves it unchanged.
    /// </summary>
    private bool _hasOlderMessages;
    /// <summary>
    /// Set as soon as a conversation is chosen, before its detail arrives. Each load compares
    /// against it after awaiting, so a response for a conversation no longer selected is dropped.
    /// </summary>
    private Guid? _selectedId;
    private string? _search;
    /// <summary>
    /// Composer text, written on every input event. It is cleared by sending, by switching to
    /// another conversation and by closing the thread.
    /// </summary>
    private string? _text;

    /// <summary>
    /// Null when Session has no current user; it is passed to the Chat calls as is.
    /// </summary>
    private Guid? UserId => Session.CurrentUser?.Id;

    /// <summary>Conversations matching the user's search word.</summary>
    private IEnumerable<ChatConversationDto> FilteredConversations
    {
        get
        {
            // The search text is trimmed and matched anywhere in DisplayName, ignoring case under
            // the current culture. For example, " ops " matches a name containing "Ops".
            // Whitespace-only text shows the whole list.
            if (!string.IsNullOrWhiteSpace(_search))
            {
                return (_conversations ?? new List<ChatConversationDto>())
                    .Where(c => c.DisplayName.Contains(_search.Trim(), StringComparison.CurrentCultureIgnoreCase));
            }

            // A list that has not loaded yet yields an empty sequence here instead of null.
            return _conversations ?? new List<ChatConversationDto>();
        }
    }

    private string HeaderSubtitle
    {
        get
        {
            // No open conversation, no subtitle.
            if (_detail is null)
            {
                return string.Empty;
            }

            if (!_detail.Conversation.IsGroup)
            {
                // A direct conversation shows the first member who is not the current user as
                // @username. It shows nothing when there is no such member or that member's
                // username is empty.
                var other = _detail.Members.FirstOrDefault(m => m.Id != UserId);
                return other is null || string.IsNullOrEmpty(other.Username) ? string.Empty : $"@{other.Username}";
            }

            var you = L["You"].Value;
            // OrderBy is stable, so members keep their server order, except the current user. That
            // user's key of 1 moves them to the end, where the "You" text replaces their name. For
            // example, members X (self), Y, Z give "Y, Z, You".
            return string.Join(", ", _detail.Members
                .OrderBy(m => m.Id == UserId ? 1 : 0)
                .Select(m => m.Id == UserId ? you : m.DisplayName));
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals that rise in source order so the diff can match frames
    /// across renders. Loop bodies reuse the same numbers on each pass, which the diff expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["TeamChat"].Value);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenElement(5, "div");
        // The open modifier follows _detail, not _selectedId, so it only appears once a
        // conversation's detail has loaded.
        builder.AddAttribute(6, "class", $"team-chat {(_detail is not null ? "team-chat--open" : string.Empty)}");

        // Sidebar: title, search and the conversation list.
        builder.OpenElement(7, "aside");
        builder.AddAttribute(8, "class", "team-chat__sidebar");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "team-chat__sidebar-head");
        builder.OpenElement(11, "h1");
        builder.AddAttribute(12, "class", "team-chat__title");
        builder.AddContent(13, L["TeamChat"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenComponent<MudTooltip>(15);
        builder.AddComponentParameter(16, nameof(MudTooltip.Text), L["TeamChatNew"].Value);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(18);
            tip.AddComponentParameter(19, nameof(MudIconButton.Icon),
                "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21.99 4c0-1.1-.89-2-1.99-2H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h14l4 4-.01-18zM17 11h-4v4h-2v-4H7V9h4V5h2v4h4v2z\"/>");
            tip.AddComponentParameter(20, nameof(MudIconButton.Color), Color.Primary);
            tip.AddComponentParameter(21, nameof(MudIconButton.Variant), Variant.Filled);
            tip.AddComponentParameter(22, nameof(MudIconButton.Size), Size.Small);
            // Disabled while RunAsync has _busy set, so a second creation cannot start during
            // another request.
            tip.AddComponentParameter(23, nameof(MudIconButton.Disabled), _busy);
            tip.AddComponentParameter(24, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, NewChatAsync));
            tip.AddComponentParameter(25, "aria-label", L["TeamChatNew"]);
            tip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n        ");

        builder.OpenElement(27, "label");
        builder.AddAttribute(28, "class", "team-chat__search");
        builder.OpenComponent<MudIcon>(29);
        builder.AddComponentParameter(30, nameof(MudIcon.Icon),
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
        builder.AddComponentParameter(31, nameof(MudIcon.Size), Size.Small);
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\r\n            ");
        builder.OpenElement(33, "input");
        builder.AddAttribute(34, "type", "search");
        builder.AddAttribute(35, "class", "team-chat__search-input");
        builder.AddAttribute(36, "placeholder", L["Search"].Value);
        builder.AddAttribute(37, "aria-label", L["Search"].Value);
        builder.AddAttribute(38, "value", BindConverter.FormatValue(_search));
        // The binder stores every keystroke in _search, so the list is filtered again on the
        // render after each input event.
        builder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _search = value, _search));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n\r\n        ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "team-chat__list");
        // Null means the first load is still running; an empty list means there are no
        // conversations at all, as opposed to none matching the search.
        if (_conversations is null)
        {
            builder.OpenComponent<MudProgressLinear>(43);
            builder.AddComponentParameter(44, nameof(MudProgressLinear.Indeterminate), true);
            builder.AddComponentParameter(45, nameof(MudProgressLinear.Color), Color.Primary);
            builder.CloseComponent();
        }
        else if (_conversations.Count == 0)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "team-chat__empty");
            builder.OpenComponent<MudIcon>(48);
            builder.AddComponentParameter(49, nameof(MudIcon.Icon),
                "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 4v7H5.17L4 12.17V4h11m1-2H3c-.55 0-1 .45-1 1v14l4-4h10c.55 0 1-.45 1-1V3c0-.55-.45-1-1-1zm5 4h-2v9H6v2c0 .55.45 1 1 1h11l4 4V7c0-.55-.45-1-1-1z\"/>");
            builder.AddComponentParameter(50, nameof(MudIcon.Size), Size.Large);
            builder.CloseComponent();
            builder.AddMarkupContent(51, "\r\n                    ");
            builder.OpenElement(52, "span");
            builder.AddContent(53, L["TeamChatNoConversations"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The foreach variable is fresh on each pass, so each button's lambda selects its own
            // conversation.
            foreach (var conversation in FilteredConversations)
            {
                var isSelected = conversation.Id == _selectedId;
                // The selected conversation never gets the unread style or badge, since opening it
                // marks it read.
                var isUnread = conversation.UnreadCount > 0 && !isSelected;

                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class",
                    $"team-chat__item {(isSelected ? "team-chat__item--active" : string.Empty)} {(isUnread ? "team-chat__item--unread" : string.Empty)}");
                // Blazor leaves out an attribute whose value is null, so only the selected item
                // carries aria-current.
                builder.AddAttribute(57, "aria-current", isSelected ? "true" : null);
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(conversation.Id)));
                builder.AddContent(59, Avatar(conversation.DisplayName, conversation.IsGroup, "md"));
                builder.AddMarkupContent(60, "\r\n                        ");
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "team-chat__item-main");

                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "team-chat__item-row");
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "team-chat__item-name");
                builder.AddContent(67, conversation.DisplayName);
                builder.CloseElement();
                builder.AddMarkupContent(68, "\r\n                                ");
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "team-chat__item-time");
                builder.AddContent(71, FormatListTime(conversation.LastMessageAt));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(72, "\r\n                            ");

                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "team-chat__item-row");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "team-chat__item-preview");
                builder.AddAttribute(77, "dir", "auto");
                builder.AddContent(78, conversation.LastMessagePreview);
                builder.CloseElement();
                if (isUnread)
                {
                    builder.OpenElement(79, "span");
                    builder.AddAttribute(80, "class", "team-chat__badge");
                    // Counts above 99 are capped in the text: 150 shows "99+", while 7 shows 7.
                    builder.AddContent(81, conversation.UnreadCount > 99 ? "99+" : (object)conversation.UnreadCount);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(82, "\r\n\r\n    ");

        // Thread: the open conversation, or a prompt to pick one.
        builder.OpenElement(83, "section");
        builder.AddAttribute(84, "class", "team-chat__thread");
        // Shown until a detail loads, including while a selection's first load is still in flight
        // or after it failed.
        if (_detail is null)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "team-chat__empty team-chat__empty--thread");
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "team-chat__empty-icon");
            builder.OpenComponent<MudIcon>(89);
            builder.AddComponentParameter(90, nameof(MudIcon.Icon),
                "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 4h16v12H5.17L4 17.17V4m0-2c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2H4zm2 10h8v2H6v-2zm0-3h12v2H6V9zm0-3h12v2H6V6z\"/>");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(91, "\r\n                ");
            builder.OpenElement(92, "span");
            builder.AddContent(93, L["TeamChatSelectConversation"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n                ");
            builder.OpenComponent<MudButton>(95);
            builder.AddComponentParameter(96, nameof(MudButton.Variant), Variant.Filled);
            builder.AddComponentParameter(97, nameof(MudButton.Color), Color.Primary);
            builder.AddComponentParameter(98, nameof(MudButton.StartIcon),
                "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21.99 4c0-1.1-.89-2-1.99-2H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h14l4 4-.01-18zM17 11h-4v4h-2v-4H7V9h4V5h2v4h4v2z\"/>");
            builder.AddComponentParameter(99, nameof(MudButton.Disabled), _busy);
            builder.AddComponentParameter(100, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, NewChatAsync));
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(102, L["TeamChatNew"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            var current = _detail.Conversation;

            builder.OpenElement(103, "header");
            builder.AddAttribute(104, "class", "team-chat__header");
            builder.OpenComponent<MudIconButton>(105);
            builder.AddComponentParameter(106, nameof(MudIconButton.Class), "team-chat__back");
            builder.AddComponentParameter(107, nameof(MudIconButton.Icon),
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
            builder.AddComponentParameter(108, nameof(MudIconButton.Size), Size.Small);
            // CloseConversation clears the selection and drops the query value, returning to the
            // list.
            builder.AddComponentParameter(109, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, CloseConversation));
            builder.AddComponentParameter(110, "aria-label", L["Back"]);
            builder.CloseComponent();
            builder.AddMarkupContent(111, "\r\n                ");
            builder.AddContent(112, Avatar(current.DisplayName, current.IsGroup, "md"));
            builder.AddMarkupContent(113, "\r\n                ");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "team-chat__header-main");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "team-chat__header-name");
            builder.AddContent(118, current.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(119, "\r\n                    ");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "team-chat__header-sub");
            builder.AddContent(122, HeaderSubtitle);
            builder.CloseElement();
            builder.CloseElement();

            // Adding members and leaving are only offered for group conversations.
            if (current.IsGroup)
            {
                builder.OpenComponent<MudTooltip>(123);
                builder.AddComponentParameter(124, nameof(MudTooltip.Text), L["TeamChatAddMembers"].Value);
                builder.AddAttribute(125, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenComponent<MudIconButton>(126);
                    tip.AddComponentParameter(127, nameof(MudIconButton.Icon),
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>");
                    tip.AddComponentParameter(128, nameof(MudIconButton.Size), Size.Small);
                    tip.AddComponentParameter(129, nameof(MudIconButton.Disabled), _busy);
                    tip.AddComponentParameter(130, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, AddMembersAsync));
                    tip.AddComponentParameter(131, "aria-label", L["TeamChatAddMembers"]);
                    tip.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(132, "\r\n                    ");
                builder.OpenComponent<MudMenu>(133);
                builder.AddComponentParameter(134, nameof(MudMenu.Icon),
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
                builder.AddComponentParameter(135, nameof(MudMenu.Size), Size.Small);
                builder.AddComponentParameter(136, nameof(MudMenu.AriaLabel), L["More"].Value);
                builder.AddComponentParameter(137, nameof(MudMenu.AnchorOrigin), EndMenuOrigin.Anchor(CultureState.IsRightToLeft));
                builder.AddComponentParameter(138, nameof(MudMenu.TransformOrigin), EndMenuOrigin.Transform(CultureState.IsRightToLeft));
                builder.AddAttribute(139, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.OpenComponent<MudMenuItem>(140);
                    menu.AddComponentParameter(141, nameof(MudMenuItem.Icon),
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>");
                    menu.AddComponentParameter(142, nameof(MudMenuItem.IconColor), Color.Error);
                    menu.AddComponentParameter(143, nameof(MudMenuItem.Disabled), _busy);
                    menu.AddComponentParameter(144, nameof(MudMenuItem.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, LeaveGroupAsync));
                    menu.AddAttribute(145, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddContent(146, L["TeamChatLeaveGroup"].Value);
                    }));
                    menu.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "team-chat__messages");
            // BuildRows lists rows oldest first, and reversing emits the newest first. In markup
            // order, each day divider therefore follows the messages of its day, and the
            // show-older button comes after all rows.
            foreach (var row in Enumerable.Reverse(BuildRows()))
            {
                var message = row.Message;
                // A row with no message is a day divider and carries only its label.
                if (message is null)
                {
                    builder.OpenElement(149, "div");
                    builder.AddAttribute(150, "class", "team-chat__day");
                    builder.OpenElement(151, "span");
                    builder.AddContent(152, row.DayLabel);
                    builder.CloseElement();
                    builder.CloseElement();
                    continue;
                }

                // Sender details only matter in groups, and never for the user's own messages.
                var showSender = current.IsGroup && !message.IsMine;

                builder.OpenElement(153, "div");
                builder.AddAttribute(154, "class",
                    $"team-chat__row {(message.IsMine ? "team-chat__row--out" : "team-chat__row--in")} {(row.First ? "team-chat__row--first" : string.Empty)} {(row.Last ? "team-chat__row--last" : string.Empty)}");
                // Keying by message Id lets the diff keep each row's element when older messages
                // are prepended or a reload merges new ones in.
                builder.SetKey(message.Id);

                if (showSender)
                {
                    builder.OpenElement(155, "span");
                    builder.AddAttribute(156, "class", "team-chat__row-avatar");
                    // The avatar slot is present on every incoming group row, but only the last
                    // row of a block fills it.
                    if (row.Last)
                    {
                        builder.AddContent(157, Avatar(message.SenderName, false, "sm"));
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", $"team-chat__bubble {(row.Pending ? "team-chat__bubble--pending" : string.Empty)}");
                // The name appears once, on the first row of a block. Its hue matches the avatar's
                // because both come from Hue(SenderName).
                if (showSender && row.First)
                {
                    builder.OpenElement(160, "div");
                    builder.AddAttribute(161, "class", "team-chat__sender");
                    builder.AddAttribute(162, "style", $"--avatar-h: {Hue(message.SenderName)}");
                    builder.AddContent(163, message.SenderName);
                    builder.CloseElement();
                }

                builder.OpenElement(164, "span");
                builder.AddAttribute(165, "class", "team-chat__text");
                builder.AddAttribute(166, "dir", "auto");
                builder.AddContent(167, message.Body);
                builder.CloseElement();
                builder.AddMarkupContent(168, "\r\n                            ");
                builder.OpenElement(169, "span");
                builder.AddAttribute(170, "class", "team-chat__meta");
                builder.AddContent(171, FormatTime(message.SentAt));
                // Own messages get a status icon, and which of the two icons appears depends on
                // whether the row is still pending.
                if (message.IsMine)
                {
                    builder.OpenComponent<MudIcon>(172);
                    builder.AddComponentParameter(173, nameof(MudIcon.Icon), row.Pending
                        ? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8zm.5-13H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.2L4.8 12l-1.4 1.4L9 19 21 7l-1.4-1.4L9 16.2z\"/>");
                    builder.AddComponentParameter(174, nameof(MudIcon.Class), "team-chat__status");
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Shown only while the server reports older messages beyond those loaded.
            if (_hasOlderMessages)
            {
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "team-chat__older");
                builder.OpenComponent<MudButton>(177);
                builder.AddComponentParameter(178, nameof(MudButton.Size), Size.Small);
                builder.AddComponentParameter(179, nameof(MudButton.Variant), Variant.Text);
                builder.AddComponentParameter(180, nameof(MudButton.Disabled), _busy);
                builder.AddComponentParameter(181, nameof(MudButton.StartIcon),
                    "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>");
                builder.AddComponentParameter(182, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, LoadOlderAsync));
                builder.AddAttribute(183, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(184, L["TeamChatShowOlder"].Value);
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(185, "footer");
            builder.AddAttribute(186, "class", "team-chat__composer");
            builder.OpenElement(187, "textarea");
            builder.AddAttribute(188, "class", "team-chat__input");
            builder.AddAttribute(189, "dir", "auto");
            builder.AddAttribute(190, "rows", "1");
            // The browser stops input at 4000 characters; SendAsync itself checks no length.
            builder.AddAttribute(191, "maxlength", "4000");
            builder.AddAttribute(192, "placeholder", L["TeamChatTypeMessage"].Value);
            builder.AddAttribute(193, "aria-label", L["TeamChatTypeMessage"].Value);
            builder.AddAttribute(194, "value", BindConverter.FormatValue(_text));
            builder.AddAttribute(195, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _text = value, _text));
            builder.SetUpdatesAttributeName("value");
            // OnAfterRenderAsync attaches the script to this captured reference and also uses it
            // to focus the composer.
            builder.AddElementReferenceCapture(196, value => _composer = value);
            builder.CloseElement();
            builder.AddMarkupContent(197, "\r\n                ");
            builder.OpenElement(198, "button");
            builder.AddAttribute(199, "type", "button");
            builder.AddAttribute(200, "class", "team-chat__send");
            // Blazor omits disabled when the value is false, so the button enables once the text
            // holds a non-whitespace character.
            builder.AddAttribute(201, "disabled", string.IsNullOrWhiteSpace(_text));
            builder.AddAttribute(202, "title", L["Send"].Value);
            builder.AddAttribute(203, "aria-label", L["Send"].Value);
            // Clicking sends the current _text; Enter in the composer goes through
            // SendFromComposer instead.
            builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
            builder.OpenComponent<MudIcon>(205);
            builder.AddComponentParameter(206, nameof(MudIcon.Icon),
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>");
            builder.AddComponentParameter(207, nameof(MudIcon.Size), Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One thing the thread lays out: a message, unless <see cref="Message"/> is null, in which
    /// case it is a day divider.
    /// </summary>
    private sealed record ChatRow(
        ChatMessageDto? Message,
        string? DayLabel,
        bool First,
        bool Last,
        bool Pending);

    /// <summary>
    /// Expands the loaded messages into rows, adding a divider where the calendar day changes
    /// and working out where each run of messages from one person begins and ends.
    /// </summary>
    private List<ChatRow> BuildRows()
    {
        // Only optimistic messages sent to the selected conversation are shown. Those for another
        // conversation stay in _pending until their own send removes them.
        var unconfirmed = _pending
            .Where(p => p.Conversation == _selectedId)
            .Select(p => p.Message)
            .ToList();

        // Pending messages are appended after the loaded ones as they are, without sorting.
        var all = _messages
            .Concat(unconfirmed)
            .ToList();

        // Only an initial capacity; extra day dividers simply grow the list.
        var rows = new List<ChatRow>(all.Count + 4);

        for (var index = 0; index < all.Count; index++)
        {
            var message = all[index];
            var earlier = index > 0 ? all[index - 1] : null;
            var later = index + 1 < all.Count ? all[index + 1] : null;

            // Days are compared in local time. A message at 23:58 and the next at 00:03 local time
            // get a divider between them, even though they are five minutes apart.
            if (earlier is null || earlier.SentAt.ToLocalTime().Date != message.SentAt.ToLocalTime().Date)
            {
                rows.Add(new ChatRow(null, FormatDay(message.SentAt), false, false, false));
            }

            // SameBlock needs the same sender, the same local date and a gap under five minutes.
            // For example, A at 10:00, A at 10:03 and B at 10:04 give A1 First only, A2 Last only,
            // and B both. A 10:05 reply from A after 10:00 would start a new block, because the
            // limit is strict.
            rows.Add(new ChatRow(
                message,
                null,
                First: earlier is null || !SameBlock(earlier, message),
                Last: later is null || !SameBlock(message, later),
                Pending: unconfirmed.Contains(message)));
        }

        return rows;
    }

    /// <summary>
    /// Whether <paramref name="later"/> continues <paramref name="earlier"/>'s visual block.
    /// </summary>
    private static bool SameBlock(ChatMessageDto earlier, ChatMessageDto later) =>
        earlier.SenderUserId == later.SenderUserId &&
        earlier.SentAt.ToLocalTime().Date == later.SentAt.ToLocalTime().Date &&
        later.SentAt - earlier.SentAt < GroupingWindow;

    protected override async Task OnInitializedAsync()
    {
        // Session must be initialized before UserId and the selected tenant are read by the loads
        // below.
        await Session.EnsureInitializedAsync();
        await LoadConversationsAsync();

        // Opens the conversation named in the query, so a link can land directly in a thread.
        if (ConversationId is { } openId)
        {
            await SelectAsync(openId);
        }

        // DisposeAsync may already have run during the awaits above. Subscribing or starting the
        // timer now would leave a handler and a loop that nothing tears down.
        if (_disposed)
        {
            return;
        }

        ChatActivity.Changed += OnChatActivity;
        _refreshCancellation = new CancellationTokenSource();
        // Deliberately not awaited, so initialization finishes while the loop runs until
        // DisposeAsync cancels its token.
        _ = RefreshPeriodicallyAsync(_refreshCancellation.Token);
    }

    // refreshes periodically so a message arriving lands without the page being left and re-entered.
    private CancellationTokenSource? _refreshCancellation;
    /// <summary>
    /// Set by DisposeAsync and read by OnInitializedAsync after its awaits.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Set for the whole of a RunAsync action. It disables the action buttons and makes
    /// RefreshAsync skip.
    /// </summary>
    private bool _busy;
    private ElementReference _composer;
    /// <summary>
    /// Id of the textarea the script is attached to. A different Id means a new textarea was
    /// rendered, for example after closing and reopening a thread, and it must be attached again.
    /// </summary>
    private string? _attachedComposerId;
    /// <summary>
    /// Set by SelectAsync and SendAsync, and consumed by the next render that has a composer.
    /// </summary>
    private bool _focusComposer;
    /// <summary>
    /// Imported once on first attach, reused afterwards and disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Created once and handed to the script so it can call SendFromComposer; disposed in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<TeamChat>? _dotNet;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The composer only exists while a conversation is open; until then there is nothing to attach to.
        if (_detail is null || _composer.Id is not { } composerId)
        {
            return;
        }

        try
        {
            if (composerId != _attachedComposerId)
            {
                // The ??= means the module is imported only once per component, however many
                // textareas get attached.
                _module ??= await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/ValmeRex.Shared.UI/js/teamChat.js");
                _dotNet ??= DotNetObjectReference.Create(this);
                await _module.InvokeVoidAsync("attachComposer", _composer, _dotNet);
                _attachedComposerId = composerId;
            }

            // SelectAsync only asks for focus; it is given here once the composer has rendered.
            if (_focusComposer && _module is not null)
            {
                // The flag is cleared before the call, so a failing focus is not retried on every
                // later render.
                _focusComposer = false;
                await _module.InvokeVoidAsync("focusComposer", _composer);
            }
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Called from script when the user presses Enter with the composer focused.
    /// </summary>
    [JSInvokable]
    public Task SendFromComposer(string value) => InvokeAsync(async () =>
    {
        // Script calls arrive outside the renderer's context, hence InvokeAsync. StateHasChanged
        // is needed because, unlike an event callback, this path does not re-render on its own.
        _text = value;
        await SendAsync();
        StateHasChanged();
    });

    /// <summary>
    /// A conversation with this person changed; refresh unless it belongs to another tenant.
    /// </summary>
    private void OnChatActivity(Guid? tenantId)
    {
        // A null tenant always refreshes; otherwise only events for Session's selected tenant do.
        if (tenantId is not null && tenantId != Session.SelectedTenant?.Id)
        {
            return;
        }

        // Not awaited; InvokeAsync moves the refresh onto the renderer's context so it does not
        // run alongside a render.
        _ = InvokeAsync(RefreshAsync);
    }

    private async Task RefreshPeriodicallyAsync(CancellationToken cancellationToken)
    {
        // The timer is disposed when the loop ends, whether by cancellation or by disposal of the
        // token source.
        using var timer = new PeriodicTimer(RefreshInterval);
        try
        {
            // Each tick waits for its refresh to finish, so refreshes from this loop never overlap
            // one another.
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                await InvokeAsync(RefreshAsync);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Reloads the conversation list and, when one is open, its latest messages, keeping the
    /// current search filter and any older messages already loaded.
    /// </summary>
    private async Task RefreshAsync()
    {
        // An optimistic message is about to be replaced again by the load this would run, so let
        // the send settle it instead of discarding it now.
        if (_busy || _sendsInFlight > 0)
        {
            // A RunAsync action already reloads what it changed, so skipping here avoids
            // overlapping loads of the same state.
            return;
        }

        // The list is reloaded first, then the open conversation's messages. markRead is true, so
        // messages that arrive while the thread is open are marked read as they come in.
        await LoadConversationsAsync();

        if (_selectedId is { } openId)
        {
            await LoadDetailAsync(openId, markRead: true);
        }

        // Called from a timer or an event, not a UI callback, so nothing else would trigger a
        // render.
        StateHasChanged();
    }

    private async Task LoadConversationsAsync()
    {
        var result = await Gate.RunAsync(() => Chat.GetConversationsAsync(UserId));
        if (result.Valid && result.Response is not null)
        {
            // Only a valid, non-null response replaces the list; a failed refresh keeps the last
            // good one on screen.
            _conversations = result.Response;
        }
        else if (_conversations is null)
        {
            // A failure on the very first load still ends the progress bar by showing the empty
            // state.
            _conversations = new List<ChatConversationDto>();
        }
    }

    private async Task SelectAsync(Guid conversationId)
    {
        // A half-written note is only kept when the same conversation is selected again.
        if (_selectedId != conversationId)
        {
            // A half-written note does not carry over to a different conversation.
            _text = null;
        }

        _selectedId = conversationId;
        // Focus is only requested here; OnAfterRenderAsync applies it once the composer exists.
        _focusComposer = true;
        await LoadDetailAsync(conversationId, markRead: true);

        // Only when the load kept this conversation selected.
        if (_selectedId == conversationId && ConversationId != conversationId)
        {
            // Replaces the current history entry without reloading the page, so moving between
            // conversations adds no back-button steps. The check skips navigation when the query
            // already names this conversation.
            Navigation.NavigateTo(Navigation.GetUriWithQueryParameter("conversation", conversationId), false, true);
        }
    }

    /// <summary>
    /// Returns to the conversation list from the mobile thread view.
    /// </summary>
    private void CloseConversation()
    {
        // Clears the selection first, so any load still in flight sees a different _selectedId and
        // drops its result. _hasOlderMessages is left alone because the next fresh open sets it.
        _selectedId = null;
        _detail = null;
        _messages = new List<ChatMessageDto>();
        _text = null;
        // A null value removes the conversation parameter from the URL.
        Navigation.NavigateTo(Navigation.GetUriWithQueryParameter("conversation", (Guid?)null), false, true);
    }

    private async Task LoadDetailAsync(Guid conversationId, bool markRead)
    {
        var result = await Gate.RunAsync(() => Chat.GetConversationAsync(conversationId, UserId));
        // Another conversation was chosen, or the thread was closed, while this request was out,
        // so the response is stale.
        if (_selectedId != conversationId)
        {
            return;
        }

        // A failed load closes the thread. SelectAsync then sees the selection gone and leaves the
        // URL unchanged.
        if (!result.Valid || result.Response is null)
        {
            _detail = null;
            _selectedId = null;
            return;
        }

        // A fresh open takes the server's messages wholesale, while a reload of the open
        // conversation merges into what is already shown.
        var openingFresh = _detail is null || _detail.Conversation.Id != conversationId;
        _detail = result.Response;

        if (openingFresh)
        {
            _messages = _detail.Messages;
            _hasOlderMessages = _detail.HasOlderMessages;
        }
        else
        {
            // Reloading the open conversation would otherwise throw away what "show older"
            // had already loaded.
            var known = _messages.Select(m => m.Id).ToHashSet();
            // Merges by Id and sorts by SentAt. With ids 1–3 loaded (1 from "show older") and a
            // reload returning 2–4, the result is 1, 2, 3, 4.
            _messages = _messages
                .Concat(_detail.Messages.Where(m => !known.Contains(m.Id)))
                .OrderBy(m => m.SentAt)
                .ToList();
        }

        // Only marks read when the server reports unread messages, so reloads of a read thread
        // make no extra call.
        if (markRead && _detail.Conversation.UnreadCount > 0)
        {
            // The mark-read result is not checked; the local counts below are zeroed regardless.
            await Gate.RunAsync(() => Chat.MarkReadAsync(conversationId, UserId));
            _detail.Conversation.UnreadCount = 0;

            // The sidebar entry is zeroed too, so its badge disappears without waiting for the
            // next list load.
            var listed = _conversations?.FirstOrDefault(c => c.Id == conversationId);
            if (listed is not null)
            {
                listed.UnreadCount = 0;
            }
        }
    }

    private async Task LoadOlderAsync()
    {
        // There is no anchor to page back from without an open conversation and at least one
        // loaded message.
        if (_selectedId is not { } id || _messages.Count == 0)
        {
            return;
        }

        // _messages is ascending, so index 0 is the oldest loaded message, and its time is the
        // cut-off for the next page.
        var before = _messages[0].SentAt;
        await RunAsync(async () =>
        {
            var result = await Gate.RunAsync(() => Chat.GetOlderMessagesAsync(id, before, UserId));
            if (!result.Valid || result.Response is null)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                return;
            }

            // Checked after the request, because the user may have switched conversations while it
            // was running.
            if (_selectedId != id)
            {
                return;
            }

            var known = _messages.Select(m => m.Id).ToHashSet();
            // New older messages are put before the current ones, skipping any Id already shown.
            // This assumes the server returns each page in ascending order.
            _messages = result.Response.Messages.Where(m => !known.Contains(m.Id)).Concat(_messages).ToList();
            _hasOlderMessages = result.Response.HasOlderMessages;
        });
    }

    private async Task SendAsync()
    {
        if (_selectedId is not { } id || string.IsNullOrWhiteSpace(_text))
        {
            return;
        }

        // The trimmed body is both shown and sent, so the optimistic copy matches what the server
        // receives.
        var body = _text.Trim();
        // The new Guid identifies this send's own entry in _pending. It only exists locally, until
        // the reload brings back the server's copy.
        var pending = new ChatMessageDto
        {
            Id = Guid.NewGuid(),
            SenderUserId = UserId ?? Guid.Empty,
            SenderName = Session.CurrentUser?.DisplayName ?? string.Empty,
            Body = body,
            SentAt = DateTime.UtcNow,
            IsMine = true
        };

        // Clearing the text before any await also disables the send button, so a quick second
        // click finds nothing to send.
        _text = null;
        _focusComposer = true;
        // The entry is recorded with its conversation, so switching away hides it there instead of
        // showing it in the wrong thread.
        _pending.Add((id, pending));
        _sendsInFlight++;
        // Renders the optimistic message immediately, before the request goes out.
        StateHasChanged();

        try
        {
            var result = await Gate.RunAsync(() => Chat.SendMessageAsync(id, body, UserId));
            if (!result.Valid)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                // On failure the body is put back, but only if the user is still in that
                // conversation and has not typed something new since.
                if (_selectedId == id && string.IsNullOrEmpty(_text))
                {
                    _text = body;
                }
            }

            // Reloads the thread without marking read, then the sidebar, so the server's copy is
            // in _messages before the pending entry is removed below.
            if (_selectedId == id)
            {
                await LoadDetailAsync(id, markRead: false);
            }

            await LoadConversationsAsync();
        }
        finally
        {
            // Removal happens in finally, so a failed or thrown send never leaves its optimistic
            // message behind. On success the reload above already holds the server copy, so the
            // message does not flicker out.
            _pending.RemoveAll(p => p.Message.Id == pending.Id);
            _sendsInFlight--;
        }
    }

    private async Task NewChatAsync()
    {
        // Nobody is excluded when starting a new chat.
        var selection = await ChoosePeopleAsync(addingMembers: false, new HashSet<Guid>());
        if (selection is null)
        {
            return;
        }

        await RunAsync(async () =>
        {
            // Exactly one chosen person starts a direct conversation; any other count goes to
            // group creation. A null group name is sent as an empty string.
            var result = selection.UserIds.Count == 1
                ? await Gate.RunAsync(() => Chat.StartDirectConversationAsync(selection.UserIds[0], UserId))
                : await Gate.RunAsync(() => Chat.CreateGroupAsync(selection.GroupName ?? string.Empty, selection.UserIds, UserId));

            if (!result.Valid)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                return;
            }

            await LoadConversationsAsync();
            // The list is reloaded first so the new conversation is in the sidebar when it gets
            // selected. Response is the new conversation's id.
            await SelectAsync(result.Response);
        });
    }

    private async Task AddMembersAsync()
    {
        // Needs the loaded detail for its member list, not just a selection.
        if (_selectedId is not { } id || _detail is null)
        {
            return;
        }

        // Current members are excluded, so the dialog only offers people not yet in the group.
        var selection = await ChoosePeopleAsync(
            addingMembers: true,
            _detail.Members.Select(m => m.Id).ToHashSet());
        if (selection is null)
        {
            return;
        }

        await RunAsync(async () =>
        {
            var result = await Gate.RunAsync(() => Chat.AddGroupMembersAsync(id, selection.UserIds, UserId));
            if (!result.Valid)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
            }

            // Reloads even after a failure, so the thread and list show whatever the server now
            // holds.
            await LoadDetailAsync(id, markRead: false);
            await LoadConversationsAsync();
        });
    }

    private async Task LeaveGroupAsync()
    {
        if (_selectedId is not { } id)
        {
            return;
        }

        // ShowMessageBoxAsync returns null when the box is dismissed, so only an explicit Yes
        // proceeds.
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["TeamChatLeaveGroup"], L["TeamChatLeaveConfirm"], L["Yes"], L["No"]);
        if (confirmed != true)
        {
            return;
        }

        await RunAsync(async () =>
        {
            var result = await Gate.RunAsync(() => Chat.LeaveGroupAsync(id, UserId));
            if (!result.Valid)
            {
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                return;
            }

            // Closing before reloading clears the selection, so the reloaded list no longer marks
            // the group as open.
            CloseConversation();
            await LoadConversationsAsync();
        });
    }

    private async Task<ChatPeopleSelection?> ChoosePeopleAsync(bool addingMembers, HashSet<Guid> exclude)
    {
        // Colleagues are fetched fresh each time the dialog opens; a failure reports the error and
        // opens nothing.
        var directory = await Gate.RunAsync(() => Chat.GetColleaguesAsync(UserId));
        if (!directory.Valid || directory.Response is null)
        {
            Snackbar.Add(L.ServerMessage(directory.GetErrorMessage()), Severity.Error);
            return null;
        }

        // Passes the colleagues minus the excluded ids, and whether the dialog is adding members
        // or starting a chat.
        var parameters = new DialogParameters<ChatPeopleDialog>
        {
            { d => d.Colleagues, directory.Response.Where(c => !exclude.Contains(c.Id)).ToList() },
            { d => d.AddingMembers, addingMembers }
        };

        var dialog = await DialogService.ShowAsync<ChatPeopleDialog>(
            addingMembers ? L["TeamChatAddMembers"] : L["TeamChatNew"],
            parameters,
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });

        var state = await dialog.Result;
        // Cancelling, a null result or data of another type all count as no selection.
        return state is not null && !state.Canceled ? state.Data as ChatPeopleSelection : null;
    }

    /// <summary>
    /// Runs a request, keeping the list responsive while it is in flight.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        // While set, the action buttons are disabled and RefreshAsync skips. The finally resets it
        // even when the action throws.
        _busy = true;
        try
        {
            await action();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Sequence numbers restart at 0 because each fragment is diffed on its own.
    /// </summary>
    private RenderFragment Avatar(string name, bool group, string size) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"team-chat__avatar team-chat__avatar--{size}");
        builder.AddAttribute(2, "style", $"--avatar-h: {Hue(name)}");
        builder.AddAttribute(3, "aria-hidden", "true");

        // Groups get an icon; people get what NameInitials.From returns for the name.
        if (group)
        {
            builder.OpenComponent<MudIcon>(4);
            builder.AddComponentParameter(5, nameof(MudIcon.Icon),
                "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M12,12.75c1.63,0,3.07,0.39,4.24,0.9c1.08,0.48,1.76,1.56,1.76,2.73L18,18H6l0-1.61c0-1.18,0.68-2.26,1.76-2.73 C8.93,13.14,10.37,12.75,12,12.75z M4,13c1.1,0,2-0.9,2-2c0-1.1-0.9-2-2-2s-2,0.9-2,2C2,12.1,2.9,13,4,13z M5.13,14.1 C4.76,14.04,4.39,14,4,14c-0.99,0-1.93,0.21-2.78,0.58C0.48,14.9,0,15.62,0,16.43V18l4.5,0v-1.61C4.5,15.56,4.73,14.78,5.13,14.1z M20,13c1.1,0,2-0.9,2-2c0-1.1-0.9-2-2-2s-2,0.9-2,2C18,12.1,18.9,13,20,13z M24,16.43c0-0.81-0.48-1.53-1.22-1.85 C21.93,14.21,20.99,14,20,14c-0.39,0-0.76,0.04-1.13,0.1c0.4,0.68,0.63,1.46,0.63,2.29V18l4.5,0V16.43z M12,6c1.66,0,3,1.34,3,3 c0,1.66-1.34,3-3,3s-3-1.34-3-3C9,7.34,10.34,6,12,6z\"/></g>");
            builder.AddComponentParameter(6, nameof(MudIcon.Size), Size.Small);
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(7, NameInitials.From(name, "·"));
        }

        builder.CloseElement();
    };

    /// <summary>Hue of an avatar, stable per person.</summary>
    private static string Hue(string name)
    {
        // Same name, same hue, so a person's avatar and sender label keep one colour across
        // renders and sessions.
        var hash = 0;
        foreach (var character in name ?? string.Empty)
        {
            hash = (hash * 31) + character;
        }

        // Folds the hash into 0–359. For example, "AB" gives 65 × 31 + 66 = 2081, which is 281. A
        // negative hash such as -10 becomes (-10 + 360) % 360 = 350.
        return (((hash % 360) + 360) % 360).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The "t" format gives the culture's short time pattern, shown in local time.
    /// </summary>
    private string FormatTime(DateTime utc) =>
        utc.ToLocalTime().ToString("t", CultureState.GetCurrentCulture());

    /// <summary>
    /// List time: the time of day for today, "yesterday" or the weekday within a week, then a date.
    /// </summary>
    private string FormatListTime(DateTime? utc)
    {
        if (utc is not { } value)
        {
            return string.Empty;
        }

        var culture = CultureState.GetCurrentCulture();
        var local = value.ToLocalTime();

        // Counts whole days between today and the message's local date. Zero shows the time, one
        // shows the "Yesterday" text, and 2–6 show the short weekday; a 10-day-old message shows
        // the short date. A date after today gives a negative count, which also falls into the
        // weekday arm.
        return (DateTime.Today - local.Date).Days switch
        {
            0 => local.ToString("t", culture),
            1 => L["Yesterday"],
            < 7 => local.ToString("ddd", culture),
            _ => local.ToString("d", culture)
        };
    }

    /// <summary>
    /// Names the day a run of messages was sent on, the thread's equivalent to a date separator.
    /// </summary>
    private string FormatDay(DateTime utc)
    {
        var culture = CultureState.GetCurrentCulture();
        var date = utc.ToLocalTime().Date;
        // Counted like FormatListTime, from today's date to the message's local date.
        var days = (DateTime.Today - date).Days;

        // Zero and one use the "Today" and "Yesterday" texts, and 2–6 days ago give the full
        // weekday name. Anything else uses the month-and-day pattern within the current year, and
        // the long date pattern otherwise, for example for a day in an earlier year.
        return days switch
        {
            0 => L["Today"],
            1 => L["Yesterday"],
            _ => days > 1 && days < 7
                ? date.ToString("dddd", culture)
                : date.ToString(date.Year == DateTime.Today.Year ? "M" : "D", culture)
        };
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first stops new activity events from queuing refreshes on a component
        // being torn down.
        ChatActivity.Changed -= OnChatActivity;
        // Lets an OnInitializedAsync still awaiting see the disposal and skip subscribing.
        _disposed = true;
        // Cancelling ends the refresh loop's wait; the loop catches the cancellation and returns.
        _refreshCancellation?.Cancel();
        _refreshCancellation?.Dispose();

        // Releases the .NET reference before the module, so script can no longer call
        // SendFromComposer.
        _dotNet?.Dispose();
        if (_module is not null)
        {
            try
            {
                // Disposal can fail once the connection to the browser is gone; that case is
                // swallowed.
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }
}
