/*
 * Renders the invitations the current user has sent as a table, and drives one dialog that both
 * creates new invitations and shows the link or code that comes back. The list is fetched through
 * the invitation service on initialization and fetched again after each successful create, renew
 * or revoke. The dialog has two modes keyed on _share. While it is null, the dialog shows the
 * channel, email and role form. Once a create or renew returns a share, the same dialog shows a QR
 * code and a copy field for the link, or the raw code when no usable link exists. The whole render
 * tree is built by hand, so each helper takes a base sequence number and its callers keep those
 * ranges apart.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Invitations;

/// <summary>
/// Builds its UI in BuildRenderTree rather than in markup. All mutable state lives in the private
/// fields below and is changed by the event handlers and LoadAsync, each of which Blazor follows
/// with a re-render.
/// </summary>
public class ClinicInvitationsPanel : ComponentBase
{
    #region Injections
    /// <summary>
    /// Only IsHybrid is read, in ShareLink, to decide whether a relative link is resolved or
    /// dropped in favour of the invite code.
    /// </summary>
    [Inject] ValmeRex.Shared.UI.Services.HostMode HostMode { get; set; } = default!;
    /// <summary>
    /// Supplies the culture name sent with create and renew calls, and the culture used to format
    /// the expiry date in the share view.
    /// </summary>
    [Inject] ValmeRex.Shared.UI.Services.CultureState CultureState { get; set; } = default!;
    /// <summary>
    /// Source of the current user's id, read through ActorUserId.
    /// </summary>
    [Inject] AppSessionState Session { get; set; } = default!;
    [Inject] NavigationManager NavigationManager { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Its results are cast to string wherever a component parameter or content expects a string.
    /// Indexer arguments fill the placeholders in the resource text.
    /// </summary>
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    /// <summary>
    /// Each call returns a result checked through Valid. Response carries the data and
    /// GetErrorMessage gives the text for the error snackbar.
    /// </summary>
    [Inject] ITenantInvitationService Invitations { get; set; } = default!;

    #endregion

    #region Parameters

    /// <summary>Roles shown in the invite dialog's role selector.</summary>
    [Parameter] public IReadOnlyList<RoleDto> Roles { get; set; } = Array.Empty<RoleDto>();

    #endregion

    #region Fields

    /// <summary>
    /// Rows handed to the table. LoadAsync replaces the whole list, and leaves it unchanged when a
    /// load fails.
    /// </summary>
    List<TenantInvitationDto> _invitations = new();
    /// <summary>
    /// Starts true so the first render shows the table's loading state until the load started in
    /// OnInitializedAsync finishes.
    /// </summary>
    bool _isLoading = true;
    /// <summary>
    /// Set while a create, renew or revoke call is running. It disables the row action buttons and
    /// the dialog's Cancel and submit buttons, and CreateAsync returns early while it is set.
    /// </summary>
    bool _isSaving;
    /// <summary>
    /// Bound to the dialog's Visible parameter. The dialog's own VisibleChanged callback writes
    /// back into it.
    /// </summary>
    bool _showDialog;

    /// <summary>
    /// Mode switch for the dialog. Null shows the invite form; non-null shows the result of the
    /// last create or renew.
    /// </summary>
    TenantInvitationShareDto? _share;
    /// <summary>
    /// Not reset by OpenInviteDialog, so the form reopens on the last chosen channel.
    /// </summary>
    InvitationChannel _channel = InvitationChannel.Email;
    /// <summary>
    /// _email serves the Email channel and _accountEmail serves the Username channel. Because they
    /// are kept separately, switching channels does not carry typed text across. Both are trimmed
    /// only when sent.
    /// </summary>
    string _email = string.Empty;
    string _accountEmail = string.Empty;
    /// <summary>
    /// Optional role. It is null when the select is cleared and is sent to the service as is.
    /// </summary>
    Guid? _roleId;

    static readonly DialogOptions _dialogOptions = new() { MaxWidth = MaxWidth.Large, FullWidth = true };

    /// <summary>
    /// Column keys in display order. BuildHeader uses each one as a localization key for the
    /// header, and RowTemplate passes the same keys to AddCell as cell data labels. The two must
    /// therefore stay in the same order, with one header for each of the eight cells.
    /// </summary>
    static readonly string[] _columns = { "Invitee", "InviteMethod", "InvitedBy", "Role", "Status", "SentDate", "ExpiresAt", "Actions" };

    /// <summary>
    /// Sets the order of the toggle buttons in the invite form. A channel left out here cannot be
    /// chosen in the form.
    /// </summary>
    static readonly InvitationChannel[] _channelOrder = { InvitationChannel.Email, InvitationChannel.Link, InvitationChannel.Username };

    /// <summary>
    /// SVG inner markup strings handed to MudBlazor Icon, StartIcon and EmptyIcon parameters. The
    /// components render them as markup.
    /// </summary>
    const string PersonAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    const string PersonAddOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0-6c1.1 0 2 .9 2 2s-.9 2-2 2-2-.9-2-2 .9-2 2-2zm0 8c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4zm-6 4c.22-.72 3.31-2 6-2 2.7 0 5.8 1.29 6 2H9zm-3-3v-3h3v-2H6V7H4v3H1v2h3v3z\"/>";

    const string QrCodeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>";

    const string ContentCopyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";

    const string EmailIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M22 6c0-1.1-.9-2-2-2H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6zm-2 0l-8 5-8-5h16zm0 12H4V8l8 5 8-5v10z\"/>";

    const string PersonIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 6c1.1 0 2 .9 2 2s-.9 2-2 2-2-.9-2-2 .9-2 2-2m0 10c2.7 0 5.8 1.29 6 2H6c.23-.72 3.31-2 6-2m0-12C9.79 4 8 5.79 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 10c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    const string ForwardToInboxIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M20,4H4C2.9,4,2,4.9,2,6v12c0,1.1,0.9,2,2,2h9v-2H4V8l8,5l8-5v5h2V6C22,4.9,21.1,4,20,4z M12,11L4,6h16L12,11z M19,15l4,4 l-4,4v-3h-4v-2h4V15z\"/></g>";

    const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";

    /// <summary>
    /// Row fragment the table calls for each invitation. Each AddCell call consumes three sequence
    /// numbers (base, base+1, base+2), so cells are spaced ten apart. Each cell body is a separate
    /// fragment with its own builder, which is why its numbering restarts at 0.
    /// </summary>
    RenderFragment RowTemplate(TenantInvitationDto context) => builder =>
    {
        AddCell(builder, 0, "Invitee", cell => BuildInviteeCell(cell, context));
        AddCell(builder, 10, "InviteMethod", cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "invitation-row__method");
            cell.OpenComponent<MudIcon>(2);
            // ChannelIcon and ChannelLabel treat any channel that is neither Email nor Link as
            // Username.
            cell.AddComponentParameter(3, "Icon", ChannelIcon(context.Channel));
            cell.AddComponentParameter(4, "Size", Size.Small);
            cell.CloseComponent();
            cell.AddMarkupContent(5, " ");
            cell.AddContent(6, ChannelLabel(context.Channel));
            cell.CloseElement();
        });
        AddCell(builder, 20, "InvitedBy", cell => cell.AddContent(0, context.InvitedByDisplayName));
        AddCell(builder, 30, "Role", cell =>
        {
            // An invitation without a role leaves the cell empty instead of showing a pill.
            if (!string.IsNullOrEmpty(context.RoleName))
            {
                cell.OpenComponent<StatusPill>(0);
                cell.AddComponentParameter(1, "Tone", StatusTone.Info);
                cell.AddComponentParameter(2, "Label", context.RoleName);
                cell.AddComponentParameter(3, "Dot", false);
                cell.CloseComponent();
            }
        });
        AddCell(builder, 40, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", StatusToneFor(context.Status));
            // The raw status string doubles as the localization key for the label, and
            // StatusToneFor maps the same string to the pill's tone.
            cell.AddComponentParameter(2, "Label", (string)L[context.Status]);
            cell.CloseComponent();
        });
        // The "g" format here uses the current thread culture, unlike the expiry in the share
        // view, which uses CultureState's culture.
        AddCell(builder, 50, "SentDate", cell => cell.AddContent(0, context.CreatedAt.ToString("g")));
        AddCell(builder, 60, "ExpiresAt", cell => cell.AddContent(0, context.ExpiresAt.ToString("g")));
        AddCell(builder, 70, "Actions", cell => BuildActionsCell(cell, context));
    };

    #endregion

    #region Properties

    /// <summary>Id of the signed-in user acting on the invitations.</summary>
    Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

    /// <summary>Whether the chosen channel has its inputs filled so the dialog can be submitted.</summary>
    bool CanSubmit => _channel switch
    {
        InvitationChannel.Email => !string.IsNullOrWhiteSpace(_email),
        InvitationChannel.Username => !string.IsNullOrWhiteSpace(_accountEmail),
        _ => true
    };

    /// <summary>Helper line shown under the channel selector.</summary>
    string ChannelHint => _channel switch
    {
        InvitationChannel.Email => L["InviteEmailHint"],
        InvitationChannel.Link => L["InviteLinkHint"],
        _ => L["InviteUserHint"]
    };

    /// <summary>
    ///     Absolute link for the QR code and the copy field. An absolute http(s) link is used as is;
    ///     a relative one is resolved against the current base address, except in hybrid hosts,
    ///     where no link is returned and the invite code is shown instead.
    /// </summary>
    string? ShareLink
    {
        get
        {
            // With no share, or a share whose link is empty, the result is null and BuildShare
            // falls back to showing the token.
            if (_share is null || string.IsNullOrEmpty(_share.Link))
                return null;

            // Only absolute http and https links pass through unchanged. Other schemes, including
            // a rooted path that the platform may parse as an absolute file URI, fall through to
            // the next step.
            if (Uri.TryCreate(_share.Link, UriKind.Absolute, out var absolute)
                && (absolute.Scheme == Uri.UriSchemeHttps || absolute.Scheme == Uri.UriSchemeHttp))
                return _share.Link;

            // Outside hybrid hosts, ToAbsoluteUri resolves a relative value against the app's base
            // URI. In a hybrid host the link is not resolved; null is returned, which makes
            // BuildShare show the invite code instead.
            return HostMode.IsHybrid ? null : NavigationManager.ToAbsoluteUri(_share.Link).ToString();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Blazor renders once before this awaited load completes, which is why _isLoading starts as
    /// true.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// Two top-level pieces: the table and the dialog. The dialog is always in the tree and is
    /// shown or hidden through _showDialog, so its field values persist between renders. The
    /// toolbar slot and the empty-state slot reuse the same invite button fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<TenantInvitationDto>>(0);
        builder.AddComponentParameter(1, "Items", _invitations);
        builder.AddComponentParameter(2, "Loading", _isLoading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "CountLabel", (string)L["Invitations"]);
        builder.AddComponentParameter(5, "EmptyTitle", (string)L["NoInvitations"]);
        builder.AddComponentParameter(6, "EmptyIcon", PersonAddOutlinedIcon);
        builder.AddAttribute(7, "ToolbarActions", (RenderFragment)BuildInviteButton);
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)BuildHeader);
        // The method group converts to RenderFragment<TenantInvitationDto>, so the table can call
        // RowTemplate once per item.
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<TenantInvitationDto>)RowTemplate);
        builder.AddAttribute(10, "EmptyAction", (RenderFragment)BuildInviteButton);
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(11);
        builder.AddComponentParameter(12, "Options", _dialogOptions);
        builder.AddComponentParameter(13, "Visible", _showDialog);
        // Lets the dialog close itself by writing false here. Unlike CloseDialog, this does not
        // clear _share, but OpenInviteDialog clears it before the form is next shown.
        builder.AddComponentParameter(14, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
        builder.AddAttribute(15, "TitleContent", (RenderFragment)BuildDialogTitle);
        builder.AddAttribute(16, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(17, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Appears in two table slots. Clicking it resets the form through OpenInviteDialog.
    /// </summary>
    void BuildInviteButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", PersonAddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInviteDialog));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)L["InviteUser"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one header cell per entry in _columns, with the label resolved once per column outside
    /// the cell fragment.
    /// </summary>
    void BuildHeader(RenderTreeBuilder builder)
    {
        foreach (var column in _columns)
        {
            var label = (string)L[column];
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, label)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Wraps content in a table cell whose DataLabel is the localized column key, using the same
    /// keys as _columns. It uses sequence, sequence+1 and sequence+2, so callers must leave at
    /// least three numbers between cells.
    /// </summary>
    void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[label]);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequences 2–3 and 4–6 belong to two exclusive branches. Giving them distinct numbers lets
    /// the diff tell the named span from the muted fallback.
    /// </summary>
    void BuildInviteeCell(RenderTreeBuilder builder, TenantInvitationDto context)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "invitation-row__invitee");

        // A null name, such as a Link invitation with an empty InvitedUsername or an Email
        // invitation with no InvitedEmail, shows the muted anyone-with-link text instead.
        var inviteeName = InviteeName(context);
        if (inviteeName is not null)
        {
            builder.OpenElement(2, "span");
            builder.AddContent(3, inviteeName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "invitation-row__muted");
            builder.AddContent(6, (string)L["AnyoneWithLink"]);
            builder.CloseElement();
        }

        // For Email invitations, a recorded username is added as a second muted line.
        if (context.Channel == InvitationChannel.Email && !string.IsNullOrEmpty(context.InvitedUsername))
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "invitation-row__muted");
            builder.AddContent(9, context.InvitedUsername);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds zero, one or two buttons. A Pending Email invitation gets resend and revoke. An
    /// Expired Link invitation gets only the new-link button. A Pending Username invitation gets
    /// only revoke, because CanRenew excludes that channel.
    /// </summary>
    void BuildActionsCell(RenderTreeBuilder builder, TenantInvitationDto context)
    {
        if (CanRenew(context))
        {
            // Email invitations are resent while other renewable channels get a new link, so the
            // label and icon follow the channel.
            string renewLabel = context.Channel == InvitationChannel.Email ? L["ResendInvitation"] : L["NewInvitationLink"];
            var renewIcon = context.Channel == InvitationChannel.Email ? ForwardToInboxIcon : QrCodeIcon;
            AddActionButton(builder, 0, renewLabel, renewIcon, Color.Primary, () => RenewAsync(context));
        }
        if (context.Status == "Pending")
        {
            AddActionButton(builder, 10, L["Revoke"], CancelIcon, Color.Error, () => RevokeAsync(context));
        }
    }

    /// <summary>
    /// Icon button inside a tooltip. It uses sequence to sequence+2 in the outer builder, so the
    /// callers at 0 and 10 do not overlap. The label doubles as the aria-label for the icon-only
    /// button, and the button is disabled while _isSaving is set.
    /// </summary>
    void AddActionButton(RenderTreeBuilder builder, int sequence, string label, string icon, Color color, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddComponentParameter(sequence + 1, "Text", label);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(0);
            tooltip.AddComponentParameter(1, "Icon", icon);
            tooltip.AddComponentParameter(2, "Size", Size.Small);
            tooltip.AddComponentParameter(3, "Color", color);
            tooltip.AddComponentParameter(4, "aria-label", label);
            tooltip.AddComponentParameter(5, "Disabled", _isSaving);
            tooltip.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The icon and text follow the dialog mode: invite wording while _share is null, ready wording
    /// once a share is shown.
    /// </summary>
    void BuildDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", _share is null ? PersonAddIcon : QrCodeIcon);
            title.AddComponentParameter(2, "Class", "me-2");
            title.CloseComponent();
            title.AddMarkupContent(3, " ");
            title.AddContent(4, (string)(_share is null ? L["InviteUser"] : L["InvitationReady"]));
        }));
        builder.CloseComponent();
    }

    void BuildDialogContent(RenderTreeBuilder builder)
    {
        // CreateAsync and RenewAsync switch this view by assigning _share; OpenInviteDialog and
        // CloseDialog switch it back by clearing it.
        if (_share is null)
            BuildInviteForm(builder);
        else
            BuildShare(builder, _share);
    }

    /// <summary>
    /// Lays out the channel toggle, a hint for the chosen channel, an email field for Email or
    /// Username, and the role select. The Link channel shows no text field, which matches CanSubmit
    /// treating Link as always ready.
    /// </summary>
    void BuildInviteForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToggleGroup<InvitationChannel>>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "CheckMark", false);
        builder.AddComponentParameter(3, "Class", "invite-channel-toggle mb-3");
        builder.AddComponentParameter(4, "Value", _channel);
        // Changing the channel re-renders the form and swaps the field and the hint. Text already
        // typed for the other channel is kept in its own field.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<InvitationChannel>(this, value => _channel = value));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var channel in _channelOrder)
            {
                items.OpenComponent<MudToggleItem<InvitationChannel>>(0);
                items.AddComponentParameter(1, "Value", channel);
                items.AddComponentParameter(2, "Text", ChannelLabel(channel));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.body2);
        builder.AddComponentParameter(9, "Class", "mb-4 invitation-share__hint");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(hint => hint.AddContent(0, ChannelHint)));
        builder.CloseComponent();

        // The two field calls use base sequences 20 and 40. Each consumes eleven numbers (20–30
        // and 40–50), which stay clear of the select at 60.
        if (_channel == InvitationChannel.Email)
            AddEmailField(builder, 20, _email, value => _email = value);
        else if (_channel == InvitationChannel.Username)
            AddEmailField(builder, 40, _accountEmail, value => _accountEmail = value);

        builder.OpenComponent<MudSelect<Guid?>>(60);
        builder.AddComponentParameter(61, "Label", (string)L["Role"]);
        builder.AddComponentParameter(62, "Variant", Variant.Outlined);
        // Clearable lets the role go back to null, so an invitation can be created without a role.
        builder.AddComponentParameter(63, "Clearable", true);
        builder.AddComponentParameter(64, "Value", _roleId);
        builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _roleId = value));
        builder.AddAttribute(66, "ChildContent", (RenderFragment)(options =>
        {
            // Each role becomes an option whose value is its Id cast to Guid?, matching the
            // select's type. An empty Roles list leaves the select with no options.
            foreach (var role in Roles)
            {
                options.OpenComponent<MudSelectItem<Guid?>>(0);
                options.AddComponentParameter(1, "Value", (Guid?)role.Id);
                options.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, role.Name)));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by both email inputs; the value and setter are passed in so each channel writes its
    /// own field. Immediate pushes the value on every keystroke, which keeps CanSubmit and the
    /// submit button current while typing.
    /// </summary>
    void AddEmailField(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", (string)L["Email"]);
        builder.AddComponentParameter(sequence + 2, "InputType", InputType.Email);
        builder.AddComponentParameter(sequence + 3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 4, "Required", true);
        builder.AddComponentParameter(sequence + 5, "RequiredError", (string)L["Required"]);
        builder.AddComponentParameter(sequence + 6, "MaxLength", 200);
        builder.AddComponentParameter(sequence + 7, "Immediate", true);
        builder.AddComponentParameter(sequence + 8, "Class", "mb-4");
        builder.AddComponentParameter(sequence + 9, "Value", value);
        builder.AddComponentParameter(sequence + 10, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Result view for a created or renewed invitation. Email invitations first get an alert
    /// reporting whether the mail went out, with the recipient or the error text. Then either the
    /// link appears as a QR code with a copy field, or, when ShareLink is null, the raw token
    /// appears with its own copy field. The expiry line comes last.
    /// </summary>
    void BuildShare(RenderTreeBuilder builder, TenantInvitationShareDto share)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "invitation-share");

        if (share.Invitation.Channel == InvitationChannel.Email)
        {
            builder.OpenComponent<MudAlert>(2);
            builder.AddComponentParameter(3, "Severity", share.EmailSent ? Severity.Success : Severity.Warning);
            builder.AddComponentParameter(4, "Dense", true);
            // A null recipient or error text is replaced with an empty string, so the formatted
            // resource still receives an argument.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, (string)(share.EmailSent
                ? L["InvitationEmailSent", share.Invitation.InvitedEmail ?? string.Empty]
                : L["InvitationEmailNotSent", share.EmailError ?? string.Empty]))));
            builder.CloseComponent();
        }

        // ShareLink is read once into a local so the QR code and the copy field show the same
        // value.
        var link = ShareLink;
        if (link is not null)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "invitation-share__qr");
            builder.OpenComponent<QrCodeImage>(12);
            builder.AddComponentParameter(13, "Value", link);
            builder.AddComponentParameter(14, "Size", 208);
            builder.AddComponentParameter(15, "AriaLabel", (string)L["InvitationQrCode"]);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "invitation-share__hint");
            builder.AddContent(18, (string)L["InviteScanHint"]);
            builder.CloseElement();

            // This copy row at 20 uses 20–34, which stays clear of the other branch's 40–42 and
            // 50–64 and of the expiry line at 70.
            AddCopyRow(builder, 20, link, L["InvitationLink"], L["CopyLink"]);
        }
        else
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, "class", "invitation-share__hint");
            builder.AddContent(42, (string)L["InviteCodeHint"]);
            builder.CloseElement();

            AddCopyRow(builder, 50, share.Token, L["InviteCode"], L["Copy"]);
        }

        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "invitation-share__meta");
        // Formats the expiry as a short date ("d") in CultureState's culture and passes it as the
        // resource argument.
        builder.AddContent(72, (string)L["InviteLinkOnceHint", share.Invitation.ExpiresAt.ToString("d", CultureState.GetCurrentCulture())]);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Read-only field plus copy button, using sequence through sequence+14. The button's lambda
    /// captures value, so a click copies the same text the field shows.
    /// </summary>
    void AddCopyRow(RenderTreeBuilder builder, int sequence, string value, string label, string buttonText)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "invitation-share__copy");

        builder.OpenComponent<MudTextField<string>>(sequence + 2);
        builder.AddComponentParameter(sequence + 3, "Value", value);
        builder.AddComponentParameter(sequence + 4, "ReadOnly", true);
        builder.AddComponentParameter(sequence + 5, "Label", label);
        builder.AddComponentParameter(sequence + 6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 7, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 8, "Class", "invitation-share__field");
        builder.CloseComponent();

        builder.AddMarkupContent(sequence + 9, " ");

        builder.OpenComponent<MudButton>(sequence + 10);
        builder.AddComponentParameter(sequence + 11, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 12, "StartIcon", ContentCopyIcon);
        builder.AddComponentParameter(sequence + 13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(value)));
        builder.AddAttribute(sequence + 14, "ChildContent", (RenderFragment)(content => content.AddContent(0, buttonText)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Form mode shows Cancel and a submit button; share mode shows only Done. Cancel and Done both
    /// go through CloseDialog, which also clears _share.
    /// </summary>
    void BuildDialogActions(RenderTreeBuilder builder)
    {
        if (_share is null)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Text);
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddComponentParameter(3, "Disabled", _isSaving);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)L["Cancel"])));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddComponentParameter(6, "Color", Color.Primary);
            builder.AddComponentParameter(7, "Variant", Variant.Filled);
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAsync));
            // With the Username channel and a blank account email, CanSubmit is false and the
            // button is disabled. Link has no input, so it can always be submitted unless a save
            // is running.
            builder.AddComponentParameter(9, "Disabled", !CanSubmit || _isSaving);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(0,
                (string)(_channel == InvitationChannel.Link ? L["CreateInviteLink"] : L["SendInvitation"]))));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudButton>(20);
        builder.AddComponentParameter(21, "Color", Color.Primary);
        builder.AddComponentParameter(22, "Variant", Variant.Filled);
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)L["Done"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Fetches the invitations sent by the current actor. A valid result with a null Response
    /// becomes an empty list. A failed result shows its error and keeps the old list. An exception
    /// is reported through the ErrorLoadingData text with its message. Because _isLoading is reset
    /// in finally, the table leaves the loading state whichever way the call ends.
    /// </summary>
    async Task LoadAsync()
    {
        _isLoading = true;
        try
        {
            var result = await Invitations.GetSentAsync(ActorUserId);
            if (result.Valid)
                _invitations = result.Response ?? new List<TenantInvitationDto>();
            else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        catch (Exception e)
        {
            Snackbar.Add(L["ErrorLoadingData", e.Message], Severity.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Starts a fresh invite by clearing any shown share, both email inputs and the role, then
    /// opening the dialog. The selected channel is kept.
    /// </summary>
    void OpenInviteDialog()
    {
        _share = null;
        _email = string.Empty;
        _accountEmail = string.Empty;
        _roleId = null;
        _showDialog = true;
    }

    /// <summary>
    /// Because _share is cleared here, the next time the dialog opens it starts in form mode,
    /// unless a renew sets a share first.
    /// </summary>
    void CloseDialog()
    {
        _showDialog = false;
        _share = null;
    }

    /// <summary>
    /// Builds the create request from the form. The email sent depends on the channel: the trimmed
    /// Email input, the trimmed account email, or null for Link. The actor id and current culture
    /// name are sent along.
    /// </summary>
    async Task CreateAsync()
    {
        // Repeats the submit button's Disabled check, so a call made while saving or with empty
        // input returns without doing anything.
        if (!CanSubmit || _isSaving)
            return;

        _isSaving = true;
        try
        {
            var result = await Invitations.CreateAsync(new TenantInvitationCreateDto
            {
                Channel = _channel,
                Email = _channel switch
                {
                    InvitationChannel.Email => _email.Trim(),
                    InvitationChannel.Username => _accountEmail.Trim(),
                    _ => null
                },
                RoleId = _roleId,
                Culture = CultureState.CurrentCultureName
            }, ActorUserId);

            // A valid result with no Response is treated as a failure as well.
            if (!result.Valid || result.Response is null)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            if (string.IsNullOrEmpty(result.Response.Token))
            {
                // No token to share: the invitation was delivered directly.
                Snackbar.Add(L["InvitationSent"], Severity.Success);
                CloseDialog();
            }
            else
            {
                // A token came back — show the link/code in the same dialog.
                _share = result.Response;
            }

            // The list reloads whether the dialog closed or switched to share mode, so the new
            // invitation shows in the table. The early returns above skip this reload, but finally
            // still resets _isSaving.
            await LoadAsync();
        }
        catch (Exception e)
        {
            Snackbar.Add(L["ErrorWithDetails", e.Message], Severity.Error);
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Asks for confirmation, renews the invitation, then opens the dialog in share mode with the
    /// returned link or code. It is started from a table row, so it opens the dialog even though
    /// the dialog was closed.
    /// </summary>
    async Task RenewAsync(TenantInvitationDto invitation)
    {
        var title = invitation.Channel == InvitationChannel.Email ? L["ResendInvitation"] : L["NewInvitationLink"];
        var confirmed = await DialogService.ShowMessageBoxAsync(
            title, L["RenewInvitationConfirm"], yesText: title, cancelText: L["Cancel"]);

        // ShowMessageBoxAsync returns a nullable bool. Anything other than true, including a
        // dismissed box, cancels the renewal.
        if (confirmed != true)
            return;

        _isSaving = true;
        try
        {
            // The current culture name is sent with the renew call, as in CreateAsync.
            var result = await Invitations.RenewAsync(invitation.Id, CultureState.CurrentCultureName, ActorUserId);
            if (!result.Valid || result.Response is null)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            // Setting _share before showing the dialog makes it open directly in share mode.
            _share = result.Response;
            _showDialog = true;
            await LoadAsync();
        }
        catch (Exception e)
        {
            Snackbar.Add(L["ErrorWithDetails", e.Message], Severity.Error);
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Confirms, revokes, reports success and reloads the list. Only Valid is checked, because no
    /// response data is used.
    /// </summary>
    async Task RevokeAsync(TenantInvitationDto invitation)
    {
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["Revoke"], L["RevokeInvitationConfirm"], yesText: L["Revoke"], cancelText: L["Cancel"]);

        if (confirmed != true)
            return;

        _isSaving = true;
        try
        {
            var result = await Invitations.RevokeAsync(invitation.Id, ActorUserId);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["InvitationRevoked"], Severity.Success);
            await LoadAsync();
        }
        catch (Exception e)
        {
            Snackbar.Add(L["ErrorWithDetails", e.Message], Severity.Error);
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Writes the text to the browser clipboard through JS interop. A JSException from that call
    /// shows a warning snackbar instead of a success one; other exceptions are not caught here.
    /// </summary>
    async Task CopyAsync(string text)
    {
        try
        {
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
            Snackbar.Add(L["Copied"], Severity.Success);
        }
        catch (JSException)
        {
            Snackbar.Add(L["CopyFailed"], Severity.Warning);
        }
    }

    /// <summary>
    /// Username invitations are never renewable. Other channels are renewable when Pending or
    /// Expired, compared as exact, case-sensitive strings.
    /// </summary>
    static bool CanRenew(TenantInvitationDto invitation)
        => invitation.Channel != InvitationChannel.Username
           && (invitation.Status == "Pending" || invitation.Status == "Expired");

    /// <summary>
    /// Email returns InvitedEmail, which may be null. Link returns the username, or null when it is
    /// empty. Username and any other channel prefer the email and fall back to the username.
    /// </summary>
    static string? InviteeName(TenantInvitationDto invitation) => invitation.Channel switch
    {
        InvitationChannel.Email => invitation.InvitedEmail,
        InvitationChannel.Link => string.IsNullOrEmpty(invitation.InvitedUsername) ? null : invitation.InvitedUsername,
        _ => invitation.InvitedEmail ?? invitation.InvitedUsername
    };

    /// <summary>
    /// Any channel other than Email or Link gets the Username label.
    /// </summary>
    string ChannelLabel(InvitationChannel channel) => channel switch
    {
        InvitationChannel.Email => L["InviteChannelEmail"],
        InvitationChannel.Link => L["InviteChannelLink"],
        _ => L["InviteChannelUsername"]
    };

    static string ChannelIcon(InvitationChannel channel) => channel switch
    {
        InvitationChannel.Email => EmailIcon,
        InvitationChannel.Link => QrCodeIcon,
        _ => PersonIcon
    };

    /// <summary>
    /// Statuses not listed here, such as the Expired status that CanRenew checks for, get the
    /// Neutral tone.
    /// </summary>
    static StatusTone StatusToneFor(string status) => status switch
    {
        "Pending" => StatusTone.Warning,
        "Accepted" => StatusTone.Success,
        "Declined" => StatusTone.Danger,
        "Revoked" => StatusTone.Danger,
        _ => StatusTone.Neutral
    };

    #endregion
}
