/*
 * A MudBlazor dialog, built in code instead of markup, lets the user type a phone number and
 * report it to the incoming-call notifier as a manual lookup, which also closes the dialog. On
 * devices where caller ID is supported, it adds a switch to turn incoming-call detection on or
 * off. When detection is on but cannot show over the call screen, it offers buttons to request
 * that ability or open app info. Rendering reads private flags that the async handlers set, and a
 * background watcher polls once a second until the over-call-screen ability appears, then
 * rerenders. Disposing cancels the token that ends that watcher.
 */
using System.Threading;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.CallerId;

public class CallerLookupDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled in Dispose so a pending timer wait in the watcher stops once the dialog is gone.
    /// </summary>
    private readonly CancellationTokenSource _closed = new();
    private string? _phoneNumber;
    private bool _deviceEnabled;
    /// <summary>
    /// True while the switch handler runs, which disables the switch so a second toggle cannot
    /// start during EnableAsync.
    /// </summary>
    private bool _changingDevice;
    private bool _permissionDenied;
    /// <summary>
    /// Guard so at most one watcher loop runs at a time; the watcher resets it in its finally
    /// block.
    /// </summary>
    private bool _watchingOverCallScreen;
    /// <summary>
    /// Set once the user has asked for the over-call-screen ability, or enabling left it
    /// unavailable; it gates the restricted-device hint.
    /// </summary>
    private bool _overCallScreenTried;

    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private ICallerIdDevice CallerIdDevice { get; set; } = null!;
    [Inject] private IncomingCallNotifier Notifier { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the renderer can match frames between
        // renders.
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        AddText(builder, 0, Typo.body2, "caller-lookup__hint", L["CallerLookupHint"]);

        builder.OpenComponent<MudTextField<string>>(1);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Label", (string)L["CallerPhoneNumber"]);
        builder.AddComponentParameter(4, "InputType", InputType.Telephone);
        builder.AddComponentParameter(5, "Immediate", true);
        builder.AddComponentParameter(6, "AutoFocus", true);
        builder.AddComponentParameter(7, "Adornment", Adornment.Start);
        builder.AddComponentParameter(8, "AdornmentIcon", Icons.Material.Filled.Phone);
        // Enter runs the same lookup as the button; other keys do nothing. Immediate keeps
        // _phoneNumber updated on each keystroke, so it is current when Enter arrives.
        builder.AddComponentParameter(9, "OnKeyDown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this,
                e => e.Key == "Enter" ? LookUp() : Task.CompletedTask));
        // Forces left-to-right direction so digits keep their order even on a right-to-left page.
        builder.AddComponentParameter(10, "UserAttributes",
            new Dictionary<string, object> { ["dir"] = "ltr", ["autocomplete"] = "off" });
        builder.AddComponentParameter(11, "Value", _phoneNumber);
        builder.AddComponentParameter(12, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => { _phoneNumber = value; }));
        builder.CloseComponent();

        if (CallerIdDevice.IsSupported)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "caller-lookup__device");

            builder.OpenComponent<MudSwitch<bool>>(15);
            builder.AddComponentParameter(16, "Value", _deviceEnabled);
            builder.AddComponentParameter(17, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, SetDeviceDetectionAsync));
            builder.AddComponentParameter(18, "Disabled", _changingDevice);
            builder.AddComponentParameter(19, "Color", Color.Primary);
            builder.AddComponentParameter(20, "Label", (string)L["DetectIncomingCalls"]);
            builder.CloseComponent();

            AddText(builder, 21, Typo.caption, "caller-lookup__device-hint",
                _permissionDenied ? L["CallerIdPermissionDenied"] : L["DetectIncomingCallsHint"]);

            // Shown only while detection is on and the device still cannot show over the call
            // screen; the watcher rerenders once that changes.
            if (_deviceEnabled && !CallerIdDevice.CanShowOverCallScreen)
            {
                AddText(builder, 22, Typo.caption, "caller-lookup__device-hint", L["ShowCallerOverCallScreenHint"]);
                AddSmallButton(builder, 23, null, AllowShowOverCallScreen, L["ShowCallerOverCallScreen"]);

                if (_overCallScreenTried && CallerIdDevice.OverCallScreenMayBeRestricted)
                {
                    AddText(builder, 24, Typo.caption, "caller-lookup__device-hint", L["OverCallScreenRestrictedHint"]);
                    AddSmallButton(builder, 25, Icons.Material.Outlined.Info, CallerIdDevice.OpenAppInfo, L["OpenAppInfo"]);
                }
            }

            builder.CloseElement();
        }
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(3, "ChildContent", TextFragment(L["Cancel"]));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", Icons.Material.Filled.PersonSearch);
        // Disabled for null, empty or whitespace input. LookUp repeats the check because the Enter
        // key bypasses this button.
        builder.AddComponentParameter(8, "Disabled", string.IsNullOrWhiteSpace(_phoneNumber));
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LookUp));
        builder.AddComponentParameter(10, "ChildContent", TextFragment(L["LookUp"]));
        builder.CloseComponent();
    }

    private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string cssClass, string text)
    {
        // The region gives the helper its own sequence space, so its numbers starting at 0 cannot
        // clash with the caller's.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        builder.AddComponentParameter(2, "Class", cssClass);
        builder.AddComponentParameter(3, "ChildContent", TextFragment(text));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddSmallButton(RenderTreeBuilder builder, int sequence, string? startIcon, Action onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        builder.AddComponentParameter(3, "Color", Color.Primary);
        // The StartIcon parameter is left out entirely when no icon is given.
        if (startIcon is not null)
        {
            builder.AddComponentParameter(4, "StartIcon", startIcon);
        }
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(6, "ChildContent", TextFragment(text));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static RenderFragment TextFragment(string text) => content => content.AddContent(0, text);

    /// <summary>
    /// Reads the current detection state before the first full render, then starts the watcher
    /// without awaiting it so initialization does not block on polling.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (CallerIdDevice.IsSupported)
        {
            _deviceEnabled = await CallerIdDevice.IsEnabledAsync();
        }

        WatchOverCallScreenAsync();
    }

    private void AllowShowOverCallScreen()
    {
        // Marks the attempt before the watcher starts, so the restricted hint can appear if the
        // ability is still missing afterward.
        CallerIdDevice.AllowShowOverCallScreen();
        _overCallScreenTried = true;
        WatchOverCallScreenAsync();
    }

    /// <summary>
    /// Polls while the over-call-screen hint is showing and refreshes once the permission arrives.
    /// </summary>
    private async Task WatchOverCallScreenAsync()
    {
        if (_watchingOverCallScreen)
        {
            return;
        }

        _watchingOverCallScreen = true;
        try
        {
            // The loop body is empty; its condition rechecks the state after each one-second tick.
            // For example, if the ability is granted at 3.4 s, the tick at 4 s sees it and the
            // loop exits. Disposal cancels the wait, which throws the caught
            // OperationCanceledException.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (_deviceEnabled && !CallerIdDevice.CanShowOverCallScreen
                   && await timer.WaitForNextTickAsync(_closed.Token))
            {
            }

            // Runs StateHasChanged on the component's dispatcher. This also runs when the loop
            // exits at once because there was nothing to wait for.
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _watchingOverCallScreen = false;
        }
    }

    private async Task SetDeviceDetectionAsync(bool enabled)
    {
        _changingDevice = true;
        try
        {
            if (enabled)
            {
                _deviceEnabled = await CallerIdDevice.EnableAsync();
                _permissionDenied = !_deviceEnabled;
                // If enabling succeeded but the over-call-screen ability is missing, the
                // restricted hint shows right away instead of waiting for a button press.
                _overCallScreenTried = _deviceEnabled && !CallerIdDevice.CanShowOverCallScreen;
                WatchOverCallScreenAsync();
            }
            else
            {
                // Clearing _deviceEnabled makes a running watcher exit at its next tick.
                CallerIdDevice.Disable();
                _deviceEnabled = false;
                _permissionDenied = false;
            }
        }
        finally
        {
            _changingDevice = false;
        }
    }

    /// <summary>
    /// Reports the number as a manual source and closes the dialog with Ok(true); whitespace-only
    /// input does nothing.
    /// </summary>
    private Task LookUp()
    {
        if (!string.IsNullOrWhiteSpace(_phoneNumber))
        {
            Notifier.Report(_phoneNumber, IncomingCallSource.Manual, false);
            MudDialog.Close(DialogResult.Ok(true));
        }

        return Task.CompletedTask;
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Only the watcher's token is cancelled here; the token source itself is not disposed.
    /// </summary>
    public void Dispose() => _closed.Cancel();
}
