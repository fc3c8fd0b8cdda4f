/*
 * Declares an empty class in the scheduling pages namespace that carries only authorization
 * attributes.
 */
using ValmeRex.Shared.UI.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using static Microsoft.AspNetCore.Components.Web.RenderMode;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// With no policy or roles given, this attribute requires only an authenticated user.
/// </summary>
[Authorize]
[Authorize]
public class _Imports
{
}
