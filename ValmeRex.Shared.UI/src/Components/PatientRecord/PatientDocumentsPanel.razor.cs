/*
 * Code-behind for a Blazor panel that lists one patient's documents, filters them by category and
 * search text, and lets the user upload, edit, delete, download and preview them.
 * OnParametersSetAsync resets the list only when PatientId changes. In hybrid mode without a
 * network it marks the panel offline and loads nothing; otherwise it loads categories once and
 * then the document list through Gate. Upload, save and delete call the document service directly
 * and then run LoadDocuments again, so the list always comes from the service rather than being
 * patched locally. The show flags and fields below hold the state of the upload, edit and preview
 * dialogs.
 */
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using DialogConfirmations = ValmeRex.Shared.UI.Services.DialogConfirmations;
using System.IO;

namespace ValmeRex.Shared.UI.Components.PatientRecord
{
    public partial class PatientDocumentsPanel
    {
        [Parameter, EditorRequired]
        public Guid PatientId { get; set; }

        [Inject] AppSessionState Session { get; set; } = default!;
        [Inject] IDialogService DialogService { get; set; } = default!;
        [Inject] IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] IJSRuntime JS { get; set; } = default!;
        [Inject] ISnackbar Snackbar { get; set; } = default!;
        [Inject] IServiceProvider Services { get; set; } = default!;
        [Inject] HostMode HostMode { get; set; } = default!;
        [Inject] CircuitDataGate Gate { get; set; } = default!;
        [Inject] IDocumentService DocumentService { get; set; } = default!;

        private List<PatientDocumentDto> _documents = new();
        private List<string> _categories = new();

        private string _selectedCategory = "";
        private string _searchTerm = "";
        /// <summary>
        /// Holds the patient whose documents are currently shown. It starts as Guid.Empty, so a
        /// PatientId of Guid.Empty never triggers a load.
        /// </summary>
        private Guid _loadedFor;
        private bool _loading = false;
        private bool _offline = false;
        private string? _error;

        // Upload dialog state
        private bool _showUploadDialog = false;
        private IBrowserFile? _selectedFile = null;
        private DocumentUploadDto _uploadDto = new();

        // Edit dialog state
        private bool _showEditDialog = false;
        private PatientDocumentDto? _editingDocument = null;
        private string? _editDescription = "";
        private string? _editTags = "";

        // Preview dialog state
        private bool _showPreviewDialog = false;
        private PatientDocumentDto? _previewDocument = null;
        private byte[]? _previewData = null;

        /// <summary>
        /// Both filters must pass. A blank category or search matches everything, and the category
        /// comparison is exact and case-sensitive. Search is a case-insensitive substring test over
        /// file name, description and tags, and null fields never match; for example, "lab" matches
        /// a file named "Lab_2.pdf".
        /// </summary>
        private IEnumerable<PatientDocumentDto> Visible => _documents
            .Where(d => string.IsNullOrWhiteSpace(_selectedCategory) || d.Category == _selectedCategory)
            .Where(d =>
                string.IsNullOrWhiteSpace(_searchTerm) ||
                (d.OriginalFileName?.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (d.Description?.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (d.Tags?.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ?? false));

        protected override async Task OnParametersSetAsync()
        {
            // Skips reloading when the parent re-renders with the same patient. _loadedFor is set
            // before any await so that LoadDocuments can tell when the patient has changed
            // mid-request.
            if (PatientId == _loadedFor) return;
            _loadedFor = PatientId;
            _documents = new();
            // Offline only when hybrid and a registered connectivity service reports no network.
            // If the service is missing, the null result is not equal to false, so the panel
            // treats itself as online.
            _offline = HostMode.IsHybrid
                && (Services.GetService<IClientConnectivity>()?.HasNetwork == false);
            if (_offline) return;

            // Load document categories once.
            if (_categories.Count == 0)
            {
                try
                {
                    // An empty category list is fetched again on the next patient change, because
                    // the Count check stays true.
                    _categories = await Gate.RunAsync(DocumentService.GetDocumentCategoriesAsync);
                }
                catch (Exception ex)
                {
                    // The raw exception message is shown and documents are not loaded. Because
                    // _loadedFor is already set, this patient is not retried until PatientId
                    // changes.
                    _error = ex.Message;
                    return;
                }
            }

            await LoadDocuments();
        }

        private async Task LoadDocuments()
        {
            // Captures the patient so that a response arriving after a switch is dropped. Only the
            // call for the current patient clears _loading.
            var patientId = PatientId;
            _loading = true;
            try
            {
                var docs = await Gate.RunAsync(() => DocumentService.GetPatientDocumentsAsync(patientId));
                if (patientId != _loadedFor) return;
                _documents = docs;
                _error = null;
            }
            catch (Exception ex)
            {
                if (patientId != _loadedFor) return;
                _error = L["ErrorLoadingDocuments", ex.Message];
                _documents = new();
            }
            finally
            {
                if (patientId == _loadedFor) _loading = false;
            }
        }

        private void OpenUploadDialog()
        {
            // A fresh DTO on each open keeps data from an earlier upload from carrying over. The
            // category defaults to "Other", and the uploader falls back to "Unknown" when there is
            // no current user.
            _uploadDto = new DocumentUploadDto
            {
                PatientId = PatientId,
                Category = "Other",
                UploadedBy = Session.CurrentUser?.DisplayName ?? "Unknown"
            };
            _selectedFile = null;
            _showUploadDialog = true;
        }

        private void OnFileSelected(IBrowserFile file)
        {
            _selectedFile = file;
        }

        private async Task UploadDocument()
        {
            if (_selectedFile == null) return;

            try
            {
                // The limit is 10 × 1024 × 1024 bytes. A larger file makes the read throw, which
                // the catch turns into an error snackbar. The whole file is buffered in memory
                // before upload.
                using var stream = _selectedFile.OpenReadStream(maxAllowedSize: 10485760); // 10MB max
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);

                _uploadDto.FileName = _selectedFile.Name;
                _uploadDto.ContentType = _selectedFile.ContentType;
                _uploadDto.FileData = ms.ToArray();

                await DocumentService.UploadDocumentAsync(_uploadDto);

                Snackbar.Add(L["DocumentUploadedSuccessfully"], Severity.Success);
                // The dialog closes only on success, so after an error it stays open with the file
                // still selected.
                _showUploadDialog = false;
                await LoadDocuments();
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorUploadingDocument", ex.Message], Severity.Error);
            }
        }

        private void OpenEditDialog(PatientDocumentDto doc)
        {
            _editingDocument = doc;
            // The text is copied into separate fields so the listed document stays unchanged until
            // the save and reload.
            _editDescription = doc.Description ?? "";
            _editTags = doc.Tags ?? "";
            _showEditDialog = true;
        }

        private async Task SaveDocument()
        {
            if (_editingDocument == null) return;

            try
            {
                await DocumentService.UpdateDocumentAsync(_editingDocument.Id, _editDescription, _editTags);
                Snackbar.Add(L["DocumentUpdatedSuccessfully"], Severity.Success);
                _showEditDialog = false;
                await LoadDocuments();
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorUpdatingDocument", ex.Message], Severity.Error);
            }
        }

        private async Task DeleteDocument(PatientDocumentDto doc)
        {
            // Declining the confirmation returns with no change. The prompt uses the original file
            // name or falls back to the stored name.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, doc.OriginalFileName ?? doc.FileName)) return;

            try
            {
                await DocumentService.DeleteDocumentAsync(doc.Id);
                Snackbar.Add(L["DocumentDeletedSuccessfully"], Severity.Success);
                await LoadDocuments();
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorDeletingDocument", ex.Message], Severity.Error);
            }
        }

        private string CategoryLabel(string category)
        {
            // "ID" maps to a dedicated resource key; every other category goes through L.Lookup.
            return category == "ID" ? L["IdDocument"] : L.Lookup(category);
        }

        private async Task DownloadDocument(PatientDocumentDto doc)
        {
            try
            {
                var data = await DocumentService.GetDocumentDataAsync(doc.Id);
                // A null result does nothing and shows no message. The bytes reach the JS
                // "downloadFile" function as a base64 string.
                if (data != null)
                {
                    var base64 = Convert.ToBase64String(data);
                    await JS.InvokeVoidAsync("downloadFile", doc.OriginalFileName ?? doc.FileName, doc.ContentType, base64);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorDownloading", ex.Message], Severity.Error);
            }
        }

        private async Task PreviewDocument(PatientDocumentDto doc)
        {
            try
            {
                // The document is set before the fetch, so after a failure _previewDocument names
                // the new document while the dialog stays hidden.
                _previewDocument = doc;
                _previewData = await DocumentService.GetDocumentDataAsync(doc.Id);
                _showPreviewDialog = true;
            }
            catch (Exception ex)
            {
                Snackbar.Add(L["ErrorLoadingPreview", ex.Message], Severity.Error);
            }
        }

        /// <summary>
        /// Categories not listed, including "Report" and "ID", use Color.Default even though they
        /// have their own icons.
        /// </summary>
        private Color GetCategoryColor(string category) => category switch
        {
            "LabResult" => Color.Info,
            "Imaging" => Color.Primary,
            "Prescription" => Color.Success,
            "Insurance" => Color.Warning,
            "Consent" => Color.Secondary,
            "Photo" => Color.Tertiary,
            _ => Color.Default
        };

        private string GetCategoryIcon(string category) => category switch
        {
            "LabResult" => Icons.Material.Filled.Science,
            "Imaging" => Icons.Material.Filled.Image,
            "Prescription" => Icons.Material.Filled.MedicalServices,
            "Insurance" => Icons.Material.Filled.HealthAndSafety,
            "Consent" => Icons.Material.Filled.Gavel,
            "Photo" => Icons.Material.Filled.CameraAlt,
            "Report" => Icons.Material.Filled.Description,
            "ID" => Icons.Material.Filled.Badge,
            _ => Icons.Material.Filled.InsertDriveFile
        };

        private string FormatFileSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            double len = bytes;
            // Divides by 1024 until the value is below 1024 or has reached GB. For example, 1536
            // gives "1.5 KB" and 1500000 gives 1464.84 KB and then "1.43 MB". Larger sizes stay in
            // GB, so 2 TB prints "2048 GB", and negative values stay in B.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return $"{len:0.##} {sizes[order]}";
        }
    }
}
