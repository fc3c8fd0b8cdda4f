/*
 * Renders an authorized page at /patient-geolocation that lists patient geolocation records, edits
 * them in an inline form and searches them by radius around a point, with all markup built in
 * BuildRenderTree. OnInitializedAsync calls Load, which fills _items from the service. Search
 * replaces that same list with radius results, and the table renders whatever _items currently
 * holds. Add and Edit set _editing and _showForm, which decide whether the form appears above the
 * search panel. Edit also snapshots the row into _original so Cancel can restore it. Save and
 * Delete call the service, report through the snackbar and reload the full list on success.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Patient;

[Authorize]
[Route("/patient-geolocation")]
public class PatientGeolocation : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Inject] private IPatientGeolocationService Service { get; set; } = default!;

    /// <summary>
    /// Rows the table shows. Load and Search each replace the whole list, and Edit binds the form
    /// straight to one of these objects.
    /// </summary>
    private List<PatientGeolocationDto> _items = [];

    /// <summary>
    /// The object the form writes into: a fresh DTO from Add or a row of _items from Edit. A
    /// successful Save leaves it set, so the form is hidden by _showForm alone.
    /// </summary>
    private PatientGeolocationDto? _editing;

    /// <summary>
    /// Copy of the row's editable fields taken by Edit. It is null for new records and after a
    /// successful Save, and in both cases Cancel skips the restore.
    /// </summary>
    private PatientGeolocationDto? _original;

    private double _searchLat;

    private double _searchLng;

    /// <summary>
    /// Passed unchanged to the radius query. It starts at 10 while the search latitude and
    /// longitude start at 0.
    /// </summary>
    private double _searchRadius = 10;

    private bool _isLoading;

    private bool _showForm;

    /// <summary>
    /// Sequence numbers here and in the helpers are fixed per call site and increase across the
    /// page (0–4 here, 7–14 in the form, 106–151 in the search panel, 159–242 in the table), so the
    /// diff can match frames between renders. Each fragment lambda restarts at 0 because it renders
    /// inside the component that receives it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "Title", L["PatientGeolocation"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(5);
            card.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                // Both checks are needed because after a successful Save _editing still points at
                // the saved object, and only _showForm being false keeps the form hidden.
                if (_showForm && _editing is not null)
                    BuildForm(content, _editing);

                BuildSearch(content);
                BuildTable(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder, PatientGeolocationDto editing)
    {
        // Gets the DTO being edited as its Key and no child content. Add and Edit each assign a
        // different _editing object, so each hands it a different value.
        builder.OpenComponent<RevealOnChange>(7);
        builder.AddAttribute(8, "Key", editing);
        builder.AddAttribute(9, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(11);
        builder.AddAttribute(12, "Class", "pa-4 mb-4");
        builder.AddAttribute(13, "Elevation", 2);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(15);
            paper.AddAttribute(16, "ChildContent", (RenderFragment)(grid =>
            {
                // Grid items are spaced at least four sequence numbers apart (17, then 30, 40 …)
                // because AddGridItem uses the given number and the next three.
                AddGridItem(grid, 17, 12, 6, field =>
                {
                    // The patient ID is bound as a Guid. ValueChanged writes each accepted value
                    // straight into editing.PatientId.
                    field.OpenComponent<MudTextField<Guid>>(0);
                    field.AddAttribute(1, "AutoFocus", true);
                    field.AddAttribute(2, "Variant", Variant.Outlined);
                    field.AddAttribute(3, "Label", L["PatientId"].Value);
                    field.AddAttribute(4, "Required", true);
                    field.AddAttribute(5, "RequiredError", L["Required"].Value);
                    field.AddAttribute(6, "Value", editing.PatientId);
                    field.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => editing.PatientId = value));
                    field.CloseComponent();
                });
                AddGridItem(grid, 30, 12, 6, field => AddTextField(field, "Address", editing.FormattedAddress, value => editing.FormattedAddress = value));
                // The type argument is given as double? to match the nullable DTO properties. The
                // search fields below pass plain doubles and infer double.
                AddGridItem(grid, 40, 12, 4, field => AddNumericField<double?>(field, "Latitude", editing.Latitude, value => editing.Latitude = value));
                AddGridItem(grid, 50, 12, 4, field => AddNumericField<double?>(field, "Longitude", editing.Longitude, value => editing.Longitude = value));
                AddGridItem(grid, 60, 12, 4, field => AddTextField(field, "City", editing.City, value => editing.City = value));
                AddGridItem(grid, 70, 12, 6, field => AddTextField(field, "Country", editing.Country, value => editing.Country = value));
                AddGridItem(grid, 80, 12, 6, field => AddTextField(field, "Region", editing.Region, value => editing.Region = value));
                AddGridItem(grid, 90, 12, null, buttons =>
                {
                    buttons.OpenComponent<MudButton>(0);
                    buttons.AddAttribute(1, "Variant", Variant.Filled);
                    buttons.AddAttribute(2, "Color", Color.Primary);
                    buttons.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    buttons.AddAttribute(4, "Class", "me-2");
                    buttons.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
                    buttons.CloseComponent();

                    buttons.OpenComponent<MudButton>(6);
                    buttons.AddAttribute(7, "Variant", Variant.Text);
                    buttons.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttons.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
                    buttons.CloseComponent();
                });
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearch(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(106);
        builder.AddAttribute(107, "Class", "pa-4 mb-4");
        builder.AddAttribute(108, "Elevation", 1);
        builder.AddAttribute(109, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(110);
            paper.AddAttribute(111, "Typo", Typo.subtitle1);
            paper.AddAttribute(112, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["RadiusSearch"].Value)));
            paper.CloseComponent();

            paper.OpenComponent<MudGrid>(115);
            paper.AddAttribute(116, "ChildContent", (RenderFragment)(grid =>
            {
                // These inputs only update the component's fields. Nothing is queried until the
                // Search button runs.
                AddGridItem(grid, 117, 6, 4, field => AddNumericField(field, "Latitude", _searchLat, value => _searchLat = value));
                AddGridItem(grid, 127, 6, 4, field => AddNumericField(field, "Longitude", _searchLng, value => _searchLng = value));
                AddGridItem(grid, 137, 6, 2, field => AddNumericField(field, "RadiusKm", _searchRadius, value => _searchRadius = value));
                AddGridItem(grid, 147, 6, 2, button =>
                {
                    button.OpenComponent<MudButton>(0);
                    button.AddAttribute(1, "Variant", Variant.Filled);
                    button.AddAttribute(2, "Color", Color.Secondary);
                    button.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
                    button.AddAttribute(4, "Class", "mt-4");
                    button.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Search"].Value)));
                    button.CloseComponent();
                });
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<PatientGeolocationDto>>(159);
        builder.AddAttribute(160, "Items", (IEnumerable<PatientGeolocationDto>)_items);
        builder.AddAttribute(161, "Loading", _isLoading);
        builder.AddAttribute(162, "ShowSearch", false);
        builder.AddAttribute(163, "CountLabel", L["PatientGeolocation"].Value);
        builder.AddAttribute(164, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddAttribute(165, "EmptyIcon", Icons.Material.Outlined.LocationOn);
        builder.AddAttribute(166, "PageSizeOptions", new[] { 10, 25, 50 });
        // The same Add button appears in the toolbar and, at 242, as the empty-state action.
        builder.AddAttribute(167, "ToolbarActions", (RenderFragment)AddButton);
        builder.AddAttribute(175, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, 176, "Patient");
            AddHeaderCell(header, 180, "Address");
            AddHeaderCell(header, 184, "Latitude");
            AddHeaderCell(header, 188, "Longitude");
            AddHeaderCell(header, 192, "Region");
            AddHeaderCell(header, 196, "Actions");
        }));
        // For each row the table calls this RenderFragment<T> with the DTO as context and gets
        // back the fragment that draws that row's cells.
        builder.AddAttribute(199, "RowTemplate", (RenderFragment<PatientGeolocationDto>)(context => row =>
        {
            AddCell(row, 200, "Patient", context.PatientName);
            AddCell(row, 205, "Address", context.FormattedAddress);
            // F6 gives six decimals using the current culture's separator, e.g. 40.4167754 becomes
            // "40.416775". A null coordinate yields null, so the cell is empty.
            AddCell(row, 210, "Latitude", context.Latitude?.ToString("F6"));
            AddCell(row, 215, "Longitude", context.Longitude?.ToString("F6"));
            AddCell(row, 220, "Region", context.Region);

            row.OpenComponent<MudTd>(225);
            row.AddAttribute(226, "DataLabel", L["Actions"].Value);
            row.AddAttribute(227, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudIconButton>(0);
                actions.AddAttribute(1, "aria-label", L["Edit"]);
                actions.AddAttribute(2, "title", L["Edit"]);
                actions.AddAttribute(3, "Icon", Icons.Material.Filled.Edit);
                actions.AddAttribute(4, "Size", Size.Small);
                // Edit receives the row object itself. Delete receives only the Id and looks the
                // row up again.
                actions.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                actions.CloseComponent();

                actions.OpenComponent<MudIconButton>(6);
                actions.AddAttribute(7, "aria-label", L["Delete"]);
                actions.AddAttribute(8, "title", L["Delete"]);
                actions.AddAttribute(9, "Icon", Icons.Material.Filled.Delete);
                actions.AddAttribute(10, "Size", Size.Small);
                actions.AddAttribute(11, "Color", Color.Error);
                actions.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                actions.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddAttribute(242, "EmptyAction", (RenderFragment)AddButton);
        builder.CloseComponent();
    }

    private void AddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", Color.Primary);
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddAttribute(4, "StartIcon", Icons.Material.Filled.Add);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a MudItem spanning xs of the grid's columns, plus an sm width from the small
    /// breakpoint when one is given. It uses sequence through sequence+3; a null sm skips
    /// sequence+2, and the diff accepts that gap.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, int xs, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddAttribute(sequence + 1, "xs", xs);
        if (sm.HasValue)
            builder.AddAttribute(sequence + 2, "sm", sm.Value);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// The label is a resource key localized here. Numbering starts at 0 because each call is the
    /// sole content of its own grid item fragment.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, string label, string? value, Action<string> setter)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Variant", Variant.Outlined);
        builder.AddAttribute(2, "Label", L[label].Value);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by the nullable form fields and the plain double search fields. T follows the value
    /// passed, and the setter writes back into the DTO or component field.
    /// </summary>
    private void AddNumericField<T>(RenderTreeBuilder builder, string label, T value, Action<T> setter)
    {
        builder.OpenComponent<MudNumericField<T>>(0);
        builder.AddAttribute(1, "Variant", Variant.Outlined);
        builder.AddAttribute(2, "Label", L[label].Value);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence and sequence+1, which is why the header calls step by 4.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[key].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+2, which is why the row calls step by 5. The value is
    /// captured by the child fragment and rendered as text.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string key, string? value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddAttribute(sequence + 1, "DataLabel", L[key].Value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync() => await Load();

    /// <summary>
    /// Fetches all geolocations and replaces _items. On an invalid or null response the previous
    /// list stays. Blazor re-renders when the awaited call yields, so the table shows its loading
    /// state in between.
    /// </summary>
    private async Task Load()
    {
        _isLoading = true;

        var result = await Service.GetGeolocationsAsync();

        if (result.Valid && result.Response is not null)
            _items = result.Response.ToList();

        _isLoading = false;
    }

    private async Task Search()
    {
        _isLoading = true;

        // The three values go to the service as typed. Until the user edits them, the query uses
        // radius 10 around latitude 0, longitude 0. Results stay in _items until the next Load,
        // which Save and Delete also trigger.
        var result = await Service.GetPatientsWithinRadiusAsync(_searchLat, _searchLng, _searchRadius);

        if (result.Valid && result.Response is not null)
            _items = result.Response.ToList();

        _isLoading = false;
    }

    /// <summary>
    /// Cancel first reverts and closes any edit in progress, then a blank DTO is bound. Since
    /// _original stays null, cancelling a new record simply discards it.
    /// </summary>
    private void Add() { Cancel(); _editing = new PatientGeolocationDto(); _showForm = true; }
    /// <summary>
    /// The form is bound to the row object itself, so typed values show in the table at once,
    /// before Save. Only Load replaces the list with server data. Cancel puts the original values back.
    /// </summary>
    private void Edit(PatientGeolocationDto item)
    {
        // Restores whatever row is open, including this one. Clicking Edit on the open row
        // therefore restarts it from the values captured when it was first opened.
        Cancel();
        _editing = item;
        // Copies only the seven fields the form binds, because those are the only ones Cancel must
        // put back.
        _original = new PatientGeolocationDto
        {
            PatientId = item.PatientId,
            FormattedAddress = item.FormattedAddress,
            Latitude = item.Latitude,
            Longitude = item.Longitude,
            City = item.City,
            Country = item.Country,
            Region = item.Region
        };
        _showForm = true;
    }
    /// <summary>
    /// Writes the snapshot back onto the row object. The table renders that same object, so the
    /// restore shows at the next render. With no snapshot (a new record, or after Save) it only
    /// closes the form.
    /// </summary>
    private void Cancel()
    {
        if (_editing is not null && _original is not null)
        {
            _editing.PatientId = _original.PatientId;
            _editing.FormattedAddress = _original.FormattedAddress;
            _editing.Latitude = _original.Latitude;
            _editing.Longitude = _original.Longitude;
            _editing.City = _original.City;
            _editing.Country = _original.Country;
            _editing.Region = _original.Region;
        }
        _showForm = false; _editing = null; _original = null;
    }

    private async Task Save()
    {
        // Guards against Save running when no form is bound.
        if (_editing is null) return;
        // For an edit, this sends the row object from _items itself, with the typed values already
        // applied.
        var result = await Service.UpsertGeolocationAsync(_editing);

        // On failure the form stays open with the typed values, so the user can correct them and
        // retry.
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            // Clearing the snapshot stops a later Cancel from overwriting the saved values. Load
            // then replaces _items with fresh objects from the server.
            _original = null;
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // The lookup only supplies the address shown in the confirmation. If no row matches, null
        // is passed.
        var item = _items.FirstOrDefault(x => x.Id == id);
        // If the user declines, the method returns before the service is called.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item?.FormattedAddress)) return;
        var result = await Service.DeleteGeolocationAsync(id);

        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            // Reloads the full list, which also replaces any radius search results on screen.
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
