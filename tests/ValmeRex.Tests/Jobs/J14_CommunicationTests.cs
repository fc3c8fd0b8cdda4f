/*
 * Covers the communication features in two ways: through ICommunicationService and related
 * services directly, for sent messages, their log, template placeholders and a channel failure;
 * and through bUnit renderings of the MudBlazor pages, where buttons and fields are found by their
 * localized labels and driven on the renderer's dispatcher. The page tests do their work in one
 * tenant scope and then open a second scope of the same clinic to read back what was saved, so the
 * check goes through stored data and not through the page's own state. The cross-clinic checks
 * create a neighbour clinic and expect it to see nothing.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using MudBlazor;
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J14_CommunicationTests(ServerFixture server)
{
    [Fact]
    public async Task A_message_sent_is_logged()
    {
        var clinic = await server.CreateClinicAsync("J14 Messages");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var communication = sp.GetRequiredService<ICommunicationService>();
            // As the /communication page's send form does.
            var sent = await communication.SendMessageAsync(new SendMessageDto
            {
                RecipientName = "Laila Hassan", RecipientContact = "01001234567", Type = "SMS",
                Subject = "Results", Body = "Your lab results are ready."
            });
            // A plain SMS in a fresh clinic comes back with status Sent.
            Assert.Equal("Sent", sent.Status);

            // The log is read as the page reads its history.
            var log = Assert.Single(await communication.GetLogsAsync(), l => l.Id == sent.Id);
            // All five fields sent must come back unchanged in the log entry.
            Assert.Equal(("Laila Hassan", "01001234567", "SMS", "Results", "Your lab results are ready."),
                (log.RecipientName, log.RecipientContact, log.Type, log.Subject, log.Body));
            // Filters combine: type SMS with status Sent includes the message, while type Email
            // alone leaves it out.
            Assert.Contains(await communication.GetLogsAsync(type: "SMS", status: "Sent"), l => l.Id == sent.Id);
            Assert.DoesNotContain(await communication.GetLogsAsync(type: "Email"), l => l.Id == sent.Id);
            Assert.Equal(sent.Body, (await communication.GetLogByIdAsync(sent.Id))!.Body);
            // At least one, since the message just sent falls on today.
            Assert.True((await communication.GetStatisticsAsync()).TodaySent >= 1);

            // Another clinic sees neither the message nor this clinic's referrals.
            var patient = await J12_DocumentsTests.AddPatientAsync(sp, "Laila Hassan");
            await sp.GetRequiredService<IReferralService>().CreateReferralAsync(new ReferralDto { PatientId = patient.Id, ReferralDate = DateTime.Today, Reason = "Cardiology" });
            var neighbour = await server.CreateClinicAsync("J14 Neighbour");
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                // Looking up this message's id from the neighbour clinic yields null rather than
                // an error, and the neighbour's referral statistics count none.
                Assert.Null(await other.GetRequiredService<ICommunicationService>().GetLogByIdAsync(sent.Id));
                Assert.Equal(0, (await other.GetRequiredService<IReferralService>().GetStatisticsAsync()).TotalReferrals);
            });
        });
    }

    [Fact]
    public async Task A_template_message_fills_the_patients_placeholders_and_whatsapp_without_an_account_fails()
    {
        var clinic = await server.CreateClinicAsync("J14 Templates");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var communication = sp.GetRequiredService<ICommunicationService>();
            var patient = await J12_DocumentsTests.AddPatientAsync(sp, "Karim Templated");
            var template = await communication.CreateTemplateAsync(new CommunicationTemplateDto
            {
                Name = "Reminder", Type = "SMS", Category = "AppointmentReminder", IsActive = true, Language = "en",
                Body = "Dear {PatientName}, see you on {Day}."
            });

            // {PatientName} is filled from the patient record and {Day} from the dictionary, which
            // turns the body into the full sentence checked next.
            var sent = await communication.SendFromTemplateAsync(template.Id, patient.Id, new() { ["Day"] = "Sunday" });
            Assert.Equal("Dear Karim Templated, see you on Sunday.", sent.Body);
            // No contact was given, so the recipient comes from the patient's first phone number.
            Assert.Equal(patient.Phone01, sent.RecipientContact);
            Assert.Equal(patient.Id, Assert.Single(await communication.GetLogsAsync(patientId: patient.Id)).PatientId);
            // An unknown template id throws InvalidOperationException instead of producing a
            // failed log entry.
            await Assert.ThrowsAsync<InvalidOperationException>(() => communication.SendFromTemplateAsync(Guid.NewGuid(), patient.Id));

            // A WhatsApp message of a clinic with no connected account is logged as failed, not sent.
            var whatsapp = await communication.SendMessageAsync(new SendMessageDto
            {
                PatientId = patient.Id, RecipientName = patient.Name, RecipientContact = patient.Phone01, Type = "WhatsApp", Body = "Hello"
            });
            // With no connected account the send is recorded with status Failed and a non-empty
            // error message.
            Assert.Equal("Failed", whatsapp.Status);
            Assert.False(string.IsNullOrEmpty(whatsapp.ErrorMessage));
            // Both messages are logged for the patient, the failed one included.
            Assert.Equal(2, (await communication.GetLogsAsync(patientId: patient.Id)).Count);
        });
    }

    [Fact]
    public async Task A_template_is_created_from_the_communication_pages_dialog()
    {
        var clinic = await server.CreateClinicAsync("J14 Template Dialog");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Labels are looked up through the localizer, so the test matches the text in whatever
            // language the UI renders.
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            // The popover provider must be present for the page's MudBlazor popovers; dialogs
            // render inside the dialog provider, which is why the dialog's fields are searched
            // through dialogs and not through page.
            ui.Render<MudPopoverProvider>();
            var dialogs = ui.Render<MudDialogProvider>();
            var page = ui.Render<ValmeRex.Shared.UI.Pages.Communication.Communication>();

            // The Templates tab's "New template" opens the dialog; what it saves is listed.
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<MudTabPanel>()), TimeSpan.FromSeconds(15));
            // Panel index 1 is the second tab, the Templates tab.
            await page.InvokeAsync(() => page.FindComponent<MudTabs>().Instance.ActivatePanelAsync(1));
            // Press finds the one button whose markup holds the localized text, failing if none or
            // several match, and invokes its click on the component's dispatcher; the returned
            // task ends only when the click handler does.
            Task Press(IRenderedComponent<IComponent> where, string text) => where.InvokeAsync(() =>
                where.FindComponents<MudButton>().Single(b => b.Markup.Contains(l[text].Value)).Instance.OnClick.InvokeAsync(new()));
            page.WaitForAssertion(() => Assert.Contains(l["NewTemplate"].Value, page.Markup), TimeSpan.FromSeconds(15));
            // The handler runs until the dialog closes.
            var opened = Press(page, "NewTemplate");
            dialogs.WaitForAssertion(() => Assert.NotEmpty(dialogs.FindComponents<MudTextField<string>>()), TimeSpan.FromSeconds(15));
            // The message content field renders as a multi-line textarea, and the other fields as
            // inputs.
            AngleSharp.Dom.IElement Field(string label) =>
                dialogs.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == l[label].Value).Find(label == "MessageContent" ? "textarea" : "input");
            // InputAsync raises the input event as typing would, so the dialog's bound values
            // update.
            await dialogs.InvokeAsync(() => Field("TemplateName").InputAsync(new ChangeEventArgs { Value = "Recall visit" }));
            await dialogs.InvokeAsync(() => Field("MessageContent").InputAsync(new ChangeEventArgs { Value = "Dear {PatientName}, it is time for your check-up." }));
            await Press(dialogs, "Save");
            // Awaiting the click started before Save lets the dialog's result reach the page's
            // handler before the page's list is checked.
            await opened;
            page.WaitForAssertion(() => Assert.Contains("Recall visit", page.Markup), TimeSpan.FromSeconds(15));
        });
        // A fresh scope reads the stored template, apart from the rendered page.
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var saved = Assert.Single(await sp.GetRequiredService<ICommunicationService>().GetTemplatesAsync(), t => t.Name == "Recall visit");
            Assert.Equal("Dear {PatientName}, it is time for your check-up.", saved.Body);
            // A new template starts in the English UI's language.
            Assert.Equal("en", saved.Language);
        });
    }

    [Fact]
    public async Task Preferences_saved_after_the_patient_id_box_changes_stay_with_the_loaded_patient()
    {
        var clinic = await server.CreateClinicAsync("J14 Preferences");
        // Declared outside the first scope so that the second scope can read the second patient's
        // preferences.
        var second = Guid.Empty;
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            var preferences = sp.GetRequiredService<IPatientCommunicationPreferenceService>();
            var first = await JobSteps.CreatePatientAsync(sp, "Mona First");
            second = await JobSteps.CreatePatientAsync(sp, "Sara Second");
            JobSteps.Ok(await preferences.SavePreferencesAsync(new PatientCommunicationPreferenceDto { PatientId = first, PreferredChannel = "Email" }));
            // Each patient gets a different channel, so a save made against the wrong patient
            // would show.
            JobSteps.Ok(await preferences.SavePreferencesAsync(new PatientCommunicationPreferenceDto { PatientId = second, PreferredChannel = "WhatsApp" }));

            // /communication-preferences: the first patient's id is loaded, the box then gets the
            // second patient's id, and Save is pressed.
            await using var ui = JobSteps.Ui(sp);
            ui.Render<MudPopoverProvider>();
            var page = ui.Render<ValmeRex.Shared.UI.Pages.Communication.CommunicationPreferences>();
            // The id box is looked up anew on every call, by its localized label.
            MudTextField<string> IdBox() => page.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == l["PatientId"].Value).Instance;
            await page.InvokeAsync(() => IdBox().ValueChanged.InvokeAsync(first.ToString()));
            // Clicking the box's adornment loads the patient whose id is in the box; the Save
            // button appears only after that load.
            await page.InvokeAsync(() => IdBox().OnAdornmentClick.InvokeAsync(new()));
            page.WaitForAssertion(() => Assert.Contains(l["Save"].Value, page.Markup), TimeSpan.FromSeconds(15));
            // The box now holds the second id, but nothing is loaded for it.
            await page.InvokeAsync(() => IdBox().ValueChanged.InvokeAsync(second.ToString()));
            await page.InvokeAsync(() => page.FindComponents<MudButton>().Single(b => b.Markup.Contains(l["Save"].Value)).Instance.OnClick.InvokeAsync(new()));
        });
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var preferences = sp.GetRequiredService<IPatientCommunicationPreferenceService>();
            // The second patient's channel is still the one saved at the start, so pressing Save
            // did not write to the patient whose id was only typed into the box.
            Assert.Equal("WhatsApp", JobSteps.Ok(await preferences.GetPatientPreferencesAsync(second)).PreferredChannel);
        });
    }
}
