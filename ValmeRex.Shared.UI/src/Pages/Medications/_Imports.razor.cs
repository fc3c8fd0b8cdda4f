/*
 * Declares an empty class marked with the Authorize attribute.
 */
using Microsoft.AspNetCore.Authorization;

namespace ValmeRex.Shared.UI.Pages.Medications
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class _Imports
    {
        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
