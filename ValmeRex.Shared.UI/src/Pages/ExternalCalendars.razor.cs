/*
 * A Blazor page lets the signed-in user create, replace or revoke a calendar feed link, and
 * explains how to subscribe to it in other calendar apps. The render tree is built by hand from
 * four fields: _active holds the existing feed from the service, _newLink holds a feed just
 * created, and _isLoading and _busy track pending work. OnInitializedAsync calls Load to fill
 * _active. CreateLink and StopSharing each ask for confirmation where needed, call the service,
 * report failures through the snackbar, and then call Load again so the page shows the new state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages
{
	[Authorize]
	[Route("/external-calendars")]
	public class ExternalCalendars : ComponentBase
	{
		/// <summary>
		/// These constants are inner SVG markup strings, passed as the StartIcon of the buttons or
		/// the Icon of the how-to list items.
		/// </summary>
		private const string CopyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";
		private const string LinkIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.9 12c0-1.71 1.39-3.1 3.1-3.1h4V7H7c-2.76 0-5 2.24-5 5s2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1zM8 13h8v-2H8v2zm9-6h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1s-1.39 3.1-3.1 3.1h-4V17h4c2.76 0 5-2.24 5-5s-2.24-5-5-5z\"/>";
		private const string LinkOffIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 7h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1 0 1.43-.98 2.63-2.31 2.98l1.46 1.46C20.88 15.61 22 13.95 22 12c0-2.76-2.24-5-5-5zm-1 4h-2.19l2 2H16zM2 4.27l3.11 3.11C3.29 8.12 2 9.91 2 12c0 2.76 2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1 0-1.59 1.21-2.9 2.76-3.07L8.73 11H8v2h2.73L13 15.27V17h1.73l4.01 4L20 19.74 3.27 3 2 4.27z\"/><path d=\"M0 24V0\" fill=\"none\"/>";
		private const string CalendarIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
		private const string PhoneIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 1h-8C6.12 1 5 2.12 5 3.5v17C5 21.88 6.12 23 7.5 23h8c1.38 0 2.5-1.12 2.5-2.5v-17C18 2.12 16.88 1 15.5 1zm-4 21c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5zm4.5-4H7V4h9v14z\"/>";
		private const string EmailIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 4l-8 5-8-5V6l8 5 8-5v2z\"/>";

		/// <summary>
		/// These are filled by dependency injection before any lifecycle method runs, so default!
		/// only silences the nullable warning.
		/// </summary>
		[Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
		[Inject] private IDialogService DialogService { get; set; } = default!;
		[Inject] private ISnackbar Snackbar { get; set; } = default!;
		[Inject] private IJSRuntime JS { get; set; } = default!;
		[Inject] private AppSessionState Session { get; set; } = default!;
		[Inject] private IExternalCalendarService CalendarService { get; set; } = default!;

		/// <summary>
		/// With no current user this yields Guid.Empty, and every service call below is still made
		/// with that id.
		/// </summary>
		private Guid UserId => Session.CurrentUser?.Id ?? Guid.Empty;

		/// <summary>
		/// This is the first calendar whose Provider is "CalendarFeed". It is null when there is
		/// none or the load failed.
		/// </summary>
		private ExternalCalendarLinkDto? _active;
		/// <summary>
		/// Only CreateLink sets this and only StopSharing clears it. Load leaves it alone, so the
		/// fresh URL stays on screen after the refresh.
		/// </summary>
		private CalendarFeedDto? _newLink;
		private bool _isLoading;
		/// <summary>
		/// While true, both action buttons are disabled so a second service call can't start.
		/// </summary>
		private bool _busy;

		/// <summary>
		/// Sequence numbers are fixed literals because Blazor's diff matches frames by sequence
		/// position, so they must not change from one render to the next.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageHeader>(0);
			builder.AddComponentParameter(1, "Title", (string)L["ExternalCalendars"]);
			builder.AddComponentParameter(2, "Subtitle", (string)L["ExternalCalendarsHint"]);
			builder.CloseComponent();

			builder.OpenComponent<MudPaper>(3);
			builder.AddComponentParameter(4, "Class", "pa-4");
			builder.AddComponentParameter(5, "Elevation", 1);
			// A method group is passed instead of a captured fragment, so each render of the paper
			// reads the current field values.
			builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildPaperContent);
			builder.CloseComponent();
		}

		private void BuildPaperContent(RenderTreeBuilder builder)
		{
			// While loading, only the progress bar is drawn. The early return also hides the
			// action buttons.
			if (_isLoading)
			{
				builder.OpenComponent<MudProgressLinear>(0);
				builder.AddComponentParameter(1, "Indeterminate", true);
				builder.CloseComponent();
				return;
			}

			// A just-created link takes precedence. After CreateLink both fields are usually set,
			// and only the copy box is shown, not the active-link details.
			if (_newLink != null)
			{
				builder.OpenComponent<MudAlert>(2);
				builder.AddComponentParameter(3, "Severity", Severity.Success);
				builder.AddComponentParameter(4, "Class", "mb-3");
				builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["CalendarLinkReady"])));
				builder.CloseComponent();

				builder.OpenElement(6, "div");
				builder.AddAttribute(7, "class", "d-flex align-center gap-2 mb-4");

				builder.OpenComponent<MudTextField<string>>(8);
				builder.AddComponentParameter(9, "Value", _newLink.Url);
				builder.AddComponentParameter(10, "ReadOnly", true);
				builder.AddComponentParameter(11, "Variant", Variant.Outlined);
				builder.AddComponentParameter(12, "Margin", Margin.Dense);
				builder.AddComponentParameter(13, "dir", "ltr");
				builder.CloseComponent();

				builder.OpenComponent<MudButton>(14);
				builder.AddComponentParameter(15, "Variant", Variant.Filled);
				builder.AddComponentParameter(16, "Color", Color.Primary);
				builder.AddComponentParameter(17, "StartIcon", CopyIcon);
				// The lambda reads _newLink when clicked. The null-forgiving operator relies on
				// this button existing only inside the _newLink != null branch.
				builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(_newLink!.Url)));
				builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Copy"])));
				builder.CloseComponent();

				builder.CloseElement();
			}
			else if (_active != null)
			{
				builder.OpenComponent<MudText>(20);
				builder.AddComponentParameter(21, "Class", "mb-1");
				builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(b => b.AddContent(0,
					(string)L["CalendarLinkActive", _active.CreatedAt.ToLocalTime().ToString("d")])));
				builder.CloseComponent();

				builder.OpenComponent<MudText>(23);
				builder.AddComponentParameter(24, "Typo", Typo.body2);
				builder.AddComponentParameter(25, "Color", Color.Secondary);
				builder.AddComponentParameter(26, "Class", "mb-4");
				builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(b => b.AddContent(0,
					(string)L["LastFetchedByCalendar", _active.LastSyncDate?.ToLocalTime().ToString("g") ?? (string)L["Never"]])));
				builder.CloseComponent();
			}

			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "d-flex flex-wrap gap-2 mb-4");

			builder.OpenComponent<MudButton>(30);
			// The button is filled when no link exists, since creating one is the main action. It
			// is outlined when a link exists, because clicking it then replaces that link.
			builder.AddComponentParameter(31, "Variant", _active == null ? Variant.Filled : Variant.Outlined);
			builder.AddComponentParameter(32, "Color", Color.Primary);
			builder.AddComponentParameter(33, "StartIcon", LinkIcon);
			builder.AddComponentParameter(34, "Disabled", _busy);
			builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateLink));
			builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(b => b.AddContent(0,
				(string)(_active == null ? L["GetCalendarLink"] : L["GetNewCalendarLink"]))));
			builder.CloseComponent();

			// The revoke button is shown only when there is a link to revoke.
			if (_active != null)
			{
				builder.OpenComponent<MudButton>(37);
				builder.AddComponentParameter(38, "Variant", Variant.Text);
				builder.AddComponentParameter(39, "Color", Color.Error);
				builder.AddComponentParameter(40, "StartIcon", LinkOffIcon);
				builder.AddComponentParameter(41, "Disabled", _busy);
				builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopSharing));
				builder.AddComponentParameter(43, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["StopSharingCalendar"])));
				builder.CloseComponent();
			}

			builder.CloseElement();

			builder.OpenComponent<MudText>(44);
			builder.AddComponentParameter(45, "Typo", Typo.subtitle2);
			builder.AddComponentParameter(46, "Class", "mb-1");
			builder.AddComponentParameter(47, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["HowToAddCalendar"])));
			builder.CloseComponent();

			builder.OpenComponent<MudList<string>>(48);
			builder.AddComponentParameter(49, "Dense", true);
			builder.AddComponentParameter(50, "ReadOnly", true);
			builder.AddComponentParameter(51, "ChildContent", (RenderFragment)BuildHowToList);
			builder.CloseComponent();
		}

		private void BuildHowToList(RenderTreeBuilder builder)
		{
			AddHowToItem(builder, 0, CalendarIcon, L["CalendarHowToGoogle"]);
			AddHowToItem(builder, 1, PhoneIcon, L["CalendarHowToApple"]);
			AddHowToItem(builder, 2, EmailIcon, L["CalendarHowToOutlook"]);
		}

		private static void AddHowToItem(RenderTreeBuilder builder, int key, string icon, string text)
		{
			// The region gives each item its own sequence space. Without it, three calls emitting
			// the same numbers 0–2 would collide in one parent.
			builder.OpenRegion(key);
			builder.OpenComponent<MudListItem<string>>(0);
			builder.AddComponentParameter(1, "Icon", icon);
			builder.AddComponentParameter(2, "Text", text);
			builder.CloseComponent();
			builder.CloseRegion();
		}

		protected override async Task OnInitializedAsync()
		{
			// Load sets _isLoading before its first await, so the first render shows the progress
			// bar.
			await Load();
		}

		private async Task Load()
		{
			_isLoading = true;
			var result = await CalendarService.GetUserCalendarsAsync(UserId);
			// An invalid result or a null Response both leave _active null, and the page then
			// offers a first-time link.
			_active = result.Valid ? result.Response?.FirstOrDefault(c => c.Provider == "CalendarFeed") : null;
			_isLoading = false;
		}

		private async Task CreateLink()
		{
			// Confirmation is asked only when replacing an existing link. A first link is created
			// straight away.
			if (_active != null && !await ConfirmAsync(L["GetNewCalendarLink"])) return;

			_busy = true;
			var result = await CalendarService.CreateCalendarFeedAsync(UserId);
			// _busy is reset before the result is checked, so the buttons become usable again
			// after a failed call too.
			_busy = false;

			if (!result.Valid)
			{
				Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
				return;
			}

			// The response is kept so its URL can be shown and copied. Load then re-reads _active
			// from the service.
			_newLink = result.Response;
			await Load();
		}

		private async Task StopSharing()
		{
			// The null check also catches a click that arrives after the link is already gone,
			// because Load has just cleared _active.
			if (_active == null || !await ConfirmAsync(L["StopSharingCalendar"])) return;

			_busy = true;
			var result = await CalendarService.RevokeCalendarFeedAsync(UserId, _active.Id);
			_busy = false;

			if (!result.Valid)
			{
				Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
				return;
			}

			// The revoked URL is cleared so it is no longer offered for copying.
			_newLink = null;
			await Load();
		}

		/// <summary>
		/// The action text is used for both the dialog title and the confirm button, and the body
		/// is always CalendarLinkReplaceWarning. The method returns true only when the result is
		/// exactly true, so cancelling or dismissing (false or null) gives false.
		/// </summary>
		private async Task<bool> ConfirmAsync(string action)
			=> await DialogService.ShowMessageBoxAsync(
				action,
				L["CalendarLinkReplaceWarning"],
				yesText: action,
				cancelText: L["Cancel"]) == true;

		/// <summary>
		/// The text is written through the browser clipboard API. A rejected call surfaces as
		/// JSException and produces a warning instead of breaking the page.
		/// </summary>
		private async Task CopyAsync(string text)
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
	}
}
