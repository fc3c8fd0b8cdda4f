/*
 * Shows a page at /billing-packages that lists billing packages in a table and creates or edits
 * them through one form above it. OnInitializedAsync calls LoadPackages, which fetches every
 * package from IBillingPackageService into _packages and sets _loading around the call. The form
 * fields read from and write into the shared _form object. Save calls create or update depending
 * on _isEditing, and a successful save resets the form and reloads the list. A row's Edit copies
 * that row into a fresh _form, and a row's Delete asks for confirmation before calling the service
 * and reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Authorize requires an authenticated user before the router shows this component, and Route maps
/// it to /billing-packages.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Microsoft.AspNetCore.Components.Route("/billing-packages")]
public class BillingPackages : ComponentBase
{
    /// <summary>
    /// True while _form holds a copy of an existing package. It switches the form title and the
    /// Save/Update label, shows Cancel, and makes SavePackage call UpdatePackageAsync instead of
    /// CreatePackageAsync; only EditPackage sets it and only ResetForm clears it.
    /// </summary>
    private bool _isEditing;
    /// <summary>
    /// Rebuilds the whole page on every render from the current field values. The integer passed
    /// with each frame is a fixed sequence number that Blazor uses to match frames between renders,
    /// so each number must stay tied to its place in this method and never be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The whole page is passed as ModuleGuard's ChildContent together with the module key
        // "Billing".
        __builder.OpenComponent<ModuleGuard>(0);
        __builder.AddComponentParameter(1, "Module", (object)RuntimeHelpers.TypeCheck<string>("Billing"));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<PageHeader>(3);
            // Every visible string goes through the injected localizer by resource key, here the
            // page title.
            __builder2.AddComponentParameter(4, "Title", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)((object)L))["BillingPackages"]));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(5, "\r\n\r\n\r\n");
            __builder2.OpenComponent<UnsavedChangesGuard>(6);
            // The guard gets the current _form reference. EditPackage and ResetForm replace that
            // object rather than changing it, so after either call the guard receives a different
            // instance on the next render.
            __builder2.AddComponentParameter(7, "Model", (object)RuntimeHelpers.TypeCheck<object>((object)_form));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(8, "\r\n");
            __builder2.OpenComponent<MudPaper>(9);
            __builder2.AddComponentParameter(10, "Class", (object)"pa-4 mb-4");
            __builder2.AddComponentParameter(11, "Elevation", (object)RuntimeHelpers.TypeCheck<int>(2));
            __builder2.AddAttribute(12, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
            {
                __builder3.OpenComponent<MudText>(13);
                __builder3.AddComponentParameter(14, "Typo", (object)RuntimeHelpers.TypeCheck<Typo>(Typo.h6));
                __builder3.AddComponentParameter(15, "Class", (object)"mb-3");
                __builder3.AddAttribute(16, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    // The heading follows _isEditing, so it switches between the edit and add text
                    // on the render after EditPackage or ResetForm.
                    __builder4.AddContent(17, (object)(_isEditing ? (string)((IStringLocalizer)((object)L))["EditPackage"] : (string)((IStringLocalizer)((object)L))["AddPackage"]));
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(18, "\r\n    ");
                // Items sit on a 12-unit grid: on extra-small screens each item takes the full
                // width (xs 12). From sm up, name (4) and description (8) fill one row, the four
                // 3-wide fields fill the next, and the Active switch and the button row wrap
                // below.
                __builder3.OpenComponent<MudGrid>(19);
                __builder3.AddAttribute(20, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.OpenComponent<MudItem>(21);
                    __builder4.AddComponentParameter(22, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(23, "sm", (object)RuntimeHelpers.TypeCheck<int>(4));
                    __builder4.AddAttribute(24, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Two-way binding for the name: the field shows _form.Name and the change
                        // callback writes the typed text back into _form.Name, which is the value
                        // SavePackage checks for blank input.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudTextField_0<string>(__builder5, 25, 26, true, 27, Variant.Outlined, 28, (string)((IStringLocalizer)L)["PackageName"], 29, true, 30, (string)((IStringLocalizer)L)["Required"], 31, _form.Name, 32, EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<string>)delegate (string __value)
                        {
                            _form.Name = __value;
                        }, _form.Name)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(33, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(34);
                    __builder4.AddComponentParameter(35, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(36, "sm", (object)RuntimeHelpers.TypeCheck<int>(8));
                    __builder4.AddAttribute(37, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Description is bound the same way. SavePackage does not check it, so it
                        // may be left empty.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudTextField_1<string>(__builder5, 38, 39, Variant.Outlined, 40, (string)((IStringLocalizer)L)["Description"], 41, _form.Description, 42, EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<string>)delegate (string __value)
                        {
                            _form.Description = __value;
                        }, _form.Description)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(43, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(44);
                    __builder4.AddComponentParameter(45, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(46, "sm", (object)RuntimeHelpers.TypeCheck<int>(3));
                    __builder4.AddAttribute(47, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Session count is bound as int, so the field always holds a number that
                        // flows straight into _form.SessionCount.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudNumericField_2<int>(__builder5, 48, 49, Variant.Outlined, 50, (string)((IStringLocalizer)L)["SessionCount"], 51, 1, 52, _form.SessionCount, 53, EventCallback.Factory.Create<int>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<int>)delegate (int __value)
                        {
                            _form.SessionCount = __value;
                        }, _form.SessionCount)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(54, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(55);
                    __builder4.AddComponentParameter(56, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(57, "sm", (object)RuntimeHelpers.TypeCheck<int>(3));
                    __builder4.AddAttribute(58, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Price is bound as decimal. The "N2" .NET format string shows two
                        // decimals with group separators, for example 1234.5 as 1,234.50 in an
                        // English culture.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudNumericField_3<decimal>(__builder5, 59, 60, Variant.Outlined, 61, (string)((IStringLocalizer)L)["Price"], 62, "N2", 63, decimal.Zero, 64, _form.Price, 65, EventCallback.Factory.Create<decimal>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<decimal>)delegate (decimal __value)
                        {
                            _form.Price = __value;
                        }, _form.Price)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(66, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(67);
                    __builder4.AddComponentParameter(68, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(69, "sm", (object)RuntimeHelpers.TypeCheck<int>(3));
                    __builder4.AddAttribute(70, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Validity is bound as int?, so the form can carry no value at all; a null
                        // ValidityDays is what the table later shows as ∞.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudNumericField_4<int?>(__builder5, 71, 72, Variant.Outlined, 73, (string)((IStringLocalizer)L)["ValidityDays"], 74, 1, 75, _form.ValidityDays, 76, EventCallback.Factory.Create<int?>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<int?>)delegate (int? __value)
                        {
                            _form.ValidityDays = __value;
                        }, _form.ValidityDays)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(77, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(78);
                    __builder4.AddComponentParameter(79, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(80, "sm", (object)RuntimeHelpers.TypeCheck<int>(3));
                    __builder4.AddAttribute(81, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // Clinic type is bound as int? rather than the enum. Each option below
                        // therefore casts its enum member to int so the selected value matches the
                        // binding type.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudSelect_5<int?>(__builder5, 82, 83, Variant.Outlined, 84, (string)((IStringLocalizer)L)["ClinicType"], 85, true, 86, _form.ClinicType, 87, EventCallback.Factory.Create<int?>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<int?>)delegate (int? __value)
                        {
                            _form.ClinicType = __value;
                        }, _form.ClinicType)), 88, (RenderFragment)delegate (RenderTreeBuilder __builder6)
                        {
                            // Reads every ClinicType member on each render, so a newly added enum
                            // member appears as an option without other changes here.
                            Data.Models.ClinicType[] clinicTypes = Enum.GetValues<Data.Models.ClinicType>();
                            for (int i = 0; i < clinicTypes.Length; i++)
                            {
                                Data.Models.ClinicType ct = clinicTypes[i];
                                // The same sequence numbers are reused on every loop pass, which
                                // Blazor allows for repeated content. With no key, the options are
                                // matched between renders by position.
                                global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudSelectItem_6<int?>(__builder6, 89, 90, (int)ct, 91, (RenderFragment)delegate (RenderTreeBuilder __builder7)
                                {
                                    // The option label is the member's name used as a localizer
                                    // key; for example, a member named Clinic looks up the
                                    // resource "Clinic".
                                    __builder7.AddContent(92, (object)((IStringLocalizer)L)[ct.ToString()]);
                                });
                            }
                        });
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(93, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(94);
                    __builder4.AddComponentParameter(95, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(96, "sm", (object)RuntimeHelpers.TypeCheck<int>(3));
                    __builder4.AddAttribute(97, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        // The Active switch writes straight into _form.IsActive, and that value
                        // drives the Active or Inactive pill in the table after the next save and
                        // reload.
                        global::__Blazor.ValmeRex.Shared.UI.Pages.BillingPackages.TypeInference.CreateMudSwitch_7<bool>(__builder5, 98, 99, (string)((IStringLocalizer)L)["Active"], 100, Color.Success, 101, _form.IsActive, 102, EventCallback.Factory.Create<bool>((object)this, RuntimeHelpers.CreateInferredEventCallback(this, (Action<bool>)delegate (bool __value)
                        {
                            _form.IsActive = __value;
                        }, _form.IsActive)));
                    });
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(103, "\r\n        ");
                    __builder4.OpenComponent<MudItem>(104);
                    __builder4.AddComponentParameter(105, "xs", (object)RuntimeHelpers.TypeCheck<int>(12));
                    __builder4.AddComponentParameter(106, "Class", (object)"d-flex gap-2");
                    __builder4.AddAttribute(107, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                    {
                        __builder5.OpenComponent<MudButton>(108);
                        __builder5.AddComponentParameter(109, "Variant", (object)RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
                        __builder5.AddComponentParameter(110, "Color", (object)RuntimeHelpers.TypeCheck<Color>(Color.Primary));
                        // Save runs SavePackage as an async EventCallback, so the component
                        // re-renders when the task finishes and picks up the reset form and
                        // reloaded list.
                        __builder5.AddComponentParameter(111, "OnClick", (object)RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<Task>(SavePackage))));
                        __builder5.AddAttribute(112, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder6)
                        {
                            __builder6.AddContent(113, (object)(_isEditing ? (string)((IStringLocalizer)L)["Update"] : (string)((IStringLocalizer)L)["Save"]));
                        });
                        __builder5.CloseComponent();
                        // Cancel exists only while editing. ResetForm throws away the copied
                        // values without calling the service, so the stored package stays as it
                        // was.
                        if (_isEditing)
                        {
                            __builder5.OpenComponent<MudButton>(114);
                            __builder5.AddComponentParameter(115, "Variant", (object)RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
                            __builder5.AddComponentParameter(116, "OnClick", (object)RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(ResetForm))));
                            __builder5.AddAttribute(117, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder6)
                            {
                                __builder6.AddContent(118, (object)(string)((IStringLocalizer)L)["Cancel"]);
                            });
                            __builder5.CloseComponent();
                        }
                    });
                    __builder4.CloseComponent();
                });
                __builder3.CloseComponent();
            });
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(119, "\r\n\r\n\r\n");
            // The table is given _packages directly. After LoadPackages assigns a new list, the
            // next render passes that new list, and _loading drives the table's loading state.
            __builder2.OpenComponent<DataTable<BillingPackageDto>>(120);
            __builder2.AddComponentParameter(121, "Items", (object)RuntimeHelpers.TypeCheck<IEnumerable<BillingPackageDto>>((IEnumerable<BillingPackageDto>)_packages));
            __builder2.AddComponentParameter(122, "Loading", (object)RuntimeHelpers.TypeCheck<bool>(_loading));
            __builder2.AddComponentParameter(123, "ShowSearch", (object)RuntimeHelpers.TypeCheck<bool>(false));
            __builder2.AddComponentParameter(124, "CountLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["BillingPackages"]));
            __builder2.AddComponentParameter(125, "EmptyTitle", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["NoPackagesYet"]));
            // SVG markup passed as the icon for the empty state.
            __builder2.AddComponentParameter(126, "EmptyIcon", (object)RuntimeHelpers.TypeCheck<string>("<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M19,20H5V9h14V20z M20,7H4V4h16V7z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"12\"/></g></g>"));
            __builder2.AddAttribute(127, "HeaderContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
            {
                __builder3.OpenComponent<MudTh>(128);
                __builder3.AddAttribute(129, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(130, (object)(string)((IStringLocalizer)L)["PackageName"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(131, "\r\n        ");
                __builder3.OpenComponent<MudTh>(132);
                __builder3.AddAttribute(133, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(134, (object)(string)((IStringLocalizer)L)["SessionCount"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(135, "\r\n        ");
                __builder3.OpenComponent<MudTh>(136);
                __builder3.AddAttribute(137, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(138, (object)(string)((IStringLocalizer)L)["Price"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(139, "\r\n        ");
                __builder3.OpenComponent<MudTh>(140);
                __builder3.AddAttribute(141, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(142, (object)(string)((IStringLocalizer)L)["ValidityDays"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(143, "\r\n        ");
                __builder3.OpenComponent<MudTh>(144);
                __builder3.AddAttribute(145, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(146, (object)(string)((IStringLocalizer)L)["ClinicType"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(147, "\r\n        ");
                __builder3.OpenComponent<MudTh>(148);
                __builder3.AddAttribute(149, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(150, (object)(string)((IStringLocalizer)L)["Status"]);
                });
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(151, "\r\n        ");
                __builder3.OpenComponent<MudTh>(152);
                __builder3.AddAttribute(153, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                {
                    __builder4.AddContent(154, (object)(string)((IStringLocalizer)L)["Actions"]);
                });
                __builder3.CloseComponent();
            });
            // Called once per package. context is that row's BillingPackageDto, and the Edit and
            // Delete lambdas below capture it so each button acts on its own row.
            __builder2.AddAttribute(155, "RowTemplate", (RenderFragment<BillingPackageDto>)delegate (BillingPackageDto context)
            {
                return (RenderFragment)delegate (RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<MudTd>(156);
                    __builder3.AddComponentParameter(157, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["PackageName"]));
                    __builder3.AddAttribute(158, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.AddContent(159, (object)context.Name);
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(160, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(161);
                    __builder3.AddComponentParameter(162, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["SessionCount"]));
                    __builder3.AddAttribute(163, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.AddContent(164, (object)context.SessionCount);
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(165, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(166);
                    __builder3.AddComponentParameter(167, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["Price"]));
                    __builder3.AddAttribute(168, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        // The table formats price through the injected CurrencyFormatter, while
                        // the form field uses the N2 format string.
                        __builder4.AddContent(169, (object)Money.Format(context.Price));
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(170, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(171);
                    __builder3.AddComponentParameter(172, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["ValidityDays"]));
                    __builder3.AddAttribute(173, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        // A null ValidityDays shows ∞; for example 30 shows "30" and no value
                        // shows "∞".
                        __builder4.AddContent(174, context.ValidityDays?.ToString() ?? "∞");
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(175, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(176);
                    __builder3.AddComponentParameter(177, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["ClinicType"]));
                    __builder3.AddAttribute(178, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        // When the row has no ClinicTypeName, the localized "Any" text is shown.
                        __builder4.AddContent(179, (object)(context.ClinicTypeName ?? (string)((IStringLocalizer)L)["Any"]));
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(180, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(181);
                    __builder3.AddComponentParameter(182, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["Status"]));
                    __builder3.AddAttribute(183, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        // Exactly one pill is shown per row: a success tone for active packages
                        // and a muted tone for inactive ones.
                        if (context.IsActive)
                        {
                            __builder4.OpenComponent<StatusPill>(184);
                            __builder4.AddComponentParameter(185, "Tone", (object)RuntimeHelpers.TypeCheck<StatusTone>(StatusTone.Success));
                            __builder4.AddComponentParameter(186, "Label", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["Active"]));
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            __builder4.OpenComponent<StatusPill>(187);
                            __builder4.AddComponentParameter(188, "Tone", (object)RuntimeHelpers.TypeCheck<StatusTone>(StatusTone.Muted));
                            __builder4.AddComponentParameter(189, "Label", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["Inactive"]));
                            __builder4.CloseComponent();
                        }
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(190, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(191);
                    __builder3.AddComponentParameter(192, "DataLabel", (object)RuntimeHelpers.TypeCheck<string>((string)((IStringLocalizer)L)["Actions"]));
                    __builder3.AddAttribute(193, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.OpenComponent<MudIconButton>(194);
                        __builder4.AddComponentParameter(195, "Icon", (object)RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>"));
                        __builder4.AddComponentParameter(196, "Size", (object)RuntimeHelpers.TypeCheck<Size>(Size.Small));
                        // Edit is synchronous. It only loads the row into the form, so nothing is
                        // saved until Save or Update is clicked.
                        __builder4.AddComponentParameter(197, "OnClick", (object)RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Action)(() =>
                        {
                            EditPackage(context);
                        }))));
                        // The same localized Edit text is passed for both title and aria-label,
                        // because the icon-only button shows no text.
                        __builder4.AddComponentParameter(198, "title", (object)((IStringLocalizer)L)["Edit"]);
                        __builder4.AddComponentParameter(199, "aria-label", (object)((IStringLocalizer)L)["Edit"]);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(200, "\r\n            ");
                        __builder4.OpenComponent<MudIconButton>(201);
                        __builder4.AddComponentParameter(202, "Icon", (object)RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>"));
                        __builder4.AddComponentParameter(203, "Size", (object)RuntimeHelpers.TypeCheck<Size>(Size.Small));
                        __builder4.AddComponentParameter(204, "Color", (object)RuntimeHelpers.TypeCheck<Color>(Color.Error));
                        // Delete returns the task from DeletePackage, so the EventCallback awaits
                        // the confirmation dialog and the service call before re-rendering.
                        __builder4.AddComponentParameter(205, "OnClick", (object)RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Func<Task>)(() =>
                        {
                            return DeletePackage(context);
                        }))));
                        __builder4.AddComponentParameter(206, "title", (object)((IStringLocalizer)L)["Delete"]);
                        __builder4.AddComponentParameter(207, "aria-label", (object)((IStringLocalizer)L)["Delete"]);
                        __builder4.CloseComponent();
                    });
                    __builder3.CloseComponent();
                };
            });
            __builder2.CloseComponent();
        });
        __builder.CloseComponent();
    }
    /// <summary>
    /// The first render happens before this await completes, with _loading true and an empty
    /// _packages list, so the table opens in its loading state.
    /// </summary>
    protected override async Task OnInitializedAsync() => await LoadPackages();
    /// <summary>
    /// Fetches all packages and swaps them into the table. SavePackage and DeletePackage call it
    /// again after a successful change, so the table always reflects the service rather than local
    /// edits.
    /// </summary>
    private async Task LoadPackages()
    {
        // Sets the loading flag again for reloads, so the table shows loading during each refresh
        // and not only during the first one.
        _loading = true;
        OperationResult<IEnumerable<BillingPackageDto>> result = await PackageService.GetAllPackagesAsync();
        // Only a valid result replaces _packages; after a failed fetch the previously shown list
        // stays and no message appears.
        if (result.Valid)
            _packages = result.Response.ToList();
        // Cleared whether or not the fetch was valid, so the table leaves its loading state in
        // both cases.
        _loading = false;
    }

    /// <summary>
    /// Saves the form as a new or updated package, reports the outcome in a snackbar, and on
    /// success clears the form and reloads the table.
    /// </summary>
    private async Task SavePackage()
    {
        // A null, empty or whitespace-only name returns at once, with no service call and no
        // message.
        if (string.IsNullOrWhiteSpace(_form.Name))
            return;

        // The branch depends on _isEditing. An update sends the Id that EditPackage copied into
        // _form, while a create sends a form built by ResetForm or the field initializer.
        OperationResult<BillingPackageDto> result = _isEditing
            ? await PackageService.UpdatePackageAsync(_form)
            : await PackageService.CreatePackageAsync(_form);
        if (result.Valid)
        {
            // The message is chosen before ResetForm runs because ResetForm sets _isEditing to
            // false. With the two steps swapped, a successful update would report PackageCreated.
            Snackbar.Add(_isEditing ? L["PackageUpdated"] : L["PackageCreated"], Severity.Success);
            // The form is reset before the reload, so the title and buttons are back in add mode
            // by the time the refreshed list renders.
            ResetForm();
            await LoadPackages();
        }
        else
        {
            // On failure the form keeps its contents and edit mode, so the entered values can be
            // corrected and saved again; the text comes from the result's error message.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Copies each field of the row into a new BillingPackageCreateUpdateDto. Typing in the form
    /// therefore changes only the copy, and the row shown in the table stays as loaded until a save
    /// and reload.
    /// </summary>
    private void EditPackage(BillingPackageDto dto)
    {
        _form = new BillingPackageCreateUpdateDto
        {
            Id = dto.Id,
            Name = dto.Name,
            Description = dto.Description,
            SessionCount = dto.SessionCount,
            Price = dto.Price,
            ValidityDays = dto.ValidityDays,
            ClinicType = dto.ClinicType,
            IsActive = dto.IsActive,
        };
        // Set after the copy, so the next render shows the edit title, the Update label and the
        // Cancel button for this package.
        _isEditing = true;
    }

    /// <summary>
    /// Deletes one package after the user confirms, then reloads the table or shows the service
    /// error.
    /// </summary>
    private async Task DeletePackage(BillingPackageDto dto)
    {
        // The confirmation dialog shows the package name. If the user declines, the method returns
        // without calling the service or showing a message.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, dto.Name))
            return;
        // Deletes by Id only; the rest of the row's data is not sent.
        OperationResult result = await PackageService.DeletePackageAsync(dto.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["PackageDeleted"], Severity.Success);
            // A successful delete reloads the whole list from the service instead of removing the
            // row locally.
            await LoadPackages();
        }
        else
        {
            // On failure the list is not reloaded and the row stays visible.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Leaves edit mode by replacing _form with a new instance, which has whatever defaults
    /// BillingPackageCreateUpdateDto gives, and clearing _isEditing. Save success and the Cancel
    /// button both use it.
    /// </summary>
    private void ResetForm()
    {
        _form = new BillingPackageCreateUpdateDto();
        _isEditing = false;
    }
    /// <summary>
    /// Formats prices in the table's price column.
    /// </summary>
    [Inject]
    private CurrencyFormatter Money { get; set; }
    /// <summary>
    /// Source of every label, message and option text on the page, looked up by resource key.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; }
    /// <summary>
    /// Passed to DialogConfirmations so DeletePackage can ask before deleting.
    /// </summary>
    [Inject]
    private IDialogService DialogService { get; set; }
    /// <summary>
    /// Shows the success and error messages after saves and deletes.
    /// </summary>
    [Inject]
    private ISnackbar Snackbar { get; set; }
    /// <summary>
    /// Backing service for loading, creating, updating and deleting packages; each call returns an
    /// OperationResult checked through Valid.
    /// </summary>
    [Inject]
    private IBillingPackageService PackageService { get; set; }
    /// <summary>
    /// Starts as an empty list so the table has items before the first load. LoadPackages replaces
    /// the whole list rather than editing it in place.
    /// </summary>
    private List<BillingPackageDto> _packages = new List<BillingPackageDto>();
    /// <summary>
    /// The single form object shared by the field bindings, SavePackage and the unsaved-changes
    /// guard. It is replaced by EditPackage and ResetForm, never cleared field by field.
    /// </summary>
    private BillingPackageCreateUpdateDto _form = new BillingPackageCreateUpdateDto();
    /// <summary>
    /// Starts true so the render before OnInitializedAsync's fetch completes shows the table as
    /// loading instead of as empty.
    /// </summary>
    private bool _loading = true;
}
