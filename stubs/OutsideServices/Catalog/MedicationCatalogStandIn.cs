// Stands in for the published Egyptian drug catalog CSV that 005's MedicationCatalogUpdateService
// downloads (EgyptianDrugCatalogMapper.DefaultCsvUrl; the server's MedicationCatalog:CsvUrl points
// here). Serves a small hand-written CSV of generic medicines, embedded in this assembly, with the
// columns the service reads: CommercialNameEn, CommercialNameAr, ScientificName, Company, Route.
namespace ValmeRex.OutsideServices.Catalog;

public static class MedicationCatalogStandIn
{
    public const string Path = "/catalog/egyptian-drugs.csv";

    public static void Map(IEndpointRouteBuilder app)
    {
        app.MapGet(Path, () =>
        {
            using var stream = typeof(MedicationCatalogStandIn).Assembly
                .GetManifestResourceStream("ValmeRex.OutsideServices.egyptian-drugs.csv")!;
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return Results.File(buffer.ToArray(), "text/csv; charset=utf-8", "egyptian-drugs.csv");
        });
    }
}
