using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Shared confirmation prompts for destructive actions. Routing every delete / cancel
/// prompt through one place keeps the wording and the safety default (anything but the
/// confirm button resolves to "not confirmed") consistent across pages, and localizes
/// the dialog title and buttons into the active culture.
/// </summary>
public static class DialogConfirmations
{
    public static async Task<bool> ConfirmDeleteAsync(
        this IDialogService dialogs, IStringLocalizer<AppStrings> localizer, string? itemName = null)
    {
        ArgumentNullException.ThrowIfNull(dialogs);
        ArgumentNullException.ThrowIfNull(localizer);

        // A blank or whitespace name falls back to the generic message, so the prompt never shows
        // an empty name.
        var message = string.IsNullOrWhiteSpace(itemName)
            ? localizer["ConfirmDeleteMessage"].Value
            : localizer["ConfirmDeleteNamed", itemName].Value;

        var confirmed = await dialogs.ShowMessageBoxAsync(
            localizer["ConfirmDelete"],
            message,
            yesText: localizer["Delete"],
            cancelText: localizer["Cancel"]);
        // The result is nullable, and only an explicit true from the confirm button counts; cancel
        // or dismissal returns false.
        return confirmed == true;
    }

    public static async Task<bool> ConfirmCancelAsync(
        this IDialogService dialogs, IStringLocalizer<AppStrings> localizer, string? itemName = null)
    {
        ArgumentNullException.ThrowIfNull(dialogs);
        ArgumentNullException.ThrowIfNull(localizer);

        var message = string.IsNullOrWhiteSpace(itemName)
            ? localizer["ConfirmCancelMessage"].Value
            : localizer["ConfirmCancelNamed", itemName].Value;

        var confirmed = await dialogs.ShowMessageBoxAsync(
            localizer["ConfirmCancelTitle"],
            message,
            yesText: localizer["CancelIt"],
            cancelText: localizer["KeepIt"]);
        return confirmed == true;
    }
}
