/*
 * Lists a patient's encounter attachments and uploads new ones. When a new patient is set, the
 * patient's documents are fetched once and filtered to this examination or to unlinked ones of the
 * same category. HandleFiles reads each chosen file into memory, uploads it through the document
 * service and appends the returned record to the same list. The two upload fields drive progress
 * display between StateHasChanged calls. Static helpers shorten file names and draw an extension
 * badge.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.IO;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class AttachmentsTab
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IDocumentService DocumentService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Parameter] public Guid PatientId { get; set; }
    [Parameter] public Guid? ExaminationId { get; set; }
    [Parameter] public string Category { get; set; } = "Encounter";

    /// <summary>
    /// The list shown in the tab: cleared and refilled when the patient changes, and appended to
    /// after each successful upload.
    /// </summary>
    private readonly List<PatientDocumentDto> _uploaded = new();
    private int _pendingUploads;
    private bool _isUploading;
    /// <summary>
    /// Remembers which patient was loaded, so a re-render with the same patient does not query
    /// again; Guid.Empty means nothing is loaded yet.
    /// </summary>
    private Guid _loadedPatientId = Guid.Empty;

    protected override async Task OnParametersSetAsync()
    {
        // Only a new, non-empty patient triggers a reload; a changed ExaminationId or Category
        // with the same patient keeps the current list.
        if (PatientId != Guid.Empty && PatientId != _loadedPatientId)
        {
            _loadedPatientId = PatientId;
            _uploaded.Clear();
            List<PatientDocumentDto> existing =
                await DocumentService.GetPatientDocumentsAsync(PatientId);
            // The visit's own documents, and those of this Category uploaded before a visit's
            // first save (they carry no examination), so they stay listed once the visit is saved.
            _uploaded.AddRange(existing.Where(d =>
                d.ExaminationId == ExaminationId
                || (d.ExaminationId is null && d.Category == Category)));
        }
    }

    private async Task HandleFiles(InputFileChangeEventArgs e)
    {
        if (PatientId == Guid.Empty)
        {
            Snackbar.Add(L["SelectBookingAlert"], Severity.Warning);
            return;
        }

        _isUploading = true;
        // Starts at the number of selected files and drops by one after each upload.
        _pendingUploads = e.FileCount;
        // Rendering here lets the busy state show before the first await.
        StateHasChanged();

        try
        {
            // GetMultipleFiles throws when more than 20 files are selected, and the catch below
            // reports that.
            foreach (IBrowserFile file in e.GetMultipleFiles(maximumFileCount: 20))
            {
                // The limit is 10 × 1024 × 1024 = 10,485,760 bytes; a larger file throws while
                // being read.
                Stream stream = file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
                await using (stream)
                {
                    using MemoryStream ms = new();
                    // The whole file is buffered because the upload DTO carries the data as a byte
                    // array.
                    await stream.CopyToAsync(ms);

                    DocumentUploadDto upload = new()
                    {
                        PatientId = PatientId,
                        ExaminationId = ExaminationId,
                        FileName = file.Name,
                        ContentType = file.ContentType,
                        FileData = ms.ToArray(),
                        Category = Category,
                        Description = "Encounter attachment — " + file.Name,
                        UploadedBy = Session.CurrentUser?.DisplayName,
                    };
                    PatientDocumentDto result = await DocumentService.UploadDocumentAsync(upload);
                    _uploaded.Add(result);
                    _pendingUploads--;
                }
            }
        }
        catch (Exception ex)
        {
            // The first failure ends the loop, so later files are skipped, while files already
            // uploaded stay listed.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success or failure, clearing the busy state and counter.
            _isUploading = false;
            _pendingUploads = 0;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Names of up to 24 characters are kept; longer ones keep the first 10 and last 10 around an
    /// ellipsis, so a 30-character name shows as 21.
    /// </summary>
    private static string TruncateName(string name) =>
        name.Length <= 24
            ? name
            : name[..10] + "…" + name[^10..];

    private static MarkupString FileTypeIcon(string name)
    {
        // Lower-casing lets ".PDF" match; a name with no extension gets the FILE badge.
        string ext = Path.GetExtension(name).ToLowerInvariant();
        (string color, string label) = ext switch
        {
            ".pdf" => ("var(--enc-danger)", "PDF"),
            ".doc" or ".docx" => ("var(--enc-info)", "DOC"),
            ".xls" or ".xlsx" => ("var(--enc-ok)", "XLS"),
            ".jpg" or ".png" or ".jpeg" or ".webp" => ("var(--enc-warn)", "IMG"),
            _ => ("var(--enc-fg-3)", "FILE"),
        };

        // Raw markup is emitted, but only the fixed colors and labels above are inserted, never
        // the file name.
        return new MarkupString(
            "<svg width=\"32\" height=\"36\" viewBox=\"0 0 32 36\" fill=\"none\" " +
            "xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\">" +
            $"<rect width=\"32\" height=\"36\" rx=\"4\" fill=\"{color}\" opacity=\"0.12\"/>" +
            $"<text x=\"16\" y=\"22\" text-anchor=\"middle\" " +
            "font-family=\"var(--enc-font-mono)\" font-size=\"8\" " +
            $"font-weight=\"600\" fill=\"{color}\">{label}</text></svg>");
    }
}
