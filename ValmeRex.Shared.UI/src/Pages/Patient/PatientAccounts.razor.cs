/*
 * Shows patient accounts in a paged table and lets the user add or edit one in an inline form
 * drawn above it. BuildRenderTree draws a card whose content holds the form, only while _showForm
 * is set and _editingAccount holds an object, and then the table in every case. AddAccount and
 * EditAccount fill _editingAccount and open the form, and the form's inputs write straight into
 * that object. SaveAccount sends the object to the injected service and, on success, closes the
 * form and calls Load to fetch the list again. Load first runs from OnInitializedAsync and sets
 * _isLoading around the service call so the table can show its loading state.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Patient;

/// <summary>
/// Without a policy or roles the attribute only requires an authenticated user under the default
/// policy; the page is served at /patient-accounts.
/// </summary>
[Authorize]
[Route("/patient-accounts")]
public class PatientAccounts : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to components as icon strings: WalletIcon goes to the table's empty
    /// state, AddIcon to the Add button and EditIcon to each row's edit button.
    /// </summary>
    private const string WalletIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M21 7.28V5c0-1.1-.9-2-2-2H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-2.28c.59-.35 1-.98 1-1.72V9c0-.74-.41-1.37-1-1.72zM20 9v6h-7V9h7zM5 19V5h14v2h-6c-1.1 0-2 .9-2 2v6c0 1.1.9 2 2 2h6v2H5z\"/><circle cx=\"16\" cy=\"12\" r=\"1.5\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

    /// <summary>
    /// Injected services; default! only silences the nullable warning, since Blazor assigns
    /// injected properties before OnInitializedAsync runs.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientAccountService Service { get; set; } = default!;
    [Inject] private CurrencyFormatter Money { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list so a render that happens while Load is still awaiting the service
    /// has rows to bind.
    /// </summary>
    private List<PatientAccountDto> _accounts = new();
    private bool _isLoading;
    /// <summary>
    /// _showForm and _editingAccount together decide whether the form is drawn; _editingAccount is
    /// the object the inputs write into, either a new DTO or a copy of a row.
    /// </summary>
    private bool _showForm;
    private PatientAccountDto? _editingAccount;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["PatientAccounts"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddComponentParameter(1, "ChildContent", (RenderFragment)(content =>
            {
                // Both conditions are checked so RenderForm, which dereferences _editingAccount
                // with !, never runs on null.
                if (_showForm && _editingAccount != null)
                {
                    RenderForm(content);
                }
                RenderTable(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the form as four inputs in a grid that span 12 columns on extra-small screens and 6
    /// from small up, so two per row, followed by a full-width row holding Save and Cancel.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RevealOnChange>(0);
        // The key is the edited object itself, so it changes whenever AddAccount or EditAccount
        // assigns a new one, while typing into the same object leaves it unchanged.
        builder.AddComponentParameter(1, "Key", (object)_editingAccount!);
        builder.AddComponentParameter(2, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(3);
        builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(5, "Elevation", 2);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(0);
            paper.AddComponentParameter(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddComponentParameter(2, "sm", 6);
                grid.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<Guid>>(0);
                    // Immediate pushes each keystroke into PatientId rather than waiting for the
                    // field to lose focus; this is the only input marked Required, and that flag
                    // drives the field's own error text.
                    item.AddComponentParameter(1, "Immediate", true);
                    item.AddComponentParameter(2, "Variant", Variant.Outlined);
                    item.AddComponentParameter(3, "Label", (string)L["PatientId"]);
                    item.AddComponentParameter(4, "Required", true);
                    item.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
                    item.AddComponentParameter(6, "Value", _editingAccount!.PatientId);
                    // Each ValueChanged callback writes the new value directly into
                    // _editingAccount; because the callback's receiver is this component, Blazor
                    // re-renders it after the callback runs.
                    item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value =>
                    {
                        _editingAccount!.PatientId = value;
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(4);
                grid.AddComponentParameter(5, "xs", 12);
                grid.AddComponentParameter(6, "sm", 6);
                grid.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["AccountNumber"]);
                    item.AddComponentParameter(3, "Value", _editingAccount!.AccountNumber);
                    item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                    {
                        _editingAccount!.AccountNumber = value;
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(8);
                grid.AddComponentParameter(9, "xs", 12);
                grid.AddComponentParameter(10, "sm", 6);
                grid.AddComponentParameter(11, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<PatientAccountStatus>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["Status"]);
                    item.AddComponentParameter(3, "Value", _editingAccount!.Status);
                    item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<PatientAccountStatus>(this, value =>
                    {
                        _editingAccount!.Status = value;
                    }));
                    item.AddComponentParameter(5, "ChildContent", (RenderFragment)(select =>
                    {
                        // One option per enum value, in the order Enum.GetValues returns, with the
                        // enum name used as the localizer key for its label; reusing sequence 0
                        // inside the loop is how Blazor expects loop-generated frames.
                        foreach (var status in Enum.GetValues<PatientAccountStatus>())
                        {
                            select.OpenComponent<MudSelectItem<PatientAccountStatus>>(0);
                            select.AddComponentParameter(1, "Value", status);
                            select.AddComponentParameter(2, "ChildContent", (RenderFragment)(option =>
                            {
                                option.AddContent(0, (string)L[status.ToString()]);
                            }));
                            select.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(12);
                grid.AddComponentParameter(13, "xs", 12);
                grid.AddComponentParameter(14, "sm", 6);
                grid.AddComponentParameter(15, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["Currency"]);
                    item.AddComponentParameter(3, "Value", _editingAccount!.Currency);
                    item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                    {
                        _editingAccount!.Currency = value;
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(16);
                grid.AddComponentParameter(17, "xs", 12);
                grid.AddComponentParameter(18, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Filled);
                    item.AddComponentParameter(2, "Color", Color.Primary);
                    item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAccount));
                    item.AddComponentParameter(4, "Class", "me-2");
                    item.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Save"])));
                    item.CloseComponent();

                    // The literal space keeps Save and Cancel apart in the markup; both buttons
                    // act only through their handlers.
                    item.AddMarkupContent(6, " ");

                    item.OpenComponent<MudButton>(7);
                    item.AddComponentParameter(8, "Variant", Variant.Text);
                    item.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    item.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Cancel"])));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// RenderTable writes into the same builder as RenderForm, so its sequence numbers start at 10
    /// to stay clear of the 0 to 6 that RenderForm uses there.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<PatientAccountDto>>(10);
        builder.AddComponentParameter(11, "Items", (IEnumerable<PatientAccountDto>)_accounts);
        builder.AddComponentParameter(12, "Loading", _isLoading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", (string)L["PatientAccounts"]);
        builder.AddComponentParameter(15, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(16, "EmptyIcon", WalletIcon);
        // Page sizes the table offers for paging.
        builder.AddComponentParameter(17, "PageSizeOptions", new int[] { 10, 25, 50 });
        // The same Add button fragment is passed as both the toolbar action and the empty-state
        // action.
        builder.AddComponentParameter(18, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddComponentParameter(19, "HeaderContent", (RenderFragment)(header =>
        {
            // Each header cell goes through RenderHeaderCell, whose region takes the index as its
            // sequence, so the five cells stay distinct even though all use sequences 0 and 1
            // inside.
            RenderHeaderCell(header, 0, "AccountNumber");
            RenderHeaderCell(header, 1, "Status");
            RenderHeaderCell(header, 2, "Balance");
            RenderHeaderCell(header, 3, "Currency");
            RenderHeaderCell(header, 4, "Actions");
        }));
        // RenderFragment<T> maps a row item to a fragment, so each row's cells and its edit
        // button's closure capture that row's own context object.
        builder.AddComponentParameter(20, "RowTemplate", (RenderFragment<PatientAccountDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddComponentParameter(1, "DataLabel", (string)L["AccountNumber"]);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.AccountNumber)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(3);
            row.AddComponentParameter(4, "DataLabel", (string)L["Status"]);
            row.AddComponentParameter(5, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<StatusPill>(0);
                // Tone comes from GetStatusTone, and the label uses the enum name as the localizer
                // key, matching the form's status options.
                cell.AddComponentParameter(1, "Tone", GetStatusTone(context.Status));
                cell.AddComponentParameter(2, "Label", (string)L[context.Status.ToString()]);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(6);
            row.AddComponentParameter(7, "DataLabel", (string)L["Balance"]);
            // Balance goes through the injected CurrencyFormatter; the row's Currency text has its
            // own column and is not passed to Format.
            row.AddComponentParameter(8, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, Money.Format(context.Balance))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(9);
            row.AddComponentParameter(10, "DataLabel", (string)L["Currency"]);
            row.AddComponentParameter(11, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.Currency)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(12);
            row.AddComponentParameter(13, "DataLabel", (string)L["Actions"]);
            row.AddComponentParameter(14, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "aria-label", L["Edit"]);
                cell.AddComponentParameter(2, "title", L["Edit"]);
                cell.AddComponentParameter(3, "Icon", EditIcon);
                cell.AddComponentParameter(4, "Size", Size.Small);
                // The lambda captures this row's context, so EditAccount receives the object for
                // the clicked row.
                cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAccount(context)));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddComponentParameter(21, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAccount));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Add"])));
        builder.CloseComponent();
    }

    private void RenderHeaderCell(RenderTreeBuilder builder, int index, string key)
    {
        // OpenRegion gives the cell its own sequence-number scope, keyed by the index the caller
        // passes.
        builder.OpenRegion(index);
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L[key])));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Fetches the list once when the component first initializes; later reloads come only from a
    /// successful SaveAccount.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        // _isLoading is set before the await so any render during the call passes Loading true to
        // the table, and cleared afterwards so the next render shows the result.
        _isLoading = true;
        // The list is replaced only on a valid, non-null response and then holds every account
        // of the clinic. On failure the previous list stays in place.
        var result = await Service.GetAccountsAsync();
        if (result.Valid && result.Response != null)
        {
            // ToList builds a new list, so the table receives a new Items reference.
            _accounts = result.Response.ToList();
        }
        _isLoading = false;
    }

    private void AddAccount()
    {
        // A new account starts with Status preset to Active; every other property keeps the DTO's
        // defaults.
        _editingAccount = new PatientAccountDto { Status = PatientAccountStatus.Active };
        _showForm = true;
    }

    private void EditAccount(PatientAccountDto item)
    {
        // The form edits a copy of the row object, so typed changes reach the table only after a
        // save reloads the list.
        _editingAccount = JsonSerializer.Deserialize<PatientAccountDto>(JsonSerializer.Serialize(item));
        _showForm = true;
    }

    private void Cancel()
    {
        // Closing discards the working object; nothing was written into _accounts, so the table
        // shows what it showed before the form opened.
        _showForm = false;
        _editingAccount = null;
    }

    private async Task SaveAccount()
    {
        // Returns early when no form object is set, for example after Cancel has cleared it.
        if (_editingAccount == null) return;
        // The form object, whether new from AddAccount or copied from a row by EditAccount, is
        // passed to CreateAccountAsync.
        var result = await Service.CreateAccountAsync(_editingAccount);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // The form is hidden before Load runs, so the reloaded list renders without it;
            // _editingAccount keeps its object, but the form stays hidden because _showForm is
            // false.
            _showForm = false;
            await Load();
        }
        else
        {
            // On failure the form stays open with the user's input, so it can be corrected and
            // saved again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Maps a status to the pill's tone; for example ClosedOutstanding gives Warning, and any value
    /// not listed gives Muted.
    /// </summary>
    private static StatusTone GetStatusTone(PatientAccountStatus status) => status switch
    {
        PatientAccountStatus.Active => StatusTone.Success,
        PatientAccountStatus.ClosedOutstanding => StatusTone.Warning,
        PatientAccountStatus.LinkedToDebtor => StatusTone.Danger,
        _ => StatusTone.Muted
    };
}
