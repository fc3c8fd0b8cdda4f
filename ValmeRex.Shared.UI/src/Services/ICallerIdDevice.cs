/*
 * Declares a caller-ID device contract whose over-call-screen members default to allowed,
 * unrestricted and no-op.
 */
namespace ValmeRex.Shared.UI.Services;

public interface ICallerIdDevice
{
	bool IsSupported { get; }

	Task<bool> IsEnabledAsync();

	Task<bool> EnableAsync();

	void Disable();

	bool CanShowOverCallScreen => true;

	void AllowShowOverCallScreen() { }

	bool OverCallScreenMayBeRestricted => false;

	void OpenAppInfo() { }
}
