using ValmeRex.Services;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// One reported call: the trimmed phone number, where the report came from
/// and when it was received.
/// </summary>
public sealed record IncomingCall(
	string PhoneNumber,
	IncomingCallSource Source,
	DateTimeOffset ReceivedAt);

/// <summary>
/// Holds at most one current call. Current and the last device call are read and written only under
/// _gate.
/// </summary>
public sealed class IncomingCallNotifier
{
	// A second device report of the same line inside this window is treated
	// as a repeat of the first and ignored.
	private static readonly TimeSpan DuplicateWindow = TimeSpan.FromSeconds(30);

	private readonly TimeProvider _timeProvider;
	private IncomingCall? _lastDeviceCall;
	private readonly object _gate = new();

	public IncomingCallNotifier(TimeProvider? timeProvider = null)
	{
		_timeProvider = timeProvider ?? TimeProvider.System;
	}

	public event Action<IncomingCall>? CallReceived;

	public IncomingCall? Current { get; private set; }

	// `reopen` skips the device duplicate window, but reports nothing when
	// the same line is already the current call. False means "nothing new
	// to show".
	public bool Report(
		string phoneNumber,
		IncomingCallSource source,
		bool reopen = false)
	{
		if (string.IsNullOrWhiteSpace(phoneNumber))
			return false;

		IncomingCall call;
		lock (_gate)
		{
			var now = _timeProvider.GetUtcNow();
			// A reopen is suppressed only when it is the same line as the call already shown.
			var isSameLiveCall = reopen
				&& Current is { } current
				&& IsSameLine(current.PhoneNumber, phoneNumber);
			// Only device reports are deduplicated, and the check holds even after the earlier
			// call was dismissed. Example: one line reported at 10:00:00 and again at 10:00:20 is
			// ignored, but at 10:00:31 it is shown.
			var isSourceDuplicate = !reopen
				&& source == IncomingCallSource.Device
				&& _lastDeviceCall is { } lastDevice
				&& now - lastDevice.ReceivedAt < DuplicateWindow
				&& IsSameLine(lastDevice.PhoneNumber, phoneNumber);

			if (isSameLiveCall || isSourceDuplicate)
				return false;

			call = new IncomingCall(phoneNumber.Trim(), source, now);
			Current = call;
			if (source == IncomingCallSource.Device)
				_lastDeviceCall = call;
		}

		// Raised outside the lock so handlers do not run while holding _gate.
		CallReceived?.Invoke(call);
		return true;
	}

	private static bool IsSameLine(string first, string second) =>
		PhoneNumberMatcher.Normalize(first) == PhoneNumberMatcher.Normalize(second)
		|| PhoneNumberMatcher.IsMatch(first, second);

	// Only an explicit close clears the active call.
	public void Dismiss(IncomingCall call)
	{
		lock (_gate)
		{
			// Record equality compares number, source and time, so only a call equal to the
			// current one clears it.
			if (Current == call)
				Current = null;
		}
	}
}
