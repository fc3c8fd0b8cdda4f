using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;
using ValmeRex.Services;
using ValmeRex.Services.Remoting;
using Microsoft.AspNetCore.Components;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Synchronous routing oracle for the Hybrid host.
/// A pure read-through predicate over the immutable route catalog — no I/O,
/// no event subscription — and it owns no location state.
///
/// <para><see cref="IsLocal"/> decides from the matched page type (and, for
/// report printing, the requested report type) whether a page is served
/// entirely from local data; <see cref="IsRemote"/> and
/// <see cref="IsAuthorized"/> cover the remaining pages.</para>
/// </summary>
public sealed class HybridRoutePolicy
{
	/// <summary>
	/// Keyed by full type name with ordinal comparison, so renaming or moving a page class silently
	/// drops it from the local set.
	/// </summary>
	private static readonly HashSet<string> LocalPageTypes = new(StringComparer.Ordinal)
	{
		"ValmeRex.Shared.UI.Pages.Index",
		"ValmeRex.Shared.UI.Pages.Auth.Login",
		"ValmeRex.Shared.UI.Pages.Auth.Register",
		"ValmeRex.Shared.UI.Pages.Auth.ForgotPassword",
		"ValmeRex.Shared.UI.Pages.Auth.JoinClinic",
		"ValmeRex.Shared.UI.Pages.Auth.ResetPassword",
		"ValmeRex.Shared.UI.Pages.Auth.VerifyEmail",
		"ValmeRex.Shared.UI.Pages.Auth.TenantSelection",
		"ValmeRex.Shared.UI.Pages.ClinicProfile",
		"ValmeRex.Shared.UI.Pages.Modules",
		"ValmeRex.Shared.UI.Pages.Clinical.Patients",
		"ValmeRex.Shared.UI.Pages.Clinical.PatientHistory",
		"ValmeRex.Shared.UI.Pages.Clinical.Examinations",
		"ValmeRex.Shared.UI.Pages.Clinical.AllVisits",
		"ValmeRex.Shared.UI.Pages.Clinical.PrescriptionTemplates",
		"ValmeRex.Shared.UI.Pages.Clinical.VitalSigns",
		"ValmeRex.Shared.UI.Pages.Scheduling.Bookings",
		"ValmeRex.Shared.UI.Pages.Documents.Reports",
		"ValmeRex.Shared.UI.Pages.Documents.ReportPrintPage",
		"ValmeRex.Shared.UI.Pages.Documents.ReportPrintParamsPage",
		"ValmeRex.Shared.UI.Pages.Sync.Conflicts",
		"ValmeRex.Shared.UI.Pages.TeamChat.TeamChat",
	};

	/// <summary>
	/// Every anonymous page is also listed in LocalPageTypes, so IsLocal is true for it as well.
	/// </summary>
	private static readonly HashSet<string> AnonymousPageTypes = new(StringComparer.Ordinal)
	{
		"ValmeRex.Shared.UI.Pages.Auth.Login",
		"ValmeRex.Shared.UI.Pages.Auth.Register",
		"ValmeRex.Shared.UI.Pages.Auth.ForgotPassword",
		"ValmeRex.Shared.UI.Pages.Auth.JoinClinic",
		"ValmeRex.Shared.UI.Pages.Auth.ResetPassword",
		"ValmeRex.Shared.UI.Pages.Auth.VerifyEmail",
	};

	private sealed record RouteAccessRequirement(string Permission, string[] LegacyRoles);

	// Permission and legacy roles a local page requires; local pages missing
	// from this map need only an authenticated user.
	private static readonly IReadOnlyDictionary<string, RouteAccessRequirement>
		LocalAccessRequirements =
		new Dictionary<string, RouteAccessRequirement>(StringComparer.Ordinal)
		{
			["ValmeRex.Shared.UI.Pages.Clinical.Patients"] = new("patients.view", ["Doctor", "Receptionist"]),
			["ValmeRex.Shared.UI.Pages.Clinical.PatientHistory"] = new("patients.view", ["Doctor", "Receptionist"]),
			["ValmeRex.Shared.UI.Pages.Clinical.Examinations"] = new("examinations.view", ["Doctor"]),
			["ValmeRex.Shared.UI.Pages.Clinical.AllVisits"] = new("examinations.view", ["Doctor"]),
			["ValmeRex.Shared.UI.Pages.Clinical.VitalSigns"] = new("examinations.view", ["Doctor"]),
			["ValmeRex.Shared.UI.Pages.Scheduling.Bookings"] = new("bookings.view", ["Doctor", "Receptionist"]),
			["ValmeRex.Shared.UI.Pages.Documents.Reports"] = new(
				"reports.view", ["Doctor", "Receptionist", "Accountant"]),
			["ValmeRex.Shared.UI.Pages.Documents.ReportPrintPage"] = new(
				"reports.view", ["Doctor", "Receptionist", "Accountant"]),
			["ValmeRex.Shared.UI.Pages.Documents.ReportPrintParamsPage"] = new(
				"reports.view", ["Doctor", "Receptionist", "Accountant"]),
			["ValmeRex.Shared.UI.Pages.Sync.Conflicts"] = new(
				"sync.conflicts.manage", ["Doctor", "Receptionist"]),
		};

	/// <summary>
	/// Tiers are found by reflection once per page type and cached for the process lifetime. A
	/// racing GetOrAdd may run the factory twice, which only repeats the same scan.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, RemoteAccess[]> RemotePageTiers = new();

	private const string EntityPrintPage = "ValmeRex.Shared.UI.Pages.Documents.ReportPrintPage";
	private const string ParametricPrintPage = "ValmeRex.Shared.UI.Pages.Documents.ReportPrintParamsPage";

	/// <summary>
	/// Report types match case-insensitively, unlike the page type names above.
	/// </summary>
	private static readonly HashSet<string> LocalEntityReportTypes =
		new(StringComparer.OrdinalIgnoreCase)
		{
			"Prescription", "VisitSummary", "PatientVisitSummary",
		};

	private static readonly HashSet<string> LocalParametricReportTypes =
		new(StringComparer.OrdinalIgnoreCase)
		{
			"DailyBookings", "MonthlyStats",
		};

	/// <summary>
	/// True when the matched page can be served entirely from local data.
	/// Report print pages are local only for the report types listed above.
	/// </summary>
	public bool IsLocal(RouteData routeData)
	{
		// A page type without a full name is never local.
		var pageType = routeData.PageType.FullName;
		if (pageType is null || !LocalPageTypes.Contains(pageType))
			return false;

		// Print pages pass the set check first and must then also name an allowed report type.
		// Otherwise IsLocal is false and the remote checks apply.
		if (pageType == EntityPrintPage)
			return HasAllowedReportType(routeData, LocalEntityReportTypes);

		return pageType != ParametricPrintPage
			|| HasAllowedReportType(routeData, LocalParametricReportTypes);
	}

	public bool IsAnonymous(RouteData routeData)
	{
		var pageType = routeData.PageType.FullName;
		return pageType is not null && AnonymousPageTypes.Contains(pageType);
	}

	// Not simply the inverse of IsLocal: a remote route must also carry at
	// least one remote access tier.
	public bool IsRemote(RouteData routeData)
		=> !IsLocal(routeData) && RemoteTiersFor(routeData.PageType).Length != 0;

	/// <summary>
	/// Client-side view of the permission a matching page requires. Local
	/// pages check their mapped permission; remote pages pass when they carry
	/// only anonymous tiers or when any of their other tiers is granted.
	/// </summary>
	public bool IsAuthorized(RouteData routeData, ClaimsPrincipal user)
	{
		ArgumentNullException.ThrowIfNull(routeData);
		ArgumentNullException.ThrowIfNull(user);
		if (user.Identity?.IsAuthenticated != true)
			return false;

		if (IsLocal(routeData))
		{
			// The null-forgiving operator holds because IsLocal already returned false for a null
			// name.
			return !LocalAccessRequirements.TryGetValue(
					routeData.PageType.FullName!,
					out var requirement)
				|| ClinicPermissionEvaluator.IsGranted(
					user, requirement.Permission, requirement.LegacyRoles);
		}

		var tiers = RemoteTiersFor(routeData.PageType);
		if (tiers.Length == 0)
			return false;

		// Anonymous tiers are dropped before grants are checked. A page whose tiers are all
		// anonymous passes for any user who got past the authentication check above.
		var authenticated = tiers
			.Where(static tier => tier != RemoteAccess.Anonymous)
			.ToArray();
		return authenticated.Length == 0
			|| authenticated.Any(tier => RemoteAccessPolicies.IsGranted(tier, user));
	}

	/// <summary>
	/// Whether the user may use the page: the mapped local permission when
	/// there is one, otherwise any of the page's non-anonymous remote tiers.
	/// </summary>
	public static bool Offers(Type page, ClaimsPrincipal user)
	{
		ArgumentNullException.ThrowIfNull(page);
		ArgumentNullException.ThrowIfNull(user);
		// Unlike IsAuthorized, this ignores the report type and never checks authentication. A
		// page with no mapped permission and no non-anonymous tier returns true even for an
		// unauthenticated user.
		if (page.FullName is { } pageType
			&& LocalAccessRequirements.TryGetValue(pageType, out var requirement))
		{
			return ClinicPermissionEvaluator.IsGranted(
				user, requirement.Permission, requirement.LegacyRoles);
		}

		var tiers = RemoteTiersFor(page).Where(static tier => tier != RemoteAccess.Anonymous)
			.ToArray();
		return tiers.Length == 0 || tiers.Any(tier => RemoteAccessPolicies.IsGranted(tier, user));
	}

	private static RemoteAccess[] RemoteTiersFor(Type page) => RemotePageTiers.GetOrAdd(page, static type =>
	{
		// An explicit attribute replaces the property scan entirely. An attribute on a base class
		// is not consulted.
		var explicitPage = type.GetCustomAttribute<HybridPageAccessAttribute>(false);
		if (explicitPage is not null)
			return [explicitPage.Access];

		var tiers = new HashSet<RemoteAccess>();
		// The walk stops at ComponentBase so services injected on intermediate base pages count
		// too. DeclaredOnly stops each level from rereading inherited properties.
		for (var current = type; current is not null && current != typeof(ComponentBase);
			current = current.BaseType)
		{
			foreach (var remoteService in current
				.GetProperties(System.Reflection.BindingFlags.Instance
					| System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.NonPublic
					| System.Reflection.BindingFlags.DeclaredOnly)
				.Where(static property => property.IsDefined(typeof(InjectAttribute), false))
				.Select(static property => property.PropertyType
					.GetCustomAttribute<RemoteServiceAttribute>(false)))
			{
				// Services marked None or unmarked add no tier. A page with none gets an empty
				// array, which IsRemote treats as not remote and IsAuthorized denies.
				if (remoteService is not null && remoteService.Access != RemoteAccess.None)
					tiers.Add(remoteService.Access);
			}
		}
		// Sorted so the cached array has a stable order regardless of reflection order.
		return tiers.Order().ToArray();
	});

	/// <summary>
	/// The route value must already be a string; any other runtime type fails the check.
	/// </summary>
	private static bool HasAllowedReportType(RouteData routeData, HashSet<string> allowedTypes) =>
		routeData.RouteValues is { } values
		&& values.TryGetValue("ReportType", out var reportType)
		&& reportType is string reportTypeText
		&& allowedTypes.Contains(reportTypeText);
}
