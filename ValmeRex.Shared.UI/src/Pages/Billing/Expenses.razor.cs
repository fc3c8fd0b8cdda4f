/*
 * Renders an authorized expenses page with two tabs, one for expenses and one for expense
 * categories, each with an inline add form above a data table, built entirely through
 * RenderTreeBuilder calls. Data comes from IExpenseService: LoadAll fetches categories and then
 * expenses, while a date filter change refetches only expenses. An add button puts a fresh DTO in
 * _editExpense or _editCategory and raises the matching show flag. The form fields write straight
 * into that DTO, and the save handler sends the same object to the service, hides the form and
 * reloads. Deletes ask for confirmation first, and every service outcome is reported through a
 * snackbar.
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

namespace ValmeRex.Shared.UI.Pages.Billing
{

    /// <summary>
    /// The route attribute registers the component at /expenses without a markup file; Authorize
    /// only takes effect when the app routes through an authorization-aware route view.
    /// </summary>
    [Authorize]
    [Route("/expenses")]
    public class Expenses : ComponentBase
    {
        /// <summary>
        /// Inline SVG markup passed as icon values: the filled forms label the tabs, the outlined
        /// forms are the empty-state icons of the two tables, and the last two are used by the add
        /// and delete buttons.
        /// </summary>
        private const string ReceiptIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>";
        private const string ReceiptOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19.5 3.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5zM19 19.09H5V4.91h14v14.18zM6 15h12v2H6zm0-4h12v2H6zm0-4h12v2H6z\"/>";
        private const string CategoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";
        private const string CategoryOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11L12 2zm0 3.84L13.93 9h-3.87L12 5.84zM17.5 13c-2.49 0-4.5 2.01-4.5 4.5s2.01 4.5 4.5 4.5 4.5-2.01 4.5-4.5-2.01-4.5-4.5-4.5zm0 7c-1.38 0-2.5-1.12-2.5-2.5s1.12-2.5 2.5-2.5 2.5 1.12 2.5 2.5-1.12 2.5-2.5 2.5zM3 21.5h8v-8H3v8zm2-6h4v4H5v-4z\"/>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Set by the DI container before any lifecycle method runs, so null! only silences the
        /// compiler for the constructor gap.
        /// </summary>
        [Inject] private CurrencyFormatter Money { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IExpenseService ExpenseService { get; set; } = null!;

        /// <summary>
        /// Both lists start empty so a render before loading finishes has something to enumerate;
        /// loads replace them with new lists rather than changing them in place.
        /// </summary>
        private List<ExpenseDto> _expenses = new();
        private List<ExpenseCategoryDto> _categories = new();
        /// <summary>
        /// Starts true so the first render, which happens while OnInitializedAsync is still
        /// awaiting, shows both tables in their loading state.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Each flag works with its edit DTO below: a form renders only when its flag is set and
        /// its DTO is non-null, and cancel clears only the flag.
        /// </summary>
        private bool _showExpenseForm;
        private bool _showCatForm;
        private ExpenseCreateDto? _editExpense;
        private ExpenseCategoryDto? _editCategory;
        /// <summary>
        /// Null until the user picks a date; the values go unchanged to GetExpensesAsync.
        /// </summary>
        private DateTime? _fromDate;
        private DateTime? _toDate;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// each nested RenderFragment lambda writes through its own builder, so numbering restarts
        /// at 0 inside it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", L["Expenses"].Value);
            builder.AddComponentParameter(2, "Subtitle", L["ExpensesSubtitle"].Value);
            builder.AddComponentParameter(3, "Eyebrow", L["Operations"].Value);
            builder.CloseComponent();

            builder.OpenComponent<MudTabs>(4);
            builder.AddComponentParameter(5, "Elevation", 0);
            builder.AddComponentParameter(6, "Rounded", true);
            builder.AddComponentParameter(7, "ApplyEffectsToContainer", true);
            builder.AddComponentParameter(8, "TabPanelsClass", "reports-tab-panel");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(0);
                tabs.AddComponentParameter(1, "Text", L["Expenses"].Value);
                tabs.AddComponentParameter(2, "Icon", ReceiptIcon);
                // The method group becomes a RenderFragment, so the tab body is rebuilt from
                // current state on every render of the tabs.
                tabs.AddAttribute(3, "ChildContent", (RenderFragment)RenderExpensesTab);
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(4);
                tabs.AddComponentParameter(5, "Text", L["Categories"].Value);
                tabs.AddComponentParameter(6, "Icon", CategoryIcon);
                tabs.AddAttribute(7, "ChildContent", (RenderFragment)RenderCategoriesTab);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderExpensesTab(RenderTreeBuilder builder)
        {
            // Copies the field into a local so every lambda below captures this one DTO; the
            // setters change the same object SaveExpense later sends, because it is the instance
            // _editExpense still refers to.
            var expense = _editExpense;
            if (_showExpenseForm && expense is not null)
            {
                // The key is the DTO instance itself, and AddExpense creates a new object each
                // time, so the key differs whenever the form is opened afresh.
                builder.OpenComponent<RevealOnChange>(0);
                builder.AddComponentParameter(1, "Key", expense);
                builder.AddComponentParameter(2, "WhenShown", true);
                builder.CloseComponent();

                builder.OpenComponent<MudPaper>(3);
                builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
                builder.AddComponentParameter(5, "Elevation", 2);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudGrid>(0);
                    paper.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Four items of 3 columns each fill the 12-column grid in one row from the
                        // sm breakpoint up; below it each item spans all 12 and the fields stack.
                        RenderGridItem(grid, 0, 3, field =>
                            RenderTextField(field, 0, "Description", expense.Description, v => expense.Description = v, true));

                        RenderGridItem(grid, 1, 3, field =>
                        {
                            // Min keeps the field from going below zero, and F2 shows two
                            // decimals, so an amount of 12.5 displays as 12.50.
                            field.OpenComponent<MudNumericField<decimal>>(0);
                            field.AddComponentParameter(1, "Variant", Variant.Outlined);
                            field.AddComponentParameter(2, "Label", L["Amount"].Value);
                            field.AddComponentParameter(3, "Min", 0m);
                            field.AddComponentParameter(4, "Format", "F2");
                            field.AddComponentParameter(5, "Value", expense.Amount);
                            field.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => expense.Amount = v));
                            field.CloseComponent();
                        });

                        RenderGridItem(grid, 2, 3, field =>
                        {
                            // Options are built from _categories at render time and carry the
                            // category Guid as their value; with no categories loaded the select
                            // has no options.
                            field.OpenComponent<MudSelect<Guid>>(0);
                            field.AddComponentParameter(1, "Variant", Variant.Outlined);
                            field.AddComponentParameter(2, "Label", L["Category"].Value);
                            field.AddComponentParameter(3, "Value", expense.CategoryId);
                            field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid>(this, v => expense.CategoryId = v));
                            field.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                            {
                                foreach (var cat in _categories)
                                {
                                    options.OpenComponent<MudSelectItem<Guid>>(0);
                                    options.AddComponentParameter(1, "Value", cat.Id);
                                    options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, cat.Name)));
                                    options.CloseComponent();
                                }
                            }));
                            field.CloseComponent();
                        });

                        // Passing false leaves the reference field optional and without autofocus.
                        RenderGridItem(grid, 3, 3, field =>
                            RenderTextField(field, 0, "Reference", expense.ReferenceNumber, v => expense.ReferenceNumber = v, false));
                    }));
                    paper.CloseComponent();

                    // Cancel only lowers the show flag, leaving the DTO in place; Save runs
                    // SaveExpense.
                    RenderFormButtons(paper, 2, () => _showExpenseForm = false, SaveExpense);
                }));
                builder.CloseComponent();
            }

            // The table starts at sequence 7, after the form's 0 to 6, so its frames keep stable
            // numbers whether or not the form branch was emitted.
            builder.OpenComponent<DataTable<ExpenseDto>>(7);
            builder.AddComponentParameter(8, "Items", (IEnumerable<ExpenseDto>)_expenses);
            builder.AddComponentParameter(9, "Loading", _isLoading);
            builder.AddComponentParameter(10, "ShowSearch", false);
            builder.AddComponentParameter(11, "CountLabel", L["Expenses"].Value);
            builder.AddComponentParameter(12, "EmptyTitle", L["NoExpensesFound"].Value);
            builder.AddComponentParameter(13, "EmptyIcon", ReceiptOutlinedIcon);
            builder.AddAttribute(14, "Filters", (RenderFragment)(filters =>
            {
                // Each picker pairs its new value with the other filter's current value, so
                // changing From keeps the chosen To and the other way round.
                RenderDatePicker(filters, 0, "From", _fromDate, d => OnDatesChanged(d, _toDate));
                RenderDatePicker(filters, 1, "To", _toDate, d => OnDatesChanged(_fromDate, d));
            }));
            builder.AddAttribute(15, "ToolbarActions", (RenderFragment)(actions => RenderAddButton(actions, 0, AddExpense)));
            builder.AddAttribute(16, "HeaderContent", (RenderFragment)(header =>
                RenderHeaderCells(header, 0, "Date", "Description", "Category", "Amount", "Status", "Actions")));
            // Called once per expense; each row gets the item and returns the fragment for its
            // cells.
            builder.AddAttribute(17, "RowTemplate", (RenderFragment<ExpenseDto>)(item => row =>
            {
                // The custom format puts day before month; in .NET the slash is replaced by the
                // current culture's date separator.
                RenderCell(row, 0, "Date", cell => cell.AddContent(0, item.ExpenseDate.ToString("dd/MM/yyyy")));
                RenderCell(row, 1, "Description", cell => cell.AddContent(0, item.Description));
                RenderCell(row, 2, "Category", cell => cell.AddContent(0, item.CategoryName));
                RenderCell(row, 3, "Amount", cell => cell.AddContent(0, Money.Format(item.Amount)));
                RenderCell(row, 4, "Status", cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    // The two branches use different sequence numbers, 1 and 2 against 3 and 4, as
                    // Blazor expects for frames that come from different source positions.
                    if (item.IsApproved)
                    {
                        cell.AddComponentParameter(1, "Tone", StatusTone.Success);
                        cell.AddComponentParameter(2, "Label", L["Approved"].Value);
                    }
                    else
                    {
                        cell.AddComponentParameter(3, "Tone", StatusTone.Warning);
                        cell.AddComponentParameter(4, "Label", L["Pending"].Value);
                    }
                    cell.CloseComponent();
                });
                // The lambda captures this row's item, so each delete button targets its own
                // expense.
                RenderCell(row, 5, "Actions", cell => RenderDeleteButton(cell, 0, () => DeleteExpense(item)));
            }));
            // The empty state offers the same add action as the toolbar.
            builder.AddAttribute(18, "EmptyAction", (RenderFragment)(empty => RenderAddButton(empty, 0, AddExpense)));
            builder.CloseComponent();
        }

        private void RenderCategoriesTab(RenderTreeBuilder builder)
        {
            // Same capture as the expense form: the field setters change the DTO SaveCategory
            // later sends.
            var category = _editCategory;
            if (_showCatForm && category is not null)
            {
                builder.OpenComponent<RevealOnChange>(0);
                builder.AddComponentParameter(1, "Key", category);
                builder.AddComponentParameter(2, "WhenShown", true);
                builder.CloseComponent();

                builder.OpenComponent<MudPaper>(3);
                builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
                builder.AddComponentParameter(5, "Elevation", 2);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudGrid>(0);
                    paper.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Two items of 6 columns each fill one 12-column row from sm up.
                        RenderGridItem(grid, 0, 6, field =>
                            RenderTextField(field, 0, "Name", category.Name, v => category.Name = v, true));
                        RenderGridItem(grid, 1, 6, field =>
                            RenderTextField(field, 0, "Description", category.Description, v => category.Description = v, false));
                    }));
                    paper.CloseComponent();

                    // Cancel only hides the form; Save runs SaveCategory, which also checks the
                    // name.
                    RenderFormButtons(paper, 2, () => _showCatForm = false, SaveCategory);
                }));
                builder.CloseComponent();
            }

            // Starts at 7 for the same reason as the expense table, keeping sequences stable
            // whether the form is shown or not.
            builder.OpenComponent<DataTable<ExpenseCategoryDto>>(7);
            builder.AddComponentParameter(8, "Items", (IEnumerable<ExpenseCategoryDto>)_categories);
            builder.AddComponentParameter(9, "Loading", _isLoading);
            builder.AddComponentParameter(10, "ShowSearch", false);
            builder.AddComponentParameter(11, "CountLabel", L["Categories"].Value);
            builder.AddComponentParameter(12, "EmptyTitle", L["NoCategoriesFound"].Value);
            builder.AddComponentParameter(13, "EmptyIcon", CategoryOutlinedIcon);
            // No Filters fragment is supplied, so the category table has no date pickers.
            builder.AddAttribute(14, "ToolbarActions", (RenderFragment)(actions => RenderAddButton(actions, 0, AddCategory)));
            builder.AddAttribute(15, "HeaderContent", (RenderFragment)(header =>
                RenderHeaderCells(header, 0, "Name", "Description", "Actions")));
            builder.AddAttribute(16, "RowTemplate", (RenderFragment<ExpenseCategoryDto>)(item => row =>
            {
                RenderCell(row, 0, "Name", cell => cell.AddContent(0, item.Name));
                RenderCell(row, 1, "Description", cell => cell.AddContent(0, item.Description));
                RenderCell(row, 2, "Actions", cell => RenderDeleteButton(cell, 0, () => DeleteCategory(item)));
            }));
            builder.AddAttribute(17, "EmptyAction", (RenderFragment)(empty => RenderAddButton(empty, 0, AddCategory)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The key is looked up when the fragment renders, not when it is created, so the text
        /// follows the localizer at render time.
        /// </summary>
        private RenderFragment LocalizedText(string key) => builder => builder.AddContent(0, L[key].Value);

        /// <summary>
        /// OpenRegion gives the helper its own sequence space, so the caller passes only a position
        /// index and the inner numbers 0 to 3 cannot collide with sibling calls. xs 12 makes each
        /// item full width on the smallest screens.
        /// </summary>
        private void RenderGridItem(RenderTreeBuilder builder, int sequence, int smallColumns, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "sm", smallColumns);
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// One flag controls both autofocus and the required check with its localized message. When
        /// it is false, sequences 1, 4 and 5 are skipped; gaps are allowed because sequence numbers
        /// only need to increase.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string labelKey, string? value, Action<string> setter, bool autoFocusAndRequired)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            if (autoFocusAndRequired)
            {
                builder.AddComponentParameter(1, "AutoFocus", true);
            }
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Label", L[labelKey].Value);
            if (autoFocusAndRequired)
            {
                builder.AddComponentParameter(4, "Required", true);
                builder.AddComponentParameter(5, "RequiredError", L["Required"].Value);
            }
            builder.AddComponentParameter(6, "Value", value);
            // Edits flow only through the setter, which writes into the captured DTO; the Value
            // shown on the next render is read back from that DTO.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Both handlers go through EventCallback with this component as receiver, so the page
        /// re-renders after cancel, and after save once its returned Task completes.
        /// </summary>
        private void RenderFormButtons(RenderTreeBuilder builder, int sequence, Action onCancel, Func<Task> onSave)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-end mt-4");

            builder.OpenComponent<MudButton>(2);
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
            builder.AddComponentParameter(5, "Class", "me-2");
            builder.AddAttribute(6, "ChildContent", LocalizedText("Cancel"));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(7);
            builder.AddComponentParameter(8, "Variant", Variant.Filled);
            builder.AddComponentParameter(9, "Color", Color.Primary);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onSave));
            builder.AddAttribute(11, "ChildContent", LocalizedText("Save"));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The date is bound one way: the picker shows the value passed in, and a change reaches
        /// state only if onChanged stores it; otherwise the next render puts the old value back.
        /// </summary>
        private void RenderDatePicker(RenderTreeBuilder builder, int sequence, string labelKey, DateTime? date, Func<DateTime?, Task> onChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudDatePicker>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "Margin", Margin.Dense);
            builder.AddComponentParameter(3, "Date", date);
            builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, onChanged));
            builder.AddComponentParameter(5, "Label", L[labelKey].Value);
            builder.AddComponentParameter(6, "Style", "max-width: 180px");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Used for both the toolbar and the empty-state action of each table; the click handler is
        /// synchronous and the component re-renders after it returns.
        /// </summary>
        private void RenderAddButton(RenderTreeBuilder builder, int sequence, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "StartIcon", AddIcon);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", LocalizedText("Add"));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every header cell in the loop reuses sequence 0, the usual pattern for frames emitted in
        /// a loop, and the region keeps them apart from the caller's numbers. The expense table
        /// passes six keys and gets six MudTh cells.
        /// </summary>
        private void RenderHeaderCells(RenderTreeBuilder builder, int sequence, params string[] labelKeys)
        {
            builder.OpenRegion(sequence);
            foreach (var key in labelKeys)
            {
                builder.OpenComponent<MudTh>(0);
                builder.AddAttribute(1, "ChildContent", LocalizedText(key));
                builder.CloseComponent();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// DataLabel gives each cell its column's localized name alongside the cell content.
        /// </summary>
        private void RenderCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// onClick returns a Task, so the EventCallback awaits the whole confirm and delete
        /// sequence before the re-render that follows.
        /// </summary>
        private void RenderDeleteButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "aria-label", L["Delete"]);
            builder.AddComponentParameter(2, "title", L["Delete"]);
            builder.AddComponentParameter(3, "Icon", DeleteIcon);
            builder.AddComponentParameter(4, "Size", Size.Small);
            builder.AddComponentParameter(5, "Color", Color.Error);
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs once per component instance; the first render has already shown the loading state
        /// by the time this call yields.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAll();
        }

        private async Task LoadAll()
        {
            // Set again here because category save and delete call LoadAll on a page that has
            // already loaded.
            _isLoading = true;
            try
            {
                // Categories are fetched before expenses. If the result is invalid or has no
                // response, the previous list stays as it was and nothing is reported.
                var catResult = await ExpenseService.GetCategoriesAsync();
                if (catResult.Valid && catResult.Response is not null)
                    _categories = catResult.Response.ToList();

                await LoadExpenses();
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Stores both bounds before reloading so LoadExpenses reads the new pair; this path does
        /// not touch the loading flag.
        /// </summary>
        private async Task OnDatesChanged(DateTime? from, DateTime? to)
        {
            _fromDate = from;
            _toDate = to;
            await LoadExpenses();
        }

        /// <summary>
        /// Follows the same rule as the category load: a failed or empty result keeps the current
        /// list without a message.
        /// </summary>
        private async Task LoadExpenses()
        {
            var result = await ExpenseService.GetExpensesAsync(_fromDate, _toDate);
            if (result.Valid && result.Response is not null)
                _expenses = result.Response.ToList();
        }

        /// <summary>
        /// A new DTO replaces any unsaved one, so input left in a cancelled form is discarded when
        /// Add is pressed again.
        /// </summary>
        private void AddExpense()
        {
            _editExpense = new ExpenseCreateDto();
            _showExpenseForm = true;
        }

        private void AddCategory()
        {
            _editCategory = new ExpenseCategoryDto();
            _showCatForm = true;
        }

        /// <summary>
        /// Only the null check runs here; whether the data is acceptable is decided by the service
        /// result. On failure the form stays open with the user's input kept.
        /// </summary>
        private async Task SaveExpense()
        {
            if (_editExpense is null) return;

            var result = await ExpenseService.CreateExpenseAsync(_editExpense);
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showExpenseForm = false;
                await LoadExpenses();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task DeleteExpense(ExpenseDto item)
        {
            // Proceeds only when the confirmation returns true; the dialog is given the item's
            // Title as the name to show.
            var confirm = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Title);
            if (!confirm) return;

            var result = await ExpenseService.DeleteExpenseAsync(item.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                // Only expenses are reloaded, since deleting an expense leaves the categories
                // unchanged.
                await LoadExpenses();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task SaveCategory()
        {
            // A null DTO or a blank or whitespace name returns silently, with no snackbar; the
            // name field is also marked required in the form.
            if (_editCategory is null || string.IsNullOrWhiteSpace(_editCategory.Name)) return;

            var result = await ExpenseService.CreateCategoryAsync(_editCategory);
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showCatForm = false;
                // Calls LoadAll rather than LoadExpenses, so the category table and the expense
                // form's category select both pick up the new entry, with both tables showing
                // their loading state meanwhile.
                await LoadAll();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }

        private async Task DeleteCategory(ExpenseCategoryDto item)
        {
            // The dialog is given the category's Name; a false result ends the method before any
            // service call.
            var confirm = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, item.Name);
            if (!confirm) return;

            var result = await ExpenseService.DeleteCategoryAsync(item.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                // Reloading everything refreshes the category list and also the expense rows,
                // whose CategoryName comes from the service.
                await LoadAll();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }
}
