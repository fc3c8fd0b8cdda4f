/*
 * A Blazor page that builds its render tree by hand and lets a user pick a patient, a document
 * category and a description, then photograph pages or choose image and PDF files to upload to
 * that patient. OnInitializedAsync loads the category list and makes sure the selected category is
 * one of them. Both file inputs lead to OnFilesChosen. It sets _saving, which disables the inputs
 * through CanScan and shows a progress bar, then uploads each file on its own. After at least one
 * successful upload it bumps _version, and the documents panel below is rebuilt and reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>Document scanning page: photograph a document with the device camera or pick scanned image/PDF files,
/// then upload them to the selected patient's record with the chosen category.</summary>
[Authorize]
[Route("/document-scanning")]
public class DocumentScanning : ComponentBase
{
    /// <summary>
    /// Read limit passed to OpenReadStream. A stream over 10 MB throws, and the per-file catch in
    /// OnFilesChosen reports it. For photos the limit applies to the resized JPEG, not to the
    /// original capture.
    /// </summary>
    private const long MaxFileBytes = 10 * 1024 * 1024; // 10 MB
    /// <summary>
    /// Used as both the maximum width and height for RequestImageFileAsync, which keeps the aspect
    /// ratio. A 4000x3000 photo therefore comes back at about 2200x1650.
    /// </summary>
    private const int MaxPageSide = 2200;               // long-edge cap that keeps a printed page readable

    private const string CameraIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><circle cx=\"12\" cy=\"12\" r=\"3.2\"/><path d=\"M9 2L7.17 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2h-3.17L15 2H9zm3 15c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5z\"/>";
    private const string UploadFileIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IDocumentService DocumentService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    private List<string> _categories = [];
    /// <summary>
    /// Starting choice only. OnInitializedAsync replaces it if the loaded category list does not
    /// contain it.
    /// </summary>
    private string _category = "MedicalHistory";
    private PatientDto? _patient;
    private string? _description;
    /// <summary>
    /// True while OnFilesChosen runs. It drives CanScan, so both inputs are disabled, and it makes
    /// BuildForm add the progress bar.
    /// </summary>
    private bool _saving;

    // Bump after a save so the embedded list reloads and shows what was just added.
    private int _version;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Everything on the page is passed to ModuleGuard as its ChildContent under the
        // "DocumentScanning" module name.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "DocumentScanning");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<PageHeader>(3);
            page.AddComponentParameter(4, "Title", L["DocumentScanning"].Value);
            page.AddComponentParameter(5, "Subtitle", L["DocumentScanningHint"].Value);
            page.CloseComponent();

            page.OpenComponent<MudPaper>(7);
            page.AddComponentParameter(8, "Class", "pa-4 mb-4");
            page.AddComponentParameter(9, "Elevation", 1);
            page.AddAttribute(10, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(11);
                paper.AddAttribute(12, "ChildContent", (RenderFragment)BuildForm);
                paper.CloseComponent();
            }));
            page.CloseComponent();

            // The documents panel is only rendered once a patient has been chosen.
            if (_patient is not null)
            {
                page.OpenComponent<PatientDocumentsPanel>(89);
                page.AddComponentParameter(90, "PatientId", _patient.Id);
                // The key combines patient id and save version, for example "42-0" becoming "42-1"
                // after a save. A changed key makes Blazor discard the old panel instance and
                // create a new one, so the list reloads.
                page.SetKey($"{_patient.Id}-{_version}");
                page.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder grid)
    {
        grid.OpenComponent<MudItem>(13);
        grid.AddComponentParameter(14, "xs", 12);
        grid.AddComponentParameter(15, "md", 6);
        grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudAutocomplete<PatientDto>>(17);
            item.AddComponentParameter(18, "Variant", Variant.Outlined);
            item.AddComponentParameter(19, "Label", L["SelectPatient"].Value);
            item.AddComponentParameter(20, "Value", _patient);
            // The autocomplete calls SearchPatients with the typed text and its own cancellation
            // token.
            item.AddComponentParameter(21, "SearchFunc",
                new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
            item.AddComponentParameter(22, "ToStringFunc",
                new Func<PatientDto, string>(p => p is null ? "" : p.Code + " - " + p.Name));
            // Storing the chosen patient triggers a re-render, which enables the scan buttons
            // through CanScan and shows the documents panel.
            item.AddComponentParameter(23, "ValueChanged",
                EventCallback.Factory.Create<PatientDto>(this, p => _patient = p));
            item.AddComponentParameter(24, "Margin", Margin.Dense);
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(26);
        grid.AddComponentParameter(27, "xs", 12);
        grid.AddComponentParameter(28, "md", 6);
        grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<string>>(30);
            item.AddComponentParameter(31, "Variant", Variant.Outlined);
            item.AddComponentParameter(32, "Label", L["Category"].Value);
            item.AddComponentParameter(33, "Margin", Margin.Dense);
            item.AddComponentParameter(34, "Value", _category);
            item.AddComponentParameter(35, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _category = value));
            item.AddAttribute(36, "ChildContent", (RenderFragment)(select =>
            {
                // Options come from _categories, which is empty until OnInitializedAsync has
                // loaded it.
                foreach (var category in _categories)
                {
                    select.OpenComponent<MudSelectItem<string>>(37);
                    select.AddComponentParameter(38, "Value", category);
                    select.AddAttribute(39, "ChildContent", (RenderFragment)(option =>
                        option.AddContent(40, CategoryLabel(category))));
                    select.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(42);
        grid.AddComponentParameter(43, "xs", 12);
        grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(45);
            item.AddComponentParameter(46, "Variant", Variant.Outlined);
            item.AddComponentParameter(47, "Label", L["Description"].Value);
            item.AddComponentParameter(48, "Margin", Margin.Dense);
            item.AddComponentParameter(49, "Value", _description);
            item.AddComponentParameter(50, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _description = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(52);
        grid.AddComponentParameter(53, "xs", 12);
        grid.AddComponentParameter(54, "Class", "d-flex flex-wrap gap-2");
        grid.AddAttribute(55, "ChildContent", (RenderFragment)(item =>
        {
            // Camera capture: the file input sits inside a label styled as a filled button.
            item.OpenElement(56, "label");
            // The label is styled to look like a MudBlazor filled button. "mud-disabled" only
            // changes its look; the InputFile below is the part that is actually disabled.
            item.AddAttribute(57, "class",
                "mud-button-root mud-button mud-button-filled mud-button-filled-primary mud-button-filled-size-medium mud-ripple "
                + (CanScan ? "" : "mud-disabled"));
            item.OpenComponent<MudIcon>(58);
            item.AddComponentParameter(59, "Icon", CameraIcon);
            item.AddComponentParameter(60, "Class", "me-2");
            item.CloseComponent();
            item.AddContent(61, L["ScanWithCamera"].Value);
            // The hidden InputFile sits inside the label, so clicking the styled label opens the
            // file picker.
            item.OpenComponent<InputFile>(63);
            item.AddComponentParameter(64, "OnChange",
                EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesChosen));
            item.AddComponentParameter(65, "accept", "image/*");
            // The "environment" capture hint asks mobile browsers to open the rear camera instead
            // of a file picker.
            item.AddComponentParameter(66, "capture", "environment");
            item.AddComponentParameter(67, "multiple", true);
            item.AddComponentParameter(68, "disabled", !CanScan);
            item.AddComponentParameter(69, "style", "display:none");
            item.CloseComponent();
            item.CloseElement();

            // Pre-scanned files: images or PDFs.
            item.OpenElement(71, "label");
            item.AddAttribute(72, "class",
                "mud-button-root mud-button mud-button-outlined mud-button-outlined-primary mud-button-outlined-size-medium mud-ripple "
                + (CanScan ? "" : "mud-disabled"));
            item.OpenComponent<MudIcon>(73);
            item.AddComponentParameter(74, "Icon", UploadFileIcon);
            item.AddComponentParameter(75, "Class", "me-2");
            item.CloseComponent();
            item.AddContent(76, L["ChooseScannedFiles"].Value);
            item.OpenComponent<InputFile>(78);
            item.AddComponentParameter(79, "OnChange",
                EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesChosen));
            // Unlike the camera input, this one also accepts PDFs. OnFilesChosen uploads PDFs
            // unchanged.
            item.AddComponentParameter(80, "accept", "image/*,application/pdf");
            item.AddComponentParameter(81, "multiple", true);
            item.AddComponentParameter(82, "disabled", !CanScan);
            item.AddComponentParameter(83, "style", "display:none");
            item.CloseComponent();
            item.CloseElement();
        }));
        grid.CloseComponent();

        // Shown only while OnFilesChosen is uploading.
        if (_saving)
        {
            grid.OpenComponent<MudItem>(84);
            grid.AddComponentParameter(85, "xs", 12);
            grid.AddAttribute(86, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudProgressLinear>(87);
                item.AddComponentParameter(88, "Indeterminate", true);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Category names come from the document service. They are also used as localization keys
        // in CategoryLabel.
        _categories = await DocumentService.GetDocumentCategoriesAsync();
        if (!_categories.Contains(_category))
        {
            // If the default category is missing, the first loaded category is used, or "Other"
            // when the list is empty.
            _category = _categories.FirstOrDefault() ?? "Other";
        }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        // Blank search text returns no results without calling the patient service.
        if (string.IsNullOrWhiteSpace(value)) { return Array.Empty<PatientDto>(); }
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // A result that is not Valid gives an empty list instead of an error.
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// The "ID" category has its own label key, "IdDocument". Every other category is resolved
    /// through L.Lookup with its own name.
    /// </summary>
    private string CategoryLabel(string category) =>
        category == "ID" ? L["IdDocument"] : L.Lookup(category);

    private bool CanScan => _patient is not null && !_saving;

    private async Task OnFilesChosen(InputFileChangeEventArgs e)
    {
        // Guards against a change event arriving after the patient has been cleared.
        if (_patient is null) { return; }
        _saving = true;
        var saved = 0;
        // One timestamp for the whole batch, so the generated names differ only by page number,
        // for example scan-{stamp}-3.jpg for the third file.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        IReadOnlyList<IBrowserFile> files;
        try
        {
            // Choosing more than 20 files makes this throw. The catch clears _saving and shows one
            // error, and no file is uploaded.
            files = e.GetMultipleFiles(maximumFileCount: 20);
        }
        catch (Exception ex)
        {
            _saving = false;
            Snackbar.Add(L["ErrorUploadingDocument", ex.Message], Severity.Error);
            return;
        }
        // Page numbers are one-based positions in the chosen list. A failed file still uses up its
        // number, so saved names can skip numbers.
        foreach (var (file, page) in files.Select((f, i) => (f, i + 1)))
        {
            try
            {
                // The content type decides the path: images are converted to JPEG in the browser,
                // and everything else is sent with its own name and type.
                var isImage = file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
                // Photos shrink in the browser; other files go up as-is.
                var image = isImage
                    ? await file.RequestImageFileAsync("image/jpeg", MaxPageSide, MaxPageSide)
                    : file;
                // The size limit is checked against the converted image for photos and against the
                // raw file for other types.
                await using var stream = image.OpenReadStream(MaxFileBytes);
                // The whole file is buffered in memory because the upload DTO takes a byte array.
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                // Each file is uploaded separately, with the patient, category and description
                // that are current at that moment. The uploader is the session user's display
                // name, or null when no user is set.
                await DocumentService.UploadDocumentAsync(new DocumentUploadDto
                {
                    PatientId = _patient.Id,
                    FileName = isImage ? $"scan-{stamp}-{page}.jpg" : file.Name,
                    ContentType = isImage ? "image/jpeg" : file.ContentType,
                    FileData = ms.ToArray(),
                    Category = _category,
                    Description = _description,
                    UploadedBy = Session.CurrentUser?.DisplayName
                });
                // Only incremented when the upload call returned without throwing.
                saved++;
            }
            catch (Exception ex)
            {
                // A failure is reported for that file only, and the loop moves on to the remaining
                // files.
                Snackbar.Add(L["ErrorUploadingDocument", ex.Message], Severity.Error);
            }
        }
        // Cleared once every file has been tried, which enables the inputs again and hides the
        // progress bar.
        _saving = false;
        if (saved > 0)
        {
            Snackbar.Add(L["ScannedPagesSaved", saved], Severity.Success);
            // Changes the panel key in BuildRenderTree so the new documents appear. It is not
            // bumped when nothing was saved.
            _version++;
        }
    }
}
