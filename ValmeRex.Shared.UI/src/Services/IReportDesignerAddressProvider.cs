namespace ValmeRex.Shared.UI.Services;

/// <summary>Gives the base address the report designer page loads its designer from, or null if none.</summary>
public interface IReportDesignerAddressProvider
{
    Task<string?> GetBaseUrlAsync(CancellationToken cancellationToken = default);
}
