using ValmeRex.Shared.UI.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// The standard tabular surface for list and index pages: an optional search box, an
/// optional filter row and toolbar actions, a hoverable <see cref="MudTable{T}"/>,
/// skeleton loading and a polished empty state.
/// </summary>
public class DataTable<T> : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup, the same string form MudBlazor uses for its icon constants, so it
    /// can go straight into AdornmentIcon.
    /// </summary>
    private const string SearchIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    /// <summary>
    /// Used for the empty state whenever EmptyIcon is null.
    /// </summary>
    private const string DefaultEmptyIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5v-3h3.56c.69 1.19 1.97 2 3.45 2s2.75-.81 3.45-2H19v3zm0-5h-4.99c0 1.1-.9 2-2 2s-2-.9-2-2H5V5h14v9z\"/>";

    /// <summary>The rows to display.</summary>
    [Parameter]
    public IEnumerable<T>? Items { get; set; }

    /// <summary>
    /// Shows skeleton rows while the host loads and no rows are present yet; with rows present
    /// the table shows its own loading indicator.
    /// </summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>Renders the built-in search box above the table.</summary>
    [Parameter]
    public bool ShowSearch { get; set; } = true;

    /// <summary>The current value of the built-in search box, for two-way binding.</summary>
    [Parameter]
    public string SearchTerm { get; set; } = string.Empty;

    /// <summary>Raised with the debounced search text once typing pauses.</summary>
    [Parameter]
    public EventCallback<string> SearchTermChanged { get; set; }

    /// <summary>Search box placeholder.</summary>
    [Parameter]
    public string? SearchPlaceholder { get; set; }

    /// <summary>How long to wait after the last keystroke before raising <see cref="SearchTermChanged"/>.</summary>
    [Parameter]
    public int SearchDebounceMs { get; set; } = 350;

    /// <summary>
    /// When not blank, the toolbar shows the number of items with a localised
    /// singular or plural record label.
    /// </summary>
    [Parameter]
    public string? CountLabel { get; set; }

    /// <summary>Toolbar filter controls (dropdowns, status toggles), next to the search box.</summary>
    [Parameter]
    public RenderFragment? Filters { get; set; }

    /// <summary>Toolbar actions, right-aligned. Typically the single primary action of the page.</summary>
    [Parameter]
    public RenderFragment? ToolbarActions { get; set; }

    /// <summary>Column headers, as <c>MudTh</c> cells.</summary>
    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    /// <summary>Renders one row; wrap content in a <c>MudTd</c>.</summary>
    [Parameter]
    public RenderFragment<T>? RowTemplate { get; set; }

    /// <summary>Empty-state title. Falls back to a localised per-state default.</summary>
    [Parameter]
    public string? EmptyTitle { get; set; }

    /// <summary>Empty-state supporting line.</summary>
    [Parameter]
    public string? EmptySubtitle { get; set; }

    /// <summary>Empty-state SVG icon path data, e.g. <c>&lt;path d="M22 12..."/&gt;</c>.</summary>
    [Parameter]
    public string? EmptyIcon { get; set; }

    /// <summary>
    /// The page's own way of adding the first record, rendered under the empty-state text.
    /// Not shown when <see cref="ToolbarActions"/> is set, since the toolbar already offers it.
    /// </summary>
    [Parameter]
    public RenderFragment? EmptyAction { get; set; }

    /// <summary>Skeleton row count while loading.</summary>
    [Parameter]
    public int SkeletonRows { get; set; } = 6;

    /// <summary>Shows a skeleton avatar column while loading.</summary>
    [Parameter]
    public bool SkeletonAvatar { get; set; }

    /// <summary>Shows a trailing action skeleton while loading.</summary>
    [Parameter]
    public bool SkeletonAction { get; set; } = true;

    /// <summary>Custom pager content. When omitted a themed <c>MudTablePager</c> is rendered.</summary>
    [Parameter]
    public RenderFragment? PagerContent { get; set; }

    /// <summary>Renders the default themed pager. Disable for short lists.</summary>
    [Parameter]
    public bool ShowPager { get; set; } = true;

    /// <summary>Page-size choices offered by the default pager.</summary>
    [Parameter]
    public int[] PageSizeOptions { get; set; } = [10, 25, 50, 100];
    /// <summary>
    /// Below this width the table collapses its rows into stacked cards.
    /// </summary>
    [Parameter]
    public Breakpoint Breakpoint { get; set; } = Breakpoint.Md;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// ShowSearch defaults to true, so the toolbar appears unless the host turns search off and
    /// supplies no filters, actions or count label.
    /// </summary>
    private bool HasToolbar =>
        ShowSearch || Filters is not null || ToolbarActions is not null ||
        !string.IsNullOrWhiteSpace(CountLabel);

    /// <summary>
    /// Enumerates Items on every read, and the count label reads it twice per render. A null Items
    /// counts as 0.
    /// </summary>
    private int ItemCount => Items?.Count() ?? 0;

    /// <summary>
    /// A leftover SearchTerm does not switch the empty state to "no matches" while the search box
    /// is hidden.
    /// </summary>
    private bool Searching => ShowSearch && !string.IsNullOrWhiteSpace(SearchTerm);

    /// <summary>
    /// An EmptyTitle equal to the localised NoDataAvailable text is treated as unset. A host
    /// passing that generic text still gets the state-specific title (NoMatchesFound while
    /// searching, NothingHereYet otherwise).
    /// </summary>
    private string ShownEmptyTitle =>
        EmptyTitle is not null &&
        EmptyTitle != L["NoDataAvailable"].Value
            ? EmptyTitle
            : L[Searching ? "NoMatchesFound" : "NothingHereYet"];

    /// <summary>
    /// Only null falls back to the default. An empty string is kept and renders as a blank
    /// subtitle.
    /// </summary>
    private string ShownEmptySubtitle =>
        EmptySubtitle ?? L[Searching ? "TryAnotherSearch" : "EmptyListHint"];

    /// <summary>
    /// Sequence numbers are fixed literals tied to their source position, because render diffing
    /// matches on them. Keep them constant and never compute them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "data-table");

        if (HasToolbar)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "page-toolbar data-table__toolbar");

            if (ShowSearch)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "page-toolbar__search");
                builder.OpenComponent<MudTextField<string>>(6);
                builder.AddComponentParameter(7, "Value", SearchTerm);
                // The typed text is only forwarded. SearchTerm is never assigned here, so the box
                // shows the host's value only if the host binds it back.
                builder.AddComponentParameter(8, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => SearchTermChanged.InvokeAsync(value)));
                builder.AddComponentParameter(9, "Placeholder", SearchPlaceholder);
                builder.AddComponentParameter(10, "Variant", Variant.Outlined);
                builder.AddComponentParameter(11, "Margin", Margin.Dense);
                builder.AddComponentParameter(12, "Adornment", Adornment.Start);
                builder.AddComponentParameter(13, "AdornmentIcon", SearchIcon);
                builder.AddComponentParameter(14, "Clearable", true);
                // With Immediate set, the field tracks every keystroke, while DebounceInterval
                // holds ValueChanged until typing pauses for SearchDebounceMs (350 ms by default).
                builder.AddComponentParameter(15, "DebounceInterval", (double)SearchDebounceMs);
                builder.AddComponentParameter(16, "Immediate", true);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The filters container exists only when there is something to put in it.
            if (Filters is not null || !string.IsNullOrWhiteSpace(CountLabel))
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "page-toolbar__filters");

                if (Filters is not null)
                {
                    builder.AddContent(19, Filters);
                }

                if (!string.IsNullOrWhiteSpace(CountLabel))
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "data-table__count ds-tabular");
                    builder.AddContent(22, ItemCount);
                    builder.AddContent(23, " ");
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "data-table__count-label");
                    // Only exactly 1 uses the singular label, so 0 reads as "0" with the plural
                    // label.
                    builder.AddContent(26, L[ItemCount == 1 ? "RecordSingular" : "RecordPlural"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Always rendered, so the actions stay on the trailing edge even when there are no
            // filters or search.
            builder.AddMarkupContent(27, "<div class=\"page-toolbar__spacer\"></div>");

            if (ToolbarActions is not null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "page-toolbar__actions");
                builder.AddContent(30, ToolbarActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // A null Items and an empty sequence both count as having no rows.
        var hasItems = Items is not null && Items.Any();

        // Skeletons appear only while there are no rows to keep on screen. A reload with rows
        // present keeps the table and uses MudTable's own loading bar instead.
        if (Loading && !hasItems)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "data-table__loading");
            builder.OpenComponent<SkeletonLoader>(33);
            builder.AddComponentParameter(34, "Rows", SkeletonRows);
            builder.AddComponentParameter(35, "ShowAvatar", SkeletonAvatar);
            builder.AddComponentParameter(36, "ShowAction", SkeletonAction);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!hasItems)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "data-table__empty");
            builder.OpenComponent<EmptyState>(39);
            builder.AddComponentParameter(40, "Icon", EmptyIcon ?? DefaultEmptyIcon);
            builder.AddComponentParameter(41, "Title", ShownEmptyTitle);
            builder.AddComponentParameter(42, "Subtitle", ShownEmptySubtitle);
            // Drops EmptyAction when the toolbar has actions, so the same action is not offered
            // twice.
            builder.AddComponentParameter(43, "ActionContent", ToolbarActions is null ? EmptyAction : null);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "data-table__surface");
            builder.OpenComponent<MudTable<T>>(46);
            builder.AddComponentParameter(47, "Items", Items);
            builder.AddComponentParameter(48, "Hover", true);
            builder.AddComponentParameter(49, "Loading", Loading);
            builder.AddComponentParameter(50, "LoadingProgressColor", Color.Primary);
            builder.AddComponentParameter(51, "Breakpoint", Breakpoint);
            builder.AddComponentParameter(52, "Class", "data-table__table");
            builder.AddComponentParameter(53, "HeaderContent",
                (RenderFragment)(header => header.AddContent(54, HeaderContent)));
            // With no RowTemplate, each row renders empty rather than failing.
            builder.AddComponentParameter(55, "RowTemplate",
                (RenderFragment<T>)(item => row => row.AddContent(56, RowTemplate?.Invoke(item))));
            // BuildPager is always passed, and it decides whether anything is drawn.
            builder.AddComponentParameter(57, "PagerContent", (RenderFragment)BuildPager);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildPager(RenderTreeBuilder pager)
    {
        // Custom pager content takes precedence and is shown even when ShowPager is false.
        if (PagerContent is not null)
        {
            pager.AddContent(58, PagerContent);
            return;
        }

        if (!ShowPager)
        {
            return;
        }

        pager.OpenComponent<MudTablePager>(59);
        pager.AddComponentParameter(60, "PageSizeOptions", PageSizeOptions);
        // The pager's built-in texts are replaced with localised ones.
        pager.AddComponentParameter(61, "RowsPerPageString", L["RowsPerPage"].Value);
        pager.AddComponentParameter(62, "InfoFormat", L["PagerInfoFormat"].Value);
        pager.AddComponentParameter(63, "AllItemsText", L["All"].Value);
        pager.CloseComponent();
    }
}
