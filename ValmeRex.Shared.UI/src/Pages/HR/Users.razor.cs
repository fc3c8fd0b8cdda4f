/*
 * Sends the user elsewhere as soon as /users is opened: only authenticated users in the
 * Administrator role can reach it, and on initialization it navigates to the roles tab of the
 * employees page without rendering content of its own.
 */
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services.Remoting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MudBlazor.Services;

namespace ValmeRex.Shared.UI.Pages.HR
{
    /// <summary>
    /// All stacked Authorize attributes apply together, so the Administrator role check is the only
    /// condition added beyond being authenticated.
    /// </summary>
    [Authorize]
    [Authorize]
    [Authorize(Roles = "Administrator")]
    [HybridPageAccess(RemoteAccess.Administration)]
    [Route("/users")]
    public class Users : ComponentBase
    {
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        protected override void OnInitialized()
        {
            // replace: true overwrites the /users history entry, so pressing Back skips it instead
            // of landing on this redirect again.
            NavigationManager.NavigateTo("employees?tab=roles", replace: true);
        }
    }
}
