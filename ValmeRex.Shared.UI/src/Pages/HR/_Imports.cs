/*
 * Imports shared namespaces, including a static import of RenderMode, into the HR pages namespace
 * and turns off analyzer warning ASP0014 from here on, then declares an _Imports class carrying
 * Authorize attributes whose only method does nothing.
 */
#pragma warning disable ASP0014
using Microsoft.AspNetCore.Components.Authorization;
using ValmeRex.Services.Remoting;
using ValmeRex.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MudBlazor;
using MudBlazor.Services;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using System.Net.Http;

namespace ValmeRex.Shared.UI.Pages.HR
{
    [Authorize]
    [Authorize]
    public class _Imports
    {
        /// <summary>
        /// The body is empty, so calling Execute has no effect and returns at once.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
