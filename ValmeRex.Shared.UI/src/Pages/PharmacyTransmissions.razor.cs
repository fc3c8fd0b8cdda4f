/*
 * Renders a routed Blazor page with two tabs, one listing pharmacy transmissions and one listing a
 * pharmacy directory, plus two dialogs for sending a new transmission and for adding or editing a
 * pharmacy. The whole render tree is built by hand in BuildRenderTree, and small helper methods
 * produce the table cells, buttons, form fields and dialogs as RenderFragments. Form fields write
 * straight into the shared private models (_txDto, _phDto, _prescriptionIdText), and two boolean
 * flags decide which dialog is visible. OnInitializedAsync fills both lists from the injected
 * service, and each successful save or retry calls LoadData again so the tables show the server's
 * current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// The page needs an authorized user at this route, and inside the tree ModuleGuard receives a
/// module key as a further gate.
/// </summary>
[Authorize]
[Route("/pharmacy-transmissions")]
public class PharmacyTransmissions : ComponentBase
{
    /// <summary>
    /// These constants are SVG path markup handed to MudBlazor Icon, StartIcon and EmptyIcon
    /// parameters, and the outlined pair appears only as the empty-state icons of the two tables.
    /// </summary>
    private const string SendIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>";
    private const string SendOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4.01 6.03l7.51 3.22-7.52-1 .01-2.22m7.5 8.72L4 17.97v-2.22l7.51-1M2.01 3L2 10l15 2-15 2 .01 7L23 12 2.01 3z\"/>";
    private const string PharmacyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 5h-2.64l1.14-3.14L17.15 1l-1.46 4H3v2l2 6-2 6v2h18v-2l-2-6 2-6V5zm-5 9h-3v3h-2v-3H8v-2h3V9h2v3h3v2z\"/>";
    private const string PharmacyOutlinedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21 5h-2.64l1.14-3.14L17.15 1l-1.46 4H3v2l2 6-2 6v2h18v-2l-2-6 2-6V5zm-3.9 8.63L18.89 19H5.11l1.79-5.37.21-.63-.21-.63L5.11 7h13.78l-1.79 5.37-.21.63.21.63zM13 9h-2v3H8v2h3v3h2v-3h3v-2h-3z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string RetryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5V1L7 6l5 5V7c3.31 0 6 2.69 6 6s-2.69 6-6 6-6-2.69-6-6H4c0 4.42 3.58 8 8 8s8-3.58 8-8-3.58-8-8-8z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

    /// <summary>
    /// Both lists start empty so the tables can render before LoadData finishes, and LoadData
    /// replaces them whole rather than changing them in place.
    /// </summary>
    private List<PharmacyTransmissionDto> _transmissions = new();
    private List<PharmacyDirectoryDto> _pharmacies = new();
    /// <summary>
    /// These are the form models bound by the dialogs, and each opening of a dialog replaces its
    /// model, so values typed before a cancel do not carry over.
    /// </summary>
    private PharmacyTransmissionCreateDto _txDto = new();
    private PharmacyDirectoryCreateUpdateDto _phDto = new();
    /// <summary>
    /// Dialog reads these flags on every render; the New and Edit methods set them true, and
    /// cancel, the dialog's VisibleChanged or a Valid save set them false.
    /// </summary>
    private bool _showTxDialog;
    private bool _showPhDialog;
    /// <summary>
    /// The prescription id is kept as raw text for the string text field and is parsed into a Guid
    /// only in SaveTransmission.
    /// </summary>
    private string _prescriptionIdText = "";

    /// <summary>
    /// The null-forgiving initializers only silence nullability warnings, because injection sets
    /// these properties before OnInitializedAsync runs.
    /// </summary>
    [Inject] private IPharmacyTransmissionService Service { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers restart at 0 inside each helper and lambda because each one emits its own
    /// frames, and they stay literal per call site so the renderer can diff repeated rows and
    /// fields.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "PharmacyTransmission");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(0);
            content.AddComponentParameter(1, "Title", (string)L["PharmacyTransmissions"]);
            content.CloseComponent();

            content.OpenComponent<MudTabs>(2);
            content.AddComponentParameter(3, "Elevation", 2);
            content.AddComponentParameter(4, "Rounded", true);
            content.AddComponentParameter(5, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(6, "TabPanelsClass", "pa-4");
            content.AddAttribute(7, "ChildContent", (RenderFragment)(tabs =>
            {
                // The two table methods are passed as method groups converted to RenderFragment,
                // so they run each time the tab content renders and read whatever the list fields
                // hold then.
                TabPanel(tabs, L["Transmissions"], SendIcon, TransmissionsTable);
                TabPanel(tabs, L["PharmacyDirectory"], PharmacyIcon, PharmaciesTable);
            }));
            content.CloseComponent();

            // Both dialogs are always in the tree and only their Visible flag changes; the setter
            // lambda lets MudDialog write the flag back when it closes itself.
            Dialog(content, _showTxDialog, v => _showTxDialog = v, L["NewTransmission"], TransmissionForm,
                DialogActions(() => _showTxDialog = false, SaveTransmission, L["Transmit"]));
            Dialog(content, _showPhDialog, v => _showPhDialog = v, L["Pharmacy"], PharmacyForm,
                DialogActions(() => _showPhDialog = false, SavePharmacy, L["Save"]));
        }));
        builder.CloseComponent();
    }

    private void TransmissionsTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<PharmacyTransmissionDto>>(0);
        builder.AddComponentParameter(1, "Items", (IEnumerable<PharmacyTransmissionDto>)_transmissions);
        builder.AddComponentParameter(2, "ShowSearch", false);
        builder.AddComponentParameter(3, "CountLabel", (string)L["Transmissions"]);
        builder.AddComponentParameter(4, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(5, "EmptyIcon", SendOutlinedIcon);
        builder.AddAttribute(6, "ToolbarActions", ToolbarButton(NewTransmission, L["NewTransmission"]));
        // The header keys must stay in the same order and count as the Cell calls in RowTemplate,
        // here seven headers for seven cells.
        builder.AddAttribute(7, "HeaderContent", HeaderCells("Pharmacy", "Status", "SentDate", "AcknowledgedDate", "Retries", "Error", "Actions"));
        // RowTemplate maps each row item to a fragment, and every Cell passes its localized label
        // as DataLabel so each cell is labelled on its own as well as under its header.
        builder.AddAttribute(8, "RowTemplate", (RenderFragment<PharmacyTransmissionDto>)(tx => row =>
        {
            Cell(row, L["Pharmacy"], c => c.AddContent(0, tx.PharmacyName));
            Cell(row, L["Status"], c =>
            {
                c.OpenComponent<StatusPill>(0);
                c.AddComponentParameter(1, "Tone", GetTransmissionStatusTone(tx.Status));
                c.AddComponentParameter(2, "Label", tx.StatusName);
                c.CloseComponent();
            });
            // "g" gives the short date and time of the current culture; a null AcknowledgedDate
            // yields null content, so that cell stays empty.
            Cell(row, L["SentDate"], c => c.AddContent(0, tx.SentDate.ToString("g")));
            Cell(row, L["AcknowledgedDate"], c => c.AddContent(0, tx.AcknowledgedDate?.ToString("g")));
            Cell(row, L["Retries"], c => c.AddContent(0, tx.RetryCount));
            // The raw ErrorMessage goes through LocalizerExtensions.ServerMessage together with
            // the localizer before it is shown.
            Cell(row, L["Error"], c => c.AddContent(0, LocalizerExtensions.ServerMessage(L, tx.ErrorMessage)));
            Cell(row, L["Actions"], c =>
            {
                // Only Failed rows get a Retry button, and other statuses leave the Actions cell
                // empty; the lambda captures this row's tx.Id, so each button retries its own
                // transmission.
                if (tx.Status == Data.Models.PharmacyTransmissionStatus.Failed)
                {
                    IconButton(c, RetryIcon, L["Retry"],
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryTransmission(tx.Id)), Color.Primary);
                }
            });
        }));
        builder.CloseComponent();
    }

    private void PharmaciesTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<PharmacyDirectoryDto>>(0);
        builder.AddComponentParameter(1, "Items", (IEnumerable<PharmacyDirectoryDto>)_pharmacies);
        builder.AddComponentParameter(2, "ShowSearch", false);
        builder.AddComponentParameter(3, "CountLabel", (string)L["PharmacyDirectory"]);
        builder.AddComponentParameter(4, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(5, "EmptyIcon", PharmacyOutlinedIcon);
        builder.AddAttribute(6, "ToolbarActions", ToolbarButton(NewPharmacy, L["AddPharmacy"]));
        // Eight header keys line up with the eight Cell calls below.
        builder.AddAttribute(7, "HeaderContent", HeaderCells("PharmacyName", "PharmacyCode", "Address", "Phone", "Email", "Electronic", "Active", "Actions"));
        builder.AddAttribute(8, "RowTemplate", (RenderFragment<PharmacyDirectoryDto>)(p => row =>
        {
            Cell(row, L["PharmacyName"], c => c.AddContent(0, p.PharmacyName));
            Cell(row, L["PharmacyCode"], c => c.AddContent(0, p.PharmacyCode));
            Cell(row, L["Address"], c => c.AddContent(0, p.Address));
            Cell(row, L["Phone"], c =>
            {
                // The bdi element with dir="ltr" keeps a phone number's digits and symbols in
                // left-to-right order even inside a right-to-left page.
                c.OpenElement(0, "bdi");
                c.AddAttribute(1, "dir", "ltr");
                c.AddContent(2, p.Phone);
                c.CloseElement();
            });
            Cell(row, L["Email"], c => c.AddContent(0, p.Email));
            // A check mark appears for true and nothing for false, in this cell and the Active
            // one.
            Cell(row, L["Electronic"], c => c.AddContent(0, p.AcceptsElectronic ? "✓" : ""));
            Cell(row, L["Active"], c => c.AddContent(0, p.IsActive ? "✓" : ""));
            // Edit hands the row's DTO to EditPharmacy, which copies its fields, so typing in the
            // dialog does not change the listed row before a reload.
            Cell(row, L["Actions"], c =>
                IconButton(c, EditIcon, L["Edit"],
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPharmacy(p))));
        }));
        builder.CloseComponent();
    }

    private void TransmissionForm(RenderTreeBuilder builder)
    {
        // The helper text sits under the field; the typed text is only checked when Transmit is
        // pressed.
        TextField(builder, L["PrescriptionId"], _prescriptionIdText, v => _prescriptionIdText = v, helperText: L["PrescriptionIdHint"]);

        // The options come from _pharmacies filtered to active pharmacies that accept electronic
        // transmission; a pharmacy that is active but has AcceptsElectronic false shows in the
        // directory tab but not here, and with no match the select has no options.
        builder.OpenComponent<MudSelect<string>>(1);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Label", (string)L["Pharmacy"]);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Value", _txDto.PharmacyId);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _txDto.PharmacyId = v));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var ph in _pharmacies.Where(x => x.IsActive && x.AcceptsElectronic))
            {
                items.OpenComponent<MudSelectItem<string>>(0);
                // The option value is the pharmacy Id as a string, so _txDto.PharmacyId holds that
                // string form of the Id.
                items.AddComponentParameter(1, "Value", ph.Id.ToString());
                items.AddAttribute(2, "ChildContent", TextContent($"{ph.PharmacyName} ({ph.PharmacyCode})"));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field and switch writes into _phDto as soon as it changes, and nothing reaches the
    /// service until SavePharmacy runs.
    /// </summary>
    private void PharmacyForm(RenderTreeBuilder builder)
    {
        TextField(builder, L["PharmacyName"], _phDto.PharmacyName, v => _phDto.PharmacyName = v);
        TextField(builder, L["PharmacyCode"], _phDto.PharmacyCode, v => _phDto.PharmacyCode = v);
        TextField(builder, L["Address"], _phDto.Address, v => _phDto.Address = v);
        TextField(builder, L["Phone"], _phDto.Phone, v => _phDto.Phone = v, InputType.Telephone);
        TextField(builder, L["Email"], _phDto.Email, v => _phDto.Email = v, InputType.Email);
        Switch(builder, L["AcceptsElectronic"], _phDto.AcceptsElectronic, v => _phDto.AcceptsElectronic = v);
        Switch(builder, L["Active"], _phDto.IsActive, v => _phDto.IsActive = v);
    }

    /// <summary>
    /// Wraps plain text as a fragment for ChildContent of headers, buttons and dialog titles.
    /// </summary>
    private static RenderFragment TextContent(string? text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Keys are looked up through L when the fragment renders, not when HeaderCells is called.
    /// </summary>
    private RenderFragment HeaderCells(params string[] keys) => builder =>
    {
        foreach (var key in keys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", TextContent(L[key]));
            builder.CloseComponent();
        }
    };

    private static void Cell(RenderTreeBuilder builder, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    private static void TabPanel(RenderTreeBuilder builder, string text, string icon, RenderFragment content)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// The click action is wrapped in an EventCallback bound to this component, so the page
    /// re-renders after the handler runs and an opened dialog shows up.
    /// </summary>
    private RenderFragment ToolbarButton(Action onClick, string text) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", TextContent(text));
        builder.CloseComponent();
    };

    /// <summary>
    /// Color is set only when one is given, so the Edit button keeps MudIconButton's default color;
    /// the LocalizedString label is passed as the aria-label attribute.
    /// </summary>
    private static void IconButton(RenderTreeBuilder builder, string icon, LocalizedString label, EventCallback<MouseEventArgs> onClick, Color? color = null)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        if (color.HasValue)
        {
            builder.AddComponentParameter(2, "Color", color.Value);
        }
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "aria-label", label);
        builder.AddComponentParameter(5, "OnClick", onClick);
        builder.CloseComponent();
    }

    private void TextField(RenderTreeBuilder builder, string label, string? value, Action<string> valueChanged, InputType inputType = InputType.Text, string? helperText = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        // InputType and HelperText are added only when they differ from the defaults, so the
        // component defaults apply otherwise; skipping sequence numbers 2 or 5 is allowed because
        // numbers only need to increase.
        if (inputType != InputType.Text)
        {
            builder.AddComponentParameter(2, "InputType", inputType);
        }
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        if (helperText != null)
        {
            builder.AddComponentParameter(5, "HelperText", helperText);
        }
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }

    private void Switch(RenderTreeBuilder builder, string label, bool value, Action<bool> valueChanged)
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
        builder.CloseComponent();
    }

    private void Dialog(RenderTreeBuilder builder, bool visible, Action<bool> visibleChanged, string title, RenderFragment content, RenderFragment actions)
    {
        builder.OpenComponent<MudDialog>(0);
        // Each dialog is capped at the small max width and stretches to fill it.
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(2, "Visible", visible);
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visibleChanged));
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(t =>
        {
            t.OpenComponent<MudText>(0);
            t.AddComponentParameter(1, "Typo", Typo.h6);
            t.AddAttribute(2, "ChildContent", TextContent(title));
            t.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogContent", content);
        builder.AddAttribute(6, "DialogActions", actions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Cancel runs only the given action, which clears the flag; confirm is awaited as a Task, and
    /// the handler passed in decides whether the dialog closes.
    /// </summary>
    private RenderFragment DialogActions(Action cancel, Func<Task> confirm, string confirmText) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
        builder.AddAttribute(3, "ChildContent", TextContent(L["Cancel"]));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, confirm));
        builder.AddAttribute(8, "ChildContent", TextContent(confirmText));
        builder.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Transmissions load first and pharmacies second, and each list is replaced only if its result
    /// is Valid; an invalid result keeps the old list, and this method shows no message.
    /// </summary>
    private async Task LoadData()
    {
        var txs = await Service.GetAllTransmissionsAsync();
        if (txs.Valid) _transmissions = txs.Response.ToList();

        var phs = await Service.GetAllPharmaciesAsync();
        if (phs.Valid) _pharmacies = phs.Response.ToList();
    }

    /// <summary>
    /// Starts from an empty model and empty id text so the dialog never shows values from the last
    /// transmission.
    /// </summary>
    private void NewTransmission()
    {
        _txDto = new();
        _prescriptionIdText = "";
        _showTxDialog = true;
    }

    private async Task SaveTransmission()
    {
        // Text that is not a GUID, including an empty field or "abc", does nothing here, and the
        // dialog stays open with what was typed.
        if (Guid.TryParse(_prescriptionIdText, out var parsed))
        {
            _txDto.EPrescriptionId = parsed;
            // PharmacyId is sent as the select left it, and on a result that is not Valid the
            // dialog stays open with the entered values.
            var r = await Service.TransmitAsync(_txDto);
            if (r.Valid)
            {
                _showTxDialog = false;
                await LoadData();
            }
        }
    }

    /// <summary>
    /// The result of RetryAsync is not inspected, and the lists reload either way so the row's
    /// status and retry count refresh.
    /// </summary>
    private async Task RetryTransmission(Guid id)
    {
        await Service.RetryAsync(id);
        await LoadData();
    }

    private void NewPharmacy()
    {
        // A new pharmacy starts active and accepting electronic transmission, with Id left at its
        // default.
        _phDto = new() { IsActive = true, AcceptsElectronic = true };
        _showPhDialog = true;
    }

    private void EditPharmacy(PharmacyDirectoryDto p)
    {
        // Copying Id along with the other fields means CreateOrUpdatePharmacyAsync receives the
        // existing pharmacy's Id for this edit.
        _phDto = new()
        {
            Id = p.Id,
            PharmacyName = p.PharmacyName,
            PharmacyCode = p.PharmacyCode,
            Address = p.Address,
            Phone = p.Phone,
            Email = p.Email,
            IsActive = p.IsActive,
            AcceptsElectronic = p.AcceptsElectronic
        };
        _showPhDialog = true;
    }

    private async Task SavePharmacy()
    {
        // On a Valid result the dialog closes and both lists reload; otherwise the dialog stays
        // open with the form as typed.
        var r = await Service.CreateOrUpdatePharmacyAsync(_phDto);
        if (r.Valid)
        {
            _showPhDialog = false;
            await LoadData();
        }
    }

    /// <summary>
    /// Any status not listed, such as a value added to the enum later, falls through to the Neutral
    /// tone.
    /// </summary>
    private static StatusTone GetTransmissionStatusTone(Data.Models.PharmacyTransmissionStatus status) => status switch
    {
        Data.Models.PharmacyTransmissionStatus.Accepted => StatusTone.Success,
        Data.Models.PharmacyTransmissionStatus.Failed => StatusTone.Danger,
        Data.Models.PharmacyTransmissionStatus.Sent => StatusTone.Info,
        Data.Models.PharmacyTransmissionStatus.Pending => StatusTone.Warning,
        Data.Models.PharmacyTransmissionStatus.Cancelled => StatusTone.Muted,
        _ => StatusTone.Neutral
    };
}
