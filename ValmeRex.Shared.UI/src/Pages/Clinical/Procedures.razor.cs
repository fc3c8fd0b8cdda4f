/*
 * Shows a patient's procedure records in a table that stays empty until the user types a patient
 * GUID into its search box. Each search change goes to OnProceduresSearchChanged, which parses the
 * term, asks IProcedureService for that patient's procedures and replaces _items. BuildRenderTree
 * then hands _items, the loading flag and the current term to DataTable. Each row has a print
 * button, which navigates to a print route, and a delete button, which asks for confirmation,
 * calls the service and drops the row from _items on success.
 */
#pragma warning disable 1591

namespace ValmeRex.Shared.UI.Pages.Clinical
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using MudBlazor;
    using ValmeRex.Services;
    using ValmeRex.Services.DTOs;
    using ValmeRex.Services.Interfaces;
    using ValmeRex.Shared.UI.Components;
    using ValmeRex.Shared.UI.Components.Primitives;
    using ValmeRex.Shared.UI.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    [Authorize]
    [Route("/procedures")]
    public class Procedures : ComponentBase
    {
        /// <summary>
        /// Raw SVG inner markup used as icon content. DataTable gets this one for its empty state,
        /// and the row buttons use the two below.
        /// </summary>
        private const string EmptyIconSvg = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M20,20H4V8h16V20z\"/><polygon points=\"13,10 11,10 11,13 8,13 8,15 11,15 11,18 13,18 13,15 16,15 16,13 13,13\"/></g></g>";
        private const string PrintIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
        private const string DeleteIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Gets or sets the L.
        /// </summary>
        /// <value>The L.</value>
        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = default!;

        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IProcedureService ProcedureService { get; set; } = default!;
        /// <summary>
        /// _items starts empty, so the table shows its empty state until a search succeeds. A
        /// successful search replaces the whole list, while Delete removes entries from it in
        /// place.
        /// </summary>
        private List<ProcedureRecordDto> _items = [];
        private bool _isLoading;
        private string _patientSearch = "";

        /// <summary>
        /// The integer sequence numbers are the keys Blazor uses to match frames between renders.
        /// Each call site needs its own fixed, unused number, so a new frame gets a fresh number
        /// and the existing ones are not renumbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", (string)L["Procedures"]);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n\r\n");
            builder.OpenComponent<DataTable<ProcedureRecordDto>>(3);
            builder.AddComponentParameter(4, "Items", (IEnumerable<ProcedureRecordDto>)_items);
            builder.AddComponentParameter(5, "Loading", _isLoading);
            builder.AddComponentParameter(6, "SearchTerm", _patientSearch);
            // Because the callback is created with this as receiver, Blazor re-renders the page
            // when the async handler first yields and again when it finishes. That first render is
            // what shows the loading state during the service call.
            builder.AddComponentParameter(7, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnProceduresSearchChanged));
            builder.AddComponentParameter(8, "SearchPlaceholder", (string)L["PatientId"]);
            builder.AddComponentParameter(9, "CountLabel", (string)L["Procedures"]);
            builder.AddComponentParameter(10, "EmptyTitle", (string)L["NoDataAvailable"]);
            builder.AddComponentParameter(11, "EmptyIcon", EmptyIconSvg);
            builder.AddComponentParameter(12, "PageSizeOptions", new[] { 10, 25, 50 });
            // The header cells must stay in the same order as the cells in RowTemplate below, or
            // the column titles will not line up with the data.
            builder.AddAttribute(13, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(14);
                header.AddAttribute(15, "ChildContent", (RenderFragment)(cell => cell.AddContent(16, (string)L["Patient"])));
                header.CloseComponent();
                header.AddMarkupContent(17, "\r\n        ");
                header.OpenComponent<MudTh>(18);
                header.AddAttribute(19, "ChildContent", (RenderFragment)(cell => cell.AddContent(20, (string)L["ProcedureName"])));
                header.CloseComponent();
                header.AddMarkupContent(21, "\r\n        ");
                header.OpenComponent<MudTh>(22);
                header.AddAttribute(23, "ChildContent", (RenderFragment)(cell => cell.AddContent(24, (string)L["ProcedureCode"])));
                header.CloseComponent();
                header.AddMarkupContent(25, "\r\n        ");
                header.OpenComponent<MudTh>(26);
                header.AddAttribute(27, "ChildContent", (RenderFragment)(cell => cell.AddContent(28, (string)L["Date"])));
                header.CloseComponent();
                header.AddMarkupContent(29, "\r\n        ");
                header.OpenComponent<MudTh>(30);
                header.AddAttribute(31, "ChildContent", (RenderFragment)(cell => cell.AddContent(32, (string)L["Duration"])));
                header.CloseComponent();
                header.AddMarkupContent(33, "\r\n        ");
                header.OpenComponent<MudTh>(34);
                header.AddAttribute(35, "ChildContent", (RenderFragment)(cell => cell.AddContent(36, (string)L["Actions"])));
                header.CloseComponent();
            }));
            // context is the record for the row being rendered. The lambdas below capture it, so
            // each row's buttons act on that row's Id.
            builder.AddAttribute(37, "RowTemplate", (RenderFragment<ProcedureRecordDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(38);
                row.AddComponentParameter(39, "DataLabel", (string)L["Patient"]);
                row.AddAttribute(40, "ChildContent", (RenderFragment)(cell => cell.AddContent(41, context.PatientName)));
                row.CloseComponent();
                row.AddMarkupContent(42, "\r\n        ");
                row.OpenComponent<MudTd>(43);
                row.AddComponentParameter(44, "DataLabel", (string)L["ProcedureName"]);
                row.AddAttribute(45, "ChildContent", (RenderFragment)(cell => cell.AddContent(46, context.ProcedureName)));
                row.CloseComponent();
                row.AddMarkupContent(47, "\r\n        ");
                row.OpenComponent<MudTd>(48);
                row.AddComponentParameter(49, "DataLabel", (string)L["ProcedureCode"]);
                row.AddAttribute(50, "ChildContent", (RenderFragment)(cell => cell.AddContent(51, context.ProcedureCode)));
                row.CloseComponent();
                row.AddMarkupContent(52, "\r\n        ");
                row.OpenComponent<MudTd>(53);
                row.AddComponentParameter(54, "DataLabel", (string)L["Date"]);
                // ToShortDateString formats the date with the current culture's short date
                // pattern, so the text differs between locales.
                row.AddAttribute(55, "ChildContent", (RenderFragment)(cell => cell.AddContent(56, context.ScheduledDate.ToShortDateString())));
                row.CloseComponent();
                row.AddMarkupContent(57, "\r\n        ");
                row.OpenComponent<MudTd>(58);
                row.AddComponentParameter(59, "DataLabel", (string)L["Duration"]);
                row.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
                {
                    // The minutes value, a space and the localized MinUnit text are written as
                    // three separate content frames. For example, 45 renders as "45" followed by
                    // the unit text.
                    cell.AddContent(61, (object)context.EstimatedDurationMinutes);
                    cell.AddContent(62, " ");
                    cell.AddContent(63, (string)L["MinUnit"]);
                }));
                row.CloseComponent();
                row.AddMarkupContent(64, "\r\n        ");
                row.OpenComponent<MudTd>(65);
                row.AddComponentParameter(66, "DataLabel", (string)L["Actions"]);
                row.AddAttribute(67, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(68);
                    cell.AddComponentParameter(69, "Icon", PrintIconSvg);
                    cell.AddComponentParameter(70, "Size", Size.Small);
                    cell.AddComponentParameter(71, "Color", Color.Primary);
                    // The delegate closes over this row's context, so clicking Print on the third
                    // row passes the third record's Id.
                    cell.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Print(context.Id)));
                    cell.AddComponentParameter(73, "aria-label", L["Print"]);
                    cell.AddComponentParameter(74, "title", L["Print"]);
                    cell.CloseComponent();
                    cell.AddMarkupContent(75, "\r\n            ");
                    cell.OpenComponent<MudIconButton>(76);
                    cell.AddComponentParameter(77, "Icon", DeleteIconSvg);
                    cell.AddComponentParameter(78, "Size", Size.Small);
                    cell.AddComponentParameter(79, "Color", Color.Error);
                    cell.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    cell.AddComponentParameter(81, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(82, "title", L["Delete"]);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The search box feeds this method, and only a term that parses as a GUID triggers a load.
        /// </summary>
        private async Task OnProceduresSearchChanged(string term)
        {
            // The term is stored before it is checked, so the box keeps showing what the user
            // typed even when it is rejected.
            _patientSearch = term;
            // An empty or partial term fails the parse, shows the warning and returns with the
            // previous results still in _items.
            if (!Guid.TryParse(_patientSearch, out var id))
            {
                Snackbar.Add(L["InvalidPatientId"], Severity.Warning);
                return;
            }

            // The flag is set before the await so the render at the yield point shows DataTable's
            // loading state.
            _isLoading = true;
            var result = await ProcedureService.GetPatientProceduresAsync(id);
            if (result.Valid)
            {
                // A valid result with a null Response becomes an empty list, so the table shows
                // its empty state.
                _items = result.Response?.ToList() ?? [];
            }
            else
            {
                // On failure _items is left as it was, so the previous patient's rows stay visible
                // under the new search term.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }

            _isLoading = false;
        }

        /// <summary>
        /// The constant segment is interpolated as-is, so the route is "/print/ProcedureNote/"
        /// followed by the Guid in its default hyphenated form.
        /// </summary>
        private void Print(Guid id) => Navigation.NavigateTo($"/print/{"ProcedureNote"}/{id}");

        /// <summary>
        /// Delete asks for confirmation, then calls the service, then updates the local list only
        /// if the service reports success.
        /// </summary>
        private async Task Delete(Guid id)
        {
            // If no row has this id, item is null and the confirmation receives a null procedure
            // name.
            var item = _items.FirstOrDefault(x => x.Id == id);
            // A cancelled confirmation returns before any service call, so nothing changes.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item?.ProcedureName)) return;
            var result = await ProcedureService.DeleteProcedureAsync(id);
            if (result.Valid)
            {
                // The page removes rows locally instead of searching again. RemoveAll drops every
                // entry with the id, and the EventCallback re-render then shows the shorter list.
                _items.RemoveAll(x => x.Id == id);
                Snackbar.Add(L["Deleted"], Severity.Success);
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }
}
#pragma warning restore 1591
