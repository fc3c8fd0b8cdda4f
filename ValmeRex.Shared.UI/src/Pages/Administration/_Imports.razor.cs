/*
 * Requires authorization, through the Authorize attribute, on the Administration _Imports class.
 */
using Microsoft.AspNetCore.Authorization;

namespace ValmeRex.Shared.UI.Pages.Administration
{
    [Authorize]
    public class _Imports
    {
    }
}
