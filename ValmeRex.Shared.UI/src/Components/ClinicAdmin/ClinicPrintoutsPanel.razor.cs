/*
 * Edits a clinic's printout settings, which are stored as string values under "clinic." keys
 * through IUserSettingsService. OnInitializedAsync waits for the session, loads the stored values
 * into private fields and then clears _loading. BuildRenderTree then stops showing a progress bar
 * and shows a Section with text fields, toggles and a save button. Each input's change callback
 * writes straight into its field. SaveAsync sends all six keys back in one call and reports the
 * outcome in a snackbar, with _busy disabling the button while the call is pending.
 */
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.ClinicAdmin
{
    public class ClinicPrintoutsPanel : ComponentBase
    {
        /// <summary>
        /// Raw SVG path markup, passed as icon content to MudIcon and to the save button's
        /// StartIcon.
        /// </summary>
        private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
        private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";

        /// <summary>
        /// Set only while SaveAsync is awaiting and bound to the button's Disabled parameter, so a
        /// second click cannot start an overlapping save.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Starts true because the component can render before OnInitializedAsync finishes its
        /// awaits. It is cleared in a finally block, so the form still appears after a failed load.
        /// </summary>
        private bool _loading = true;

        /// <summary>
        /// Null means "use the tenant's name". Loading nulls it when the stored value is empty or
        /// equals the tenant name, and the field then shows that name as its placeholder.
        /// </summary>
        private string? _printName;
        private string? _prescriptionHeader;
        private string? _prescriptionFooter;
        private bool _showLogo;
        /// <summary>
        /// These defaults survive when the stored value is missing or is not a valid boolean.
        /// </summary>
        private bool _showPatientAge = true;
        private bool _showDoctorSignature = true;

        [Inject] private AppSessionState Session { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IUserSettingsService SettingsService { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The progress bar uses sequence numbers 0–2 and the Section uses 3–8, so the two
            // branches never share a sequence number.
            if (_loading)
            {
                builder.OpenComponent<MudProgressLinear>(0);
                builder.AddComponentParameter(1, "Indeterminate", true);
                builder.AddComponentParameter(2, "Color", Color.Primary);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<Section>(3);
            builder.AddComponentParameter(4, "Title", L["PrintingSettings"].Value);
            builder.AddComponentParameter(5, "Description", L["SettingsPrescription"].Value);
            builder.AddComponentParameter(6, "Bordered", true);
            // Method groups are wrapped as RenderFragments, so they read the current field values
            // each time the Section renders them.
            builder.AddAttribute(7, "Actions", (RenderFragment)RenderActions);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "settings-icon");
            builder.OpenComponent<MudIcon>(2);
            builder.AddComponentParameter(3, "Icon", PrintIcon);
            builder.AddComponentParameter(4, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "settings-fields");

            // With no selected tenant the placeholder is null, and AddTextField then omits that
            // parameter.
            AddTextField(builder, 2, L["NameOnPrintouts"].Value, _printName, v => _printName = v,
                placeholder: Session.SelectedTenant?.Name, helperText: L["NameOnPrintoutsHint"].Value);
            AddTextField(builder, 3, L["PrescriptionHeader"].Value, _prescriptionHeader, v => _prescriptionHeader = v, lines: 2);
            AddTextField(builder, 4, L["PrescriptionFooter"].Value, _prescriptionFooter, v => _prescriptionFooter = v, lines: 2);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "settings-toggles");
            AddToggle(builder, 7, L["ShowClinicLogo"].Value, _showLogo, v => _showLogo = v);
            AddToggle(builder, 8, L["ShowPatientAge"].Value, _showPatientAge, v => _showPatientAge = v);
            AddToggle(builder, 9, L["ShowDoctorSignature"].Value, _showDoctorSignature, v => _showDoctorSignature = v);
            builder.CloseElement();

            // Closes the settings-fields div, so the actions div below is its sibling and not
            // nested inside it.
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "settings-actions");
            builder.OpenComponent<MudButton>(12);
            builder.AddComponentParameter(13, "Variant", Variant.Filled);
            builder.AddComponentParameter(14, "Color", Color.Primary);
            builder.AddComponentParameter(15, "StartIcon", SaveIcon);
            builder.AddComponentParameter(16, "Disabled", _busy);
            // Creating the callback with this as receiver re-renders the panel after SaveAsync,
            // which is how the _busy changes reach the button.
            builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(0, L["SaveChanges"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> setValue,
            int? lines = null, string? placeholder = null, string? helperText = null)
        {
            // The region gives each call its own sequence space, so the inner numbers 0–8 can
            // repeat across calls while the outer sequence tells them apart.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Label", label);
            // Optional parameters are skipped when null, leaving MudTextField's own defaults in
            // place. The sequence numbers stay fixed whether or not a parameter is added, which
            // the render diff relies on.
            if (placeholder is not null)
            {
                builder.AddComponentParameter(2, "Placeholder", placeholder);
            }
            if (helperText is not null)
            {
                builder.AddComponentParameter(3, "HelperText", helperText);
            }
            if (lines.HasValue)
            {
                builder.AddComponentParameter(4, "Lines", lines.Value);
            }
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Margin", Margin.Dense);
            builder.AddComponentParameter(7, "Value", value);
            // The setter updates the backing field, and the component-bound callback re-renders so
            // the next Value matches what was typed.
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddToggle(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "settings-toggle");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "settings-toggle__label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenComponent<MudSwitch<bool>>(5);
            builder.AddComponentParameter(6, "Color", Color.Primary);
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The session must be ready before SelectedTenant is read, both here and in the name
            // comparison below.
            await Session.EnsureInitializedAsync();

            try
            {
                // Returned keys keep the "clinic." prefix, as the lookups below expect.
                var s = await SettingsService.GetSettingsByPrefixAsync("clinic.");

                _printName = s.GetValueOrDefault("clinic.name");
                // The comparison is ordinal. For example, a stored "Acme" with tenant "Acme"
                // becomes null and shows as an empty field with placeholder "Acme", while a stored
                // "acme" is kept.
                if (string.IsNullOrEmpty(_printName) || string.Equals(_printName, Session.SelectedTenant?.Name, StringComparison.Ordinal))
                {
                    _printName = null;
                }
                _prescriptionHeader = s.GetValueOrDefault("clinic.prescriptionHeader");
                _prescriptionFooter = s.GetValueOrDefault("clinic.prescriptionFooter");
                // A missing key yields null and TryParse returns false, so the default is kept.
                // Values such as "True" or "false" parse case-insensitively.
                if (bool.TryParse(s.GetValueOrDefault("clinic.showLogo"), out var l)) _showLogo = l;
                if (bool.TryParse(s.GetValueOrDefault("clinic.showPatientAge"), out var a)) _showPatientAge = a;
                if (bool.TryParse(s.GetValueOrDefault("clinic.showDoctorSignature"), out var d)) _showDoctorSignature = d;
            }
            catch (Exception ex)
            {
                // On a load failure, any fields not yet assigned keep their defaults and the
                // message is shown as an error.
                Snackbar.Add(ex.Message, Severity.Error);
            }
            finally
            {
                _loading = false;
            }
        }

        private async Task SaveAsync()
        {
            _busy = true;
            try
            {
                // A blank name is saved as null, and other names are trimmed (for example, "  Acme
                // " becomes "Acme"). Header and footer are sent exactly as typed. bool.ToString
                // writes "True" or "False", which the loader's TryParse reads back.
                await SettingsService.SetSettingsAsync(new Dictionary<string, string?>
                {
                    ["clinic.name"] = string.IsNullOrWhiteSpace(_printName) ? null : _printName.Trim(),
                    ["clinic.prescriptionHeader"] = _prescriptionHeader,
                    ["clinic.prescriptionFooter"] = _prescriptionFooter,
                    ["clinic.showLogo"] = _showLogo.ToString(),
                    ["clinic.showPatientAge"] = _showPatientAge.ToString(),
                    ["clinic.showDoctorSignature"] = _showDoctorSignature.ToString()
                });
                Snackbar.Add(L["PrintingSettingsSaved"], Severity.Success);
            }
            catch (Exception ex)
            {
                // A failed save keeps the user's edits in the fields, so they can retry.
                Snackbar.Add(ex.Message, Severity.Error);
            }
            finally
            {
                // Runs on both success and failure, so the button is always re-enabled.
                _busy = false;
            }
        }
    }
}
