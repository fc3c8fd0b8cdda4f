/*
 * Provides a report designer address provider that never supplies a base URL.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace ValmeRex.Shared.UI.Services;

public sealed class NoOpReportDesignerAddressProvider : IReportDesignerAddressProvider
{
	/// <summary>
	/// Completes at once with null, and the token is ignored.
	/// </summary>
	public Task<string?> GetBaseUrlAsync(CancellationToken cancellationToken = default)
		=> Task.FromResult<string?>(null);
}
