/*
 * Gathers the namespaces used by the Communication pages and declares a public `_Imports` class
 * that carries authorization attributes. Warning 1591, for missing XML comments on public members,
 * is switched off for the class and switched back on at the end.
 */
#pragma warning disable 1591

namespace ValmeRex.Shared.UI.Pages.Communication
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Authorization;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Web.Virtualization;
    using global::Microsoft.JSInterop;
    using global::System.Text.Json;
    using global::MudBlazor;
    using global::ValmeRex.Shared.UI;
    using global::ValmeRex.Shared.UI.Services;
    using global::ValmeRex.Sync.Client.Services;
    /// <summary>
    /// Both attributes have no arguments, so each asks for the default authorization policy, with
    /// no roles or named policy.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute()]
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute()]
    public class _Imports
    {
        /// <summary>
        /// The body is empty, so a call does nothing and returns at once.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
#pragma warning restore 1591
