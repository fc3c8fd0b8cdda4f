/*
 * Declares the _Imports class in the Documents pages namespace, marked for authorization, with one
 * empty protected Execute method.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using ValmeRex.Services;
using ValmeRex.Sync.Client;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using ValmeRex.Shared.UI.Pages.Documents;
namespace ValmeRex.Shared.UI.Pages.Documents
{
    /// <summary>
    /// With no policy or roles given, ASP.NET Core's Authorize requires only an authenticated user.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class _Imports
    {
        /// <summary>
        /// Takes nothing, returns nothing, and has no effect when called.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
