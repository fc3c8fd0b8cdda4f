using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Snackbar decorator: thông báo dạng chuỗi (Add(string, ...)) được dịch qua
/// <c>ServerMessages.Translate</c> trước khi chuyển cho snackbar bên trong.
/// Các overload MarkupString/RenderFragment/component và mọi thành viên khác
/// delegate nguyên xi.
/// </summary>
public sealed class LocalizingSnackbar(
	ISnackbar inner,
	IStringLocalizer<AppStrings> strings) : ISnackbar, IDisposable
{
	/// <summary>
	/// Both of these are the inner snackbar's own values. Snackbars listed there hold
	/// already-translated text, not the caller's original string.
	/// </summary>
	public IEnumerable<Snackbar> ShownSnackbars => inner.ShownSnackbars;
	public SnackbarConfiguration Configuration => inner.Configuration;

	// Đăng ký thẳng vào `inner` → +=/-= hoạt động như thể inner được gọi
	// trực tiếp.
	public event Action? OnSnackbarsUpdated
	{
		add => inner.OnSnackbarsUpdated += value;
		remove => inner.OnSnackbarsUpdated -= value;
	}

	/// <summary>
	/// Only the plain-string overload translates. The key passes unchanged, so RemoveByKey still
	/// matches the caller's key even though the shown text is translated.
	/// </summary>
	public Snackbar Add(string message, Severity severity = Severity.Normal,
		Action<SnackbarOptions>? configure = null, string? key = null)
		=> inner.Add(ServerMessages.Translate(strings, message), severity, configure, key);

	public Snackbar Add(MarkupString message, Severity severity = Severity.Normal,
		Action<SnackbarOptions>? configure = null, string? key = null)
		=> inner.Add(message, severity, configure, key);

	public Snackbar Add(RenderFragment message, Severity severity = Severity.Normal,
		Action<SnackbarOptions>? configure = null, string? key = null)
		=> inner.Add(message, severity, configure, key);

	public Snackbar Add<T>(Dictionary<string, object?>? componentParameters = null,
		Severity severity = Severity.Normal, Action<SnackbarOptions>? configure = null,
		string? key = null) where T : IComponent
		=> inner.Add<T>(componentParameters, severity, configure, key);

	public void Clear() => inner.Clear();

	public void Remove(Snackbar snackbar) => inner.Remove(snackbar);

	public void RemoveByKey(string key) => inner.RemoveByKey(key);

	public void Dispose()
	{
		// Không dispose inner: vòng đời của nó do DI container quản lý.
	}
}
