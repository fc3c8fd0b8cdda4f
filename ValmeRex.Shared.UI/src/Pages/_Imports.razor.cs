/*
 * Declares the namespaces shared by the pages and marks the _Imports type with Authorize,
 * requiring signed-in users.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Pages;
using ValmeRex.Shared.UI.Pages.WhatsApp;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
public class _Imports;
