/*
 * Renders a bottom navigation bar only when a tenant is selected and that tenant does not require
 * setup; otherwise it renders nothing. A Home link always appears inside the bar. After it come
 * links for the patients, bookings and visits pages, each gated by Session.IsModuleEnabled with
 * its own module key. Last is a More button that invokes the parent's OnMore callback. Labels come
 * from the localizer, and each link uses NavLink to add an active class when its route matches.
 * The component holds no state of its own and re-reads the session on every render.
 */
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// Compact bottom navigation with the most-used destinations, each shown only
/// when its module is enabled, plus a "More" button.
/// </summary>
public class BottomNav : ComponentBase
{
    [Parameter]
    public EventCallback OnMore { get; set; }
    [Inject]
    private AppSessionState Session { get; set; } = null!;
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The null check comes first, so RequiresSetup is only read on a selected tenant. If
        // either condition fails, the whole bar is left unrendered, including More.
        if (Session.SelectedTenant != null && !Session.SelectedTenant.RequiresSetup)
        {
            __builder.OpenElement(0, "nav");
            __builder.AddAttribute(1, "class", "shell-bottom-nav");
            __builder.AddAttribute(2, "aria-label", (string)L["Menu"]);
            __builder.OpenComponent<NavLink>(3);
            __builder.AddComponentParameter(4, "href", "");
            // An empty href resolves to the app base path. NavLinkMatch.All makes Home active only
            // on that exact URL; prefix matching would mark it active on every page, since every
            // URL starts with the base.
            __builder.AddComponentParameter(5, "Match", NavLinkMatch.All);
            __builder.AddComponentParameter(6, "class", "shell-bottom-nav__item");
            // NavLink adds this class to the anchor while its href matches the current location
            // and removes it after navigating away.
            __builder.AddComponentParameter(7, "ActiveClass", "shell-bottom-nav__item--active");
            __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<MudBlazor.MudIcon>(9);
                // Icon takes raw SVG inner markup, which MudIcon places inside its own svg
                // element.
                __builder2.AddComponentParameter(10, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(11, "\n            ");
                __builder2.OpenElement(12, "span");
                __builder2.AddContent(13, (string)L["Home"]);
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            // Module keys are plain strings passed to the session. A disabled module drops its
            // link entirely instead of showing it disabled, so the bar holds between one and four
            // links plus More.
            if (Session.IsModuleEnabled("Patients"))
            {
                __builder.OpenComponent<NavLink>(14);
                // With no explicit Match, NavLink uses prefix matching, so this link stays active
                // on deeper routes under patients.
                __builder.AddComponentParameter(15, "href", "patients");
                __builder.AddComponentParameter(16, "class", "shell-bottom-nav__item");
                __builder.AddComponentParameter(17, "ActiveClass", "shell-bottom-nav__item--active");
                __builder.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<MudBlazor.MudIcon>(19);
                    __builder2.AddComponentParameter(20, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>");
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(21, "\n                ");
                    __builder2.OpenElement(22, "span");
                    __builder2.AddContent(23, (string)L["Patients"]);
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            // Same gating pattern as Patients, keyed on Bookings. Its label uses the Appointments
            // string instead of the module name.
            if (Session.IsModuleEnabled("Bookings"))
            {
                __builder.OpenComponent<NavLink>(24);
                __builder.AddComponentParameter(25, "href", "bookings");
                __builder.AddComponentParameter(26, "class", "shell-bottom-nav__item");
                __builder.AddComponentParameter(27, "ActiveClass", "shell-bottom-nav__item--active");
                __builder.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<MudBlazor.MudIcon>(29);
                    __builder2.AddComponentParameter(30, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>");
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(31, "\n                ");
                    __builder2.OpenElement(32, "span");
                    __builder2.AddContent(33, (string)L["Appointments"]);
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            // Gated by the Examinations module, but the link goes to all-visits and is labelled
            // with NavVisits, so key, route and label all differ.
            if (Session.IsModuleEnabled("Examinations"))
            {
                __builder.OpenComponent<NavLink>(34);
                __builder.AddComponentParameter(35, "href", "all-visits");
                __builder.AddComponentParameter(36, "class", "shell-bottom-nav__item");
                __builder.AddComponentParameter(37, "ActiveClass", "shell-bottom-nav__item--active");
                __builder.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<MudBlazor.MudIcon>(39);
                    __builder2.AddComponentParameter(40, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M16,15h-3v3h-2v-3H8v-2h3v-3h2v3h3V15z\"/></g></g>");
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(41, "\n                ");
                    __builder2.OpenElement(42, "span");
                    __builder2.AddContent(43, (string)L["NavVisits"]);
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            __builder.OpenElement(44, "button");
            // An explicit button type stops the default submit behaviour HTML gives buttons inside
            // a form.
            __builder.AddAttribute(45, "type", "button");
            __builder.AddAttribute(46, "class", "shell-bottom-nav__item");
            // Converts OnMore into a mouse-event callback for onclick. An unset OnMore has no
            // delegate, so the click then has no effect.
            __builder.AddAttribute(47, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnMore));
            __builder.OpenComponent<MudBlazor.MudIcon>(48);
            __builder.AddComponentParameter(49, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>");
            __builder.CloseComponent();
            __builder.AddMarkupContent(50, "\n            ");
            __builder.OpenElement(51, "span");
            __builder.AddContent(52, (string)L["More"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
