/*
 * Renders a patient documents page with two modes, chosen by whether a patient is selected. With
 * no patient, it shows category and free-text filters, runs a document search only when the search
 * button is clicked, and lists the results in a table whose View buttons switch to that row's
 * patient. A patient can be chosen from the autocomplete, from a table row or from the route's
 * guid segment. Once one is chosen, the filters are replaced by the patient's code and phone and
 * by a PatientDocumentsPanel for that patient. Categories load once at initialization, and the
 * route parameter is acted on only when it changes, so a selection made on the page survives
 * re-renders.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Services.Interfaces;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ValmeRex.Shared.UI.Pages.Documents;

/// <summary>
/// Both routes map to this component. Only a well-formed guid segment binds to PatientId, and the
/// Authorize attribute requires the user to pass authorization before the page renders.
/// </summary>
[Authorize]
[Route("/documents")]
[Route("/documents/{PatientId:guid}")]
public class Documents : ComponentBase
{
    /// <summary>
    /// The tree is built by hand, so each sequence number is a fixed literal tied to its call site;
    /// Blazor's diffing compares these numbers between renders, so they must stay constant rather
    /// than computed, even inside loops.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The same localized string is used for the browser tab title and for the visible page
        // header.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PatientDocuments"])));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", (string)L["PatientDocuments"]);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(7);
        builder.AddComponentParameter(8, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(9, "Elevation", 2);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(11);
            paper.AddAttribute(12, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(13);
                grid.AddComponentParameter(14, "xs", 12);
                grid.AddComponentParameter(15, "sm", 6);
                grid.AddComponentParameter(16, "md", 4);
                grid.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                {
                    // The autocomplete is rendered in both modes, so a patient can be picked or
                    // changed at any time.
                    item.OpenComponent<MudAutocomplete<PatientDto>>(18);
                    item.AddComponentParameter(19, "Label", (string)L["SelectPatient"]);
                    item.AddComponentParameter(20, "Value", _selectedPatient);
                    // Picking an entry stores it in _selectedPatient; because the callback is
                    // bound to this component, the page re-renders and switches to the patient
                    // view.
                    item.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                    // Searches go through SearchPatients, which returns at most ten matches.
                    item.AddComponentParameter(22, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                    item.AddComponentParameter(23, "ToStringFunc", new Func<PatientDto, string>(p => p?.FullName ?? ""));
                    item.AddComponentParameter(24, "Variant", Variant.Outlined);
                    item.AddComponentParameter(25, "AdornmentIcon", Icons.Material.Filled.Person);
                    item.AddComponentParameter(26, "Adornment", Adornment.Start);
                    // With ResetValueOnEmptyText set, clearing the box sets the value back to
                    // null, which returns the page to the filters and results.
                    item.AddComponentParameter(27, "ResetValueOnEmptyText", true);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // The filter controls exist only while no patient is selected; the return at the
                // end of this block leaves the grid fragment early, so the patient summary below
                // is not rendered.
                if (_selectedPatient == null)
                {
                    grid.OpenComponent<MudItem>(28);
                    grid.AddComponentParameter(29, "xs", 12);
                    grid.AddComponentParameter(30, "sm", 6);
                    grid.AddComponentParameter(31, "md", 3);
                    grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudSelect<string>>(33);
                        item.AddComponentParameter(34, "Label", (string)L["Category"]);
                        item.AddComponentParameter(35, "Variant", Variant.Outlined);
                        item.AddComponentParameter(36, "Clearable", true);
                        item.AddComponentParameter(37, "Value", _selectedCategory);
                        // Changing the category only stores it; no search runs until the button is
                        // clicked.
                        item.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedCategory = value));
                        item.AddAttribute(39, "ChildContent", (RenderFragment)(select =>
                        {
                            // Options come from _categories, which stays empty if loading them
                            // failed, leaving the select with no choices.
                            foreach (var cat in _categories)
                            {
                                select.OpenComponent<MudSelectItem<string>>(40);
                                select.AddComponentParameter(41, "Value", cat);
                                select.AddAttribute(42, "ChildContent", (RenderFragment)(option => option.AddContent(43, CategoryLabel(cat))));
                                select.CloseComponent();
                            }
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(45);
                    grid.AddComponentParameter(46, "xs", 12);
                    grid.AddComponentParameter(47, "sm", 6);
                    grid.AddComponentParameter(48, "md", 3);
                    grid.AddAttribute(49, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(50);
                        item.AddComponentParameter(51, "Label", (string)L["Search"]);
                        item.AddComponentParameter(52, "Variant", Variant.Outlined);
                        item.AddComponentParameter(53, "Adornment", Adornment.End);
                        item.AddComponentParameter(54, "AdornmentIcon", Icons.Material.Filled.Search);
                        item.AddComponentParameter(55, "Placeholder", (string)L["Search"]);
                        item.AddComponentParameter(56, "Value", _searchTerm);
                        // Typed text is kept in _searchTerm and sent to the service on the next
                        // button click.
                        item.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchTerm = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(59);
                    grid.AddComponentParameter(60, "xs", 12);
                    grid.AddComponentParameter(61, "sm", 6);
                    grid.AddComponentParameter(62, "md", 2);
                    grid.AddAttribute(63, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(64);
                        item.AddComponentParameter(65, "Variant", Variant.Filled);
                        item.AddComponentParameter(66, "Color", Color.Primary);
                        // SearchDocuments reads _searchTerm and _selectedCategory as they are at
                        // the moment of the click.
                        item.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchDocuments));
                        item.AddComponentParameter(68, "FullWidth", true);
                        item.AddComponentParameter(69, "StartIcon", Icons.Material.Filled.Search);
                        item.AddComponentParameter(70, "Class", "mt-1");
                        item.AddAttribute(71, "ChildContent", (RenderFragment)(button => button.AddContent(72, L["Search"])));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                    return;
                }

                grid.OpenComponent<MudItem>(73);
                grid.AddComponentParameter(74, "xs", 12);
                grid.AddComponentParameter(75, "sm", 6);
                grid.AddComponentParameter(76, "md", 8);
                grid.AddComponentParameter(77, "Class", "d-flex align-center");
                grid.AddAttribute(78, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(79);
                    item.AddComponentParameter(80, "Typo", Typo.body2);
                    item.AddComponentParameter(81, "Color", Color.Secondary);
                    item.AddAttribute(82, "ChildContent", (RenderFragment)(text =>
                    {
                        // This fragment runs only after the null check above found a patient, so
                        // _selectedPatient is not null here.
                        text.AddContent(83, _selectedPatient.Code);
                        text.AddMarkupContent(84, " • ");
                        text.OpenElement(85, "bdi");
                        // The bdi element with dir set to ltr keeps the phone number's digits and
                        // symbols in left-to-right order inside right-to-left text.
                        text.AddAttribute(86, "dir", "ltr");
                        text.AddContent(87, _selectedPatient.Phone);
                        text.CloseElement();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // A selected patient replaces the whole results area with the panel; returning here skips
        // the search results paper below.
        if (_selectedPatient != null)
        {
            builder.OpenComponent<PatientDocumentsPanel>(88);
            builder.AddComponentParameter(89, "PatientId", _selectedPatient.Id);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudPaper>(90);
        builder.AddComponentParameter(91, "Class", "pa-4");
        builder.AddComponentParameter(92, "Elevation", 2);
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(paper =>
        {
            // The progress bar is drawn alongside the table or alert, not instead of it, so
            // earlier results stay visible during a new search.
            if (_loading)
            {
                paper.OpenComponent<MudProgressLinear>(94);
                paper.AddComponentParameter(95, "Indeterminate", true);
                paper.AddComponentParameter(96, "Color", Color.Primary);
                paper.CloseComponent();
            }

            // When _documents is empty, including before the first search and after a search that
            // matched nothing, the info alert below is shown instead of the table.
            if (_documents.Any())
            {
                paper.OpenComponent<MudSimpleTable>(97);
                paper.AddComponentParameter(98, "Dense", true);
                paper.AddComponentParameter(99, "Hover", true);
                paper.AddAttribute(100, "ChildContent", (RenderFragment)(table =>
                {
                    table.OpenElement(101, "thead");
                    table.OpenElement(102, "tr");
                    table.OpenElement(103, "th");
                    table.AddContent(104, L["Patient"]);
                    table.CloseElement();
                    table.OpenElement(106, "th");
                    table.AddContent(107, L["FileName"]);
                    table.CloseElement();
                    table.OpenElement(109, "th");
                    table.AddContent(110, L["Category"]);
                    table.CloseElement();
                    table.OpenElement(112, "th");
                    table.AddContent(113, L["Date"]);
                    table.CloseElement();
                    // The last header cell is blank because that column holds only the View
                    // button.
                    table.AddMarkupContent(114, "<th></th>");
                    table.CloseElement();
                    table.CloseElement();

                    table.OpenElement(116, "tbody");
                    // Every row reuses the same sequence numbers and carries no key, so diffing
                    // matches rows by position.
                    foreach (var doc in _documents)
                    {
                        table.OpenElement(117, "tr");
                        table.OpenElement(118, "td");
                        table.AddContent(119, doc.PatientName);
                        table.CloseElement();
                        table.OpenElement(121, "td");
                        table.AddAttribute(122, "style", "word-break: break-word;");
                        // The original upload name is preferred; the stored FileName is shown only
                        // when OriginalFileName is null.
                        table.AddContent(123, doc.OriginalFileName ?? doc.FileName);
                        table.CloseElement();
                        table.OpenElement(125, "td");
                        table.AddContent(126, CategoryLabel(doc.Category));
                        table.CloseElement();
                        table.OpenElement(128, "td");
                        // The date is written as day, abbreviated month name and four-digit year,
                        // with the month name taken from the current culture.
                        table.AddContent(129, doc.UploadedAt.ToString("d MMM yyyy"));
                        table.CloseElement();
                        table.OpenElement(131, "td");
                        table.AddAttribute(132, "class", "text-end");
                        table.OpenComponent<MudButton>(133);
                        table.AddComponentParameter(134, "Size", Size.Small);
                        table.AddComponentParameter(135, "Variant", Variant.Text);
                        table.AddComponentParameter(136, "Color", Color.Primary);
                        // The lambda captures this iteration's doc, so each View button opens the
                        // patient of its own row.
                        table.AddComponentParameter(137, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPatient(doc.PatientId)));
                        table.AddAttribute(138, "ChildContent", (RenderFragment)(button => button.AddContent(139, L["View"])));
                        table.CloseComponent();
                        table.CloseElement();
                        table.CloseElement();
                    }
                    table.CloseElement();
                }));
                paper.CloseComponent();
                // Returning skips the info alert, so only the table is shown when there are
                // results.
                return;
            }

            paper.OpenComponent<MudAlert>(140);
            paper.AddComponentParameter(141, "Severity", Severity.Info);
            paper.AddAttribute(142, "ChildContent", (RenderFragment)(alert => alert.AddContent(143, L["SelectPatientToView"])));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Set from the second route's guid segment; null on the plain /documents route.
    /// </summary>
    [Parameter] public Guid? PatientId { get; set; }

    /// <summary>
    /// A failure while loading categories is swallowed and leaves an empty list, so the page still
    /// renders with an empty category select.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try { _categories = await DocumentService.GetDocumentCategoriesAsync(); }
        catch { _categories = []; }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Comparing with the last route value keeps the user's on-page choice across re-renders
        // with an unchanged route. On /documents both values are null, so nothing changes. Moving
        // to /documents/{id} stores the id, clears the selection and loads that patient. Going
        // back to /documents stores null and clears the selection again.
        if (PatientId == _routePatientId) return;
        _routePatientId = PatientId;
        _selectedPatient = null;

        // Deep-link: a /documents/{PatientId} route prefills the patient.
        if (PatientId is { } id)
        {
            var result = await PatientService.GetPatientByIdAsync(id);
            // Response is assigned without checking Valid; when it is null the page stays in
            // search mode.
            _selectedPatient = result.Response;
        }
    }

    /// <summary>
    /// An empty string returns no matches without calling the service; otherwise the service's
    /// results are cut to the first ten for the dropdown.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken token)
    {
        if (string.IsNullOrEmpty(value)) return Enumerable.Empty<PatientDto>();
        var results = await PatientService.SearchAsync(value);
        return results.Take(10);
    }

    private void OnPatientSelected(PatientDto? patient)
    {
        // A null patient, as sent when the autocomplete is cleared, switches the page back to
        // search mode.
        _selectedPatient = patient;
    }

    /// <summary>
    /// Unlike the route load, the selection changes only when the lookup is valid and returns a
    /// patient; otherwise the current results stay on screen.
    /// </summary>
    private async Task OpenPatient(Guid patientId)
    {
        var result = await PatientService.GetPatientByIdAsync(patientId);
        if (result.Valid && result.Response != null)
            _selectedPatient = result.Response;
    }

    private async Task SearchDocuments()
    {
        // _loading is set before the await so the progress bar shows while the request is pending;
        // the finally block clears it on success and on failure.
        _loading = true;
        try
        {
            _documents = await DocumentService.SearchDocumentsAsync(_searchTerm, _selectedCategory);
        }
        catch (Exception ex)
        {
            // On failure _documents keeps its previous contents, and the exception message is
            // passed into the localized ErrorSearching text shown in a snackbar.
            Snackbar.Add(L["ErrorSearching", ex.Message], Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The category value "ID" maps to the IdDocument string, and every other value goes to
    /// L.Lookup; both the select options and the table's category column use this.
    /// </summary>
    private string CategoryLabel(string category) => category == "ID" ? L["IdDocument"] : L.Lookup(category);

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IDocumentService DocumentService { get; set; } = default!;

    /// <summary>
    /// Holds the results of the last successful search; it starts empty, so the info alert shows
    /// first.
    /// </summary>
    private List<PatientDocumentDto> _documents = [];
    private List<string> _categories = [];
    /// <summary>
    /// The single switch between the page's two modes; null means search mode.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// The last PatientId seen from the route, used only by OnParametersSetAsync to detect a route
    /// change.
    /// </summary>
    private Guid? _routePatientId;
    /// <summary>
    /// A null category, as set when the select is cleared, is passed to the search service
    /// unchanged.
    /// </summary>
    private string _searchTerm = ""; private string? _selectedCategory;
    private bool _loading;
}
