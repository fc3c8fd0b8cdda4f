/*
 * Renders a MudBlazor autocomplete for choosing one employee, bound two-way by ID.
 * OnInitializedAsync loads and name-sorts the whole employee list once. OnParametersSet maps the
 * incoming Value to an entry in that list. Search filters the same list in memory on each
 * keystroke. When the user picks an entry, OnSelected stores it and raises both the ID callback
 * and the full-employee callback, in that order.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Staff;

public class EmployeePicker : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IEmployeeService Employees { get; set; } = default!;

    /// <summary>The selected employee's ID (two-way).</summary>
    [Parameter] public Guid? Value { get; set; }
    [Parameter] public EventCallback<Guid?> ValueChanged { get; set; }
    [Parameter] public EventCallback<EmployeeDto?> EmployeeChanged { get; set; }
    /// <summary>Optional extra filter applied to the candidate set.</summary>
    [Parameter] public Func<EmployeeDto, bool>? Filter { get; set; }

    [Parameter] public string? Label { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Clearable { get; set; } = true;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
    [Parameter] public Margin Margin { get; set; }

    /// <summary>
    /// Loaded once at initialisation and then only read. Lookups and searches never call the
    /// service again.
    /// </summary>
    private List<EmployeeDto> _employees = [];
    /// <summary>
    /// The entry shown in the box. It is kept in step with Value by OnParametersSet and OnSelected.
    /// </summary>
    private EmployeeDto? _selected;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff frames between renders. Each
    /// call site must keep its own constant number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<EmployeeDto>>(0);
        builder.AddComponentParameter(1, "Value", _selected);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<EmployeeDto>(this, OnSelected));
        builder.AddComponentParameter(3, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<EmployeeDto>>>(Search));
        builder.AddComponentParameter(4, "ToStringFunc", new Func<EmployeeDto?, string>(e => e?.Name ?? string.Empty));
        builder.AddComponentParameter(5, "Label", Label ?? L["Employee"].Value);
        builder.AddComponentParameter(6, "HelperText", HelperText);
        builder.AddComponentParameter(7, "Placeholder", L["SearchEmployees"].Value);
        builder.AddComponentParameter(8, "Required", Required);
        builder.AddComponentParameter(9, "RequiredError", L["Required"].Value);
        builder.AddComponentParameter(10, "Disabled", Disabled);
        builder.AddComponentParameter(11, "Clearable", Clearable);
        // Clearing the text resets the value, which reaches OnSelected as null and so raises
        // ValueChanged with null.
        builder.AddComponentParameter(12, "ResetValueOnEmptyText", true);
        builder.AddComponentParameter(13, "CoerceText", false);
        builder.AddComponentParameter(14, "MaxItems", (int?)null);
        builder.AddComponentParameter(15, "Variant", Variant);
        builder.AddComponentParameter(16, "Margin", Margin);
        // Each suggestion shows the name, then a caption line with Details only when Details is
        // non-empty.
        builder.AddAttribute(17, "ItemTemplate", (RenderFragment<EmployeeDto>)(employee => item =>
        {
            item.OpenComponent<MudText>(18);
            item.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(20, employee.Name)));
            item.CloseComponent();

            var details = Details(employee);
            if (!string.IsNullOrEmpty(details))
            {
                item.OpenComponent<MudText>(21);
                item.AddComponentParameter(22, "Typo", Typo.caption);
                item.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddContent(24, details)));
                item.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Blazor awaits this task before the first OnParametersSet, so the Value lookup there sees
        // the loaded list.
        var result = await Employees.GetAllEmployeesAsync();
        // An invalid result or a null Response both leave an empty list rather than null.
        _employees = result.Valid
            ? result.Response?.OrderBy(e => e.Name).ToList() ?? []
            : [];
    }

    protected override void OnParametersSet()
    {
        // Only re-resolves when the bound ID differs from the current selection, so a pick made in
        // OnSelected is not looked up again. An ID not found in the list clears the selection to
        // null.
        if (_selected?.Id != Value)
        {
            _selected = Value is { } id ? _employees.FirstOrDefault(e => e.Id == id) : null;
        }
    }

    private Task<IEnumerable<EmployeeDto>> Search(string text, CancellationToken cancellationToken)
    {
        // Inactive employees are hidden unless they are the currently bound one, so an existing
        // assignment to an inactive employee still displays. A null Filter accepts everyone.
        IEnumerable<EmployeeDto> query = _employees.Where(e =>
            (e.IsActive || (Value is { } id && e.Id == id)) &&
            (Filter?.Invoke(e) ?? true));
        // Blank or whitespace text returns the whole candidate set. Otherwise the text must appear
        // in Name or Code, ignoring case.
        if (!string.IsNullOrWhiteSpace(text))
        {
            query = query.Where(e =>
                e.Name.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                (e.Code?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        return Task.FromResult(query);
    }

    /// <summary>
    /// Joins the non-blank parts with " · ". For example, Code "E12" with a null JobName gives
    /// "E12", and both blank gives "".
    /// </summary>
    private static string Details(EmployeeDto employee)
        => string.Join(" · ", new[] { employee.Code, employee.JobName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

    private async Task OnSelected(EmployeeDto? employee)
    {
        // Set before raising the callbacks, so when the parent echoes the ID back, OnParametersSet
        // finds it already matching.
        _selected = employee;
        await ValueChanged.InvokeAsync(employee?.Id);
        await EmployeeChanged.InvokeAsync(employee);
    }
}
