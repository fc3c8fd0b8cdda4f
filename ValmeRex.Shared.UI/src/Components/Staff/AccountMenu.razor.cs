/*
 * Gives staff screens three actions on one user account: editing it with the given roles,
 * resetting its password and toggling whether it is active. Edit and reset use dialogs and count
 * as done only when the dialog closes without cancelling, while the toggle calls the auth service
 * directly. Edit and toggle then raise Changed, but reset does not. Each action catches any
 * exception and shows its message in a snackbar.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Components.Staff;
partial class AccountMenu
{
	[Parameter]
	[EditorRequired]
	public UserDto Account { get; set; } = default!;

	[Parameter]
	public List<RoleDto> Roles { get; set; } = [];

	[Parameter]
	public EventCallback Changed { get; set; }

	/// <summary>
	/// With no signed-in user, the actor id falls back to Guid.Empty.
	/// </summary>
	private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;

	private async Task Edit()
	{
		try
		{
			var dialog = await DialogService.ShowAsync<UserAccountDialog>(null, new DialogParameters<UserAccountDialog>
			{
				{ x => x.User, Account },
				{ x => x.Roles, Roles }
			}, new DialogOptions
			{
				MaxWidth = MaxWidth.ExtraLarge,
				FullWidth = true
			});

			var result = await dialog.Result;

			// A null result and a cancelled one both skip the success path.
			if (result?.Canceled == false)
			{
				Snackbar.Add(L["UserUpdatedSuccessfully"], Severity.Success);
				await Changed.InvokeAsync();
			}
		}
		catch (Exception x)
		{
			Snackbar.Add(L["ErrorWithDetails", x.Message], Severity.Error);
		}
	}

	private async Task ResetPassword()
	{
		try
		{
			var dialog = await DialogService.ShowAsync<ResetPasswordDialog>(null, new DialogParameters<ResetPasswordDialog>
			{
				{ x => x.User, Account }
			}, new DialogOptions
			{
				MaxWidth = MaxWidth.Large,
				FullWidth = true
			});

			var result = await dialog.Result;

			if (result?.Canceled == false)
			{
				Snackbar.Add(L["PasswordResetSuccessfully"], Severity.Success);
			}
		}
		catch (Exception x)
		{
			Snackbar.Add(L["ErrorWithDetails", x.Message], Severity.Error);
		}
	}

	private async Task Toggle()
	{
		try
		{
			var result = await AuthService.ToggleUserActiveAsync(Account.Id, ActorUserId);
			if (result)
			{
				// Treats Account.IsActive as the state before the toggle, so a true value is
				// reported as Deactivated.
				Snackbar.Add(L["UserStatusChangedSuccessfully", Account.IsActive ? L["Deactivated"] : L["Activated"]], Severity.Success);
				await Changed.InvokeAsync();
			}
			else
			{
				Snackbar.Add(L["FailedToUpdateUserStatus"], Severity.Error);
			}
		}
		catch (Exception x)
		{
			Snackbar.Add(L["ErrorWithDetails", x.Message], Severity.Error);
		}
	}
}
