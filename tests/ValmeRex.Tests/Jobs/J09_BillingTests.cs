/*
 * Runs billing end to end, each test in its own new clinic. The tests cover invoice arithmetic,
 * invoice state rules, payments, cash-day closing and reopening, discount codes, statements,
 * numbering, plans, packages, insurance and report rendering. Several tests depend on the order of
 * their steps. Payments must come before the day is closed, and the closed day must then refuse
 * payments until it is reopened. Cross-tenant checks run a second clinic's scope and assert it
 * sees none of the first clinic's data. Pages are driven through bUnit using the localized button
 * text. StatusAndBalanceAsync re-reads an invoice after each money step.
 */
using System.Globalization;
using System.Text;
using Bunit;
using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Reporting;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages.Billing;
using ValmeRex.Shared.UI.Services;
using MudBlazor.Services;
using Microsoft.AspNetCore.Components;
using ValmeRex.Shared.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

using static ValmeRex.Tests.Jobs.JobSteps;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Shares the one ServerFixture with the other tests in the collection, and does not run in
/// parallel with them.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J09_BillingTests(ServerFixture server)
{
    [Fact]
    public async Task An_invoice_with_items_and_payments_balances_and_the_days_cash_closing_adds_up()
    {
        var clinic = await server.CreateClinicAsync("J09 Clinic");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var billing = sp.GetRequiredService<IBillingService>();
            // The result is the invoice itself; a new invoice starts in the Draft status, as the
            // assertion below checks.
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Patient"),
                DiscountPercentage = 10,
                Items =
                [
                    new() { Description = "Consultation", Quantity = 2, UnitPrice = 150m },
                    new() { Description = "Dressing", Quantity = 1, UnitPrice = 100m, DiscountAmount = 20m }
                ]
            });
            // 2 × 150 + (100 − 20) = 380, less 10 % = 342.
            Assert.Equal((380m, 38m, 342m, InvoiceStatus.Draft), (invoice.Subtotal, invoice.DiscountAmount, invoice.TotalAmount, invoice.Status));
            Assert.Equal(2, invoice.Items.Count);
            // Issuing is needed before payments: the rules test shows that a draft takes none.
            Assert.True(await billing.IssueInvoiceAsync(invoice.Id));

            await billing.RecordPaymentAsync(new PaymentCreateDto { InvoiceId = invoice.Id, Amount = 200m, Method = PaymentMethod.Cash }, clinic.UserId);
            // 342 − 200 = 142 still owed, so the invoice is only partly paid.
            Assert.Equal((InvoiceStatus.PartiallyPaid, 142m), await StatusAndBalanceAsync(billing, invoice.Id));
            await billing.RecordPaymentAsync(new PaymentCreateDto { InvoiceId = invoice.Id, Amount = 142m, Method = PaymentMethod.Card }, clinic.UserId);
            Assert.Equal((InvoiceStatus.Paid, 0m), await StatusAndBalanceAsync(billing, invoice.Id));

            var closing = sp.GetRequiredService<ICashClosingService>();
            // Before closing, the day groups its payments by method; each method's Expected amount
            // is the sum recorded for it.
            var day = Ok(await closing.GetDayAsync(DateTime.Today));
            Assert.False(day.IsClosed);
            Assert.Equal(2, day.Payments.Count);
            Assert.Equal(200m, day.Methods.Single(m => m.Method == PaymentMethod.Cash).Expected);
            Assert.Equal(142m, day.Methods.Single(m => m.Method == PaymentMethod.Card).Expected);
            Assert.Equal(342m, day.TotalExpected);
            // The per-doctor collected amounts must add up to the same 342 as the per-method
            // totals.
            Assert.Equal(342m, day.Doctors.Sum(d => d.Collected));

            var closed = Ok(await closing.CloseDayAsync(new CashClosingSaveDto
            {
                Date = DateTime.Today,
                Counted = new() { [PaymentMethod.Cash] = 190m, [PaymentMethod.Card] = 142m }
            }, clinic.UserId));
            Assert.True(closed.IsClosed);
            // Difference is counted minus expected: 190 − 200 = −10 for cash.
            Assert.Equal(-10m, closed.Methods.Single(m => m.Method == PaymentMethod.Cash).Difference);
            // 190 cash + 142 card = 332 counted in total.
            Assert.Equal(332m, closed.TotalCounted);
            var history = Ok(await closing.GetClosingsAsync(DateTime.Today.AddDays(-30), DateTime.Today));
            var summary = Assert.Single(history);
            // The history for the last 30 days holds the one closing, with its expected and
            // counted totals and the flag showing it was not reopened.
            Assert.Equal((342m, 332m, false), (summary.Expected, summary.Counted, summary.Reopened));
        });
    }

    [Fact]
    public async Task Invoice_states_and_a_closed_day_refuse_changes_until_reopened()
    {
        var clinic = await server.CreateClinicAsync("J09 Rules");
        var neighbour = await server.CreateClinicAsync("J09 Neighbour");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var billing = sp.GetRequiredService<IBillingService>();
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Rules Patient"),
                TaxPercentage = 14,
                Items = [new() { Description = "Filling", Quantity = 1, UnitPrice = 500m }]
            });
            // 14 % of 500 gives 70 tax, so the total is 500 + 70 = 570.
            Assert.Equal((70m, 570m), (invoice.TaxAmount, invoice.TotalAmount));
            var payment = new PaymentCreateDto { InvoiceId = invoice.Id, Amount = 100m, Method = PaymentMethod.Cash };

            // A draft takes no payment; an issued invoice takes no new items and cannot be issued again.
            Assert.Null(await billing.RecordPaymentAsync(payment));
            Assert.True(await billing.IssueInvoiceAsync(invoice.Id));
            Assert.False(await billing.IssueInvoiceAsync(invoice.Id));
            Assert.Null(await billing.AddInvoiceItemAsync(invoice.Id, new InvoiceItemCreateDto { Description = "Extra", Quantity = 1, UnitPrice = 1m }));

            // An invoice with money against it cannot be cancelled or deleted.
            var paid = await billing.RecordPaymentAsync(payment);
            Assert.NotNull(paid);
            Assert.False(await billing.CancelInvoiceAsync(invoice.Id));
            Assert.False(await billing.DeleteInvoiceAsync(invoice.Id));

            var closing = sp.GetRequiredService<ICashClosingService>();
            // Closing a future day is refused.
            Assert.False((await closing.CloseDayAsync(new CashClosingSaveDto { Date = DateTime.Today.AddDays(1) })).Valid);
            // A negative counted amount is refused.
            Assert.False((await closing.CloseDayAsync(new CashClosingSaveDto { Date = DateTime.Today, Counted = new() { [PaymentMethod.Cash] = -1m } })).Valid);
            Ok(await closing.CloseDayAsync(new CashClosingSaveDto { Date = DateTime.Today, Counted = new() { [PaymentMethod.Cash] = 100m } }));
            // A day that is already closed cannot be closed a second time.
            Assert.False((await closing.CloseDayAsync(new CashClosingSaveDto { Date = DateTime.Today })).Valid);
            var insurance = sp.GetRequiredService<IInsuranceService>();
            var provider = await insurance.CreateProviderAsync(new InsuranceProviderDto { Name = "Nile Mutual", IsActive = true });
            var policy = await insurance.CreatePolicyAsync(new InsurancePolicyDto { PolicyNumber = "POL-1", PatientId = invoice.PatientId, InsuranceProviderId = provider.Id, StartDate = DateTime.Today });
            // A paid claim is no longer active on the provider's own page, as on the provider list.
            var claim = await insurance.CreateClaimAsync(new InsuranceClaimDto { InsurancePolicyId = policy.Id, InsuranceProviderId = provider.Id, PatientId = invoice.PatientId, ServiceDate = DateTime.Today, ClaimedAmount = 100m });
            // Marking the claim Paid, with its paid amount, takes it out of the provider's active
            // count.
            await insurance.UpdateClaimStatusAsync(claim.Id, "Paid", 100m);
            Assert.Equal(0, (await insurance.GetProviderByIdAsync(provider.Id))!.ActiveClaimsCount);
            var online = Ok(await sp.GetRequiredService<IOnlinePaymentService>().InitiatePaymentAsync(new OnlinePaymentDto { PatientId = invoice.PatientId, Amount = 5m, Gateway = "Stripe" }));
            // A two-installment plan over the invoice's full 570, created in this clinic for the
            // cross-tenant checks below.
            var plan = Ok(await sp.GetRequiredService<IPaymentPlanService>().CreatePlanAsync(new PaymentPlanDto { PatientId = invoice.PatientId, InvoiceId = invoice.Id, TotalAmount = 570m, NumberOfInstallments = 2 }));
            Assert.Equal(invoice.InvoiceNumber, Assert.Single(Ok(await sp.GetRequiredService<IPaymentPlanService>().GetPatientPlansAsync(invoice.PatientId))).InvoiceNumber);
            // Another clinic's day stays open and lists none of this clinic's payments or policies;
            // it cannot refund this clinic's online payment or cancel its payment plan either.
            await server.InTenantAsync(neighbour.TenantId, async other =>
            {
                Assert.Equal(0, (await other.GetRequiredService<IInsuranceService>().GetStatisticsAsync()).ActivePolicies);
                Assert.False((await other.GetRequiredService<IOnlinePaymentService>().RefundPaymentAsync(online.Id, 5m)).Valid);
                Assert.False((await other.GetRequiredService<IPaymentPlanService>().CancelPlanAsync(plan.Id)).Valid);
                Assert.False(Ok(await other.GetRequiredService<ICashClosingService>().GetDayAsync(DateTime.Today)).IsClosed);
                // A window from today to tomorrow that would include today's payment if it leaked
                // across clinics.
                var summary = Ok(await other.GetRequiredService<IFinancialReportService>().GetFinancialSummaryAsync(DateTime.Today, DateTime.Today.AddDays(1)));
                Assert.Equal(0, summary.PaymentCount);
            });

            // The closed day takes no payment and no void; reopened, it does.
            Assert.Null(await billing.RecordPaymentAsync(payment));
            // A void is refused too while the day is closed.
            Assert.False(await billing.VoidPaymentAsync(paid!.Id));
            Assert.False(Ok(await closing.ReopenDayAsync(DateTime.Today, null, clinic.UserId)).IsClosed);
            Assert.True(await billing.VoidPaymentAsync(paid.Id));
            // Once the only payment is voided, the invoice goes back to Issued with the full 570
            // owed.
            Assert.Equal((InvoiceStatus.Issued, 570m), await StatusAndBalanceAsync(billing, invoice.Id));
            // With no money left against it, the invoice can now be cancelled.
            Assert.True(await billing.CancelInvoiceAsync(invoice.Id));
            // The voided payment no longer appears among the day's payments.
            Assert.Empty(Ok(await closing.GetDayAsync(DateTime.Today)).Payments);
        });
    }

    [Fact]
    public async Task A_statement_generated_on_its_page_is_numbered()
    {
        var clinic = await server.CreateClinicAsync("J09 Statements");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var patient = Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(await CreatePatientAsync(sp, "J09 Statement Patient")));
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = JobSteps.Ui(sp);
            ui.Render<MudPopoverProvider>();
            // The Generate button opens a dialog, so the dialog provider must be rendered for it
            // to appear.
            var dialogs = ui.Render<MudDialogProvider>();
            var page = ui.Render<PatientStatements>();
            await page.InvokeAsync(() => page.FindComponent<MudAutocomplete<PatientDto>>().Instance.ValueChanged.InvokeAsync(patient));
            await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l["Generate"].Value).ClickAsync(new()));
            // Waits for the dialog's filled button and uses it to confirm the generation.
            var generate = dialogs.WaitForElement("button.mud-button-filled", TimeSpan.FromSeconds(15));
            await dialogs.InvokeAsync(() => generate.ClickAsync(new()));
            // Exactly one statement must exist for the patient, and its number must not be empty.
            Assert.NotEmpty(Assert.Single(Ok(await sp.GetRequiredService<IPatientStatementService>().GetByPatientAsync(patient.Id))).StatementNumber);
        });
    }

    [Fact]
    public async Task A_discount_code_applies_within_its_limits()
    {
        var clinic = await server.CreateClinicAsync("J09 Discounts");
        // A six-character random suffix makes the code different on each run.
        var code = "SPR" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var discounts = sp.GetRequiredService<IDiscountService>();
            // The code is saved in lower case with spaces around it.
            Ok(await discounts.CreateDiscountAsync(new DiscountDto
            {
                Code = $" {code.ToLowerInvariant()} ", Name = "Spring", Type = nameof(DiscountType.Percentage), Value = 15m,
                MaxDiscountAmount = 50m, MinimumAmount = 100m, MaxUses = 1
            }));
            // The same code, trimmed and in upper case, is refused, so stored codes are compared
            // without the spaces and without regard to case.
            Assert.False((await discounts.CreateDiscountAsync(new DiscountDto { Code = code, Name = "Again" })).Valid);

            // 15 % of 200 is 30; of 1000 it is capped at 50; below the minimum amount the code is refused.
            Assert.Equal(30m, Ok(await discounts.ValidateDiscountCodeAsync(code.ToLowerInvariant(), 200m)).DiscountAmount);
            // 15 % of 1000 is 150, which MaxDiscountAmount caps at 50.
            Assert.Equal(50m, Ok(await discounts.ValidateDiscountCodeAsync(code, 1000m)).DiscountAmount);
            // 99 is below the 100 MinimumAmount, so the code is not valid for it.
            Assert.False(Ok(await discounts.ValidateDiscountCodeAsync(code, 99m)).IsValid);
            Assert.False(Ok(await discounts.ValidateDiscountCodeAsync("NOSUCHCODE", 500m)).IsValid);

            var billing = sp.GetRequiredService<IBillingService>();
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Discount Patient"),
                Items = [new() { Description = "Cleaning", Quantity = 1, UnitPrice = 200m }]
            });
            // Four validations came first and the code still applies, so validating does not use
            // up the single allowed use.
            Assert.True(Ok(await discounts.ApplyDiscountAsync(code.ToLowerInvariant(), invoice.Id)).IsValid);
            var discounted = await billing.GetInvoiceByIdAsync(invoice.Id);
            // 15 % of 200 is 30, leaving 200 − 30 = 170 to pay.
            Assert.Equal((30m, 170m), (discounted!.DiscountAmount, discounted.TotalAmount));

            // Its one use is spent.
            var spent = Ok(await discounts.ValidateDiscountCodeAsync(code, 200m));
            Assert.False(spent.IsValid);
        });
    }

    [Fact]
    public async Task Icd_and_cpt_codes_saved_on_their_pages_are_listed()
    {
        var clinic = await server.CreateClinicAsync("J09 Codes");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The medical coding page's ICD tab and the CPT codes page save what their forms hold.
            var coding = sp.GetRequiredService<IMedicalCodingService>();
            Ok(await coding.CreateIcdCodeAsync(new IcdCodeDto { Code = "J20.9", Description = "Acute bronchitis", IsActive = true }));
            // Searching for the prefix J20 must find the saved ICD code.
            Assert.Equal("Acute bronchitis", Assert.Single(Ok(await coding.SearchIcdCodesAsync("J20"))).Description);
            var cpt = sp.GetRequiredService<ICptCodeService>();
            var visit = Ok(await cpt.CreateCodeAsync(new CptCodeDto { Code = "99213", Description = "Office visit", StandardFee = 300m }));
            // Searching for the full CPT code must return the code just created.
            Assert.Equal(visit.Id, Assert.Single(Ok(await cpt.SearchCodesAsync("99213"))).Id);
        });
    }

    [Fact]
    public async Task The_billing_page_opens_the_invoice_named_in_its_address_and_records_its_payment()
    {
        var clinic = await server.CreateClinicAsync("J09 Billing Page");
        // The invoice is created and issued in one scope, and its id is returned for the page
        // test.
        var invoiceId = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var billing = sp.GetRequiredService<IBillingService>();
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Page Patient"),
                Items = [new() { Description = "Scaling", Quantity = 1, UnitPrice = 250m }]
            });
            Assert.True(await billing.IssueInvoiceAsync(invoice.Id));
            return invoice.Id;
        });

        // /billing?invoiceId=… opens it with its items; "Record payment" pays its balance (in cash, the first method).
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // Builds the bUnit context by hand: loose JS interop lets unset JS calls return
            // defaults, and the tenant's provider serves as fallback for app services.
            await using var ui = new BunitContext();
            ui.JSInterop.Mode = JSRuntimeMode.Loose;
            ui.Services.AddMudServices();
            ui.Services.AddFallbackServiceProvider(sp);
            ui.Render<MudPopoverProvider>();
            // Navigates before rendering, so the page can find invoiceId in the address when it
            // first loads.
            ui.Services.GetRequiredService<NavigationManager>().NavigateTo($"/billing?invoiceId={invoiceId}");
            var page = ui.Render<Invoices>();
            page.WaitForAssertion(() => Assert.Contains("Scaling", page.Markup), TimeSpan.FromSeconds(15));
            var record = sp.GetRequiredService<IStringLocalizer<AppStrings>>()["RecordPayment"].Value;
            // Exactly one button may carry the Record payment label.
            await page.InvokeAsync(() => page.FindAll("button").Single(b => b.TextContent.Trim() == record).Click());
            // The new payment is the clinic's first, so its number is PAY000001.
            page.WaitForAssertion(() => Assert.Contains("PAY000001", page.Markup), TimeSpan.FromSeconds(15));
        });
        // Read in a fresh scope, the invoice must show as paid in full, with its whole 250
        // cleared.
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.Equal((InvoiceStatus.Paid, 0m), await StatusAndBalanceAsync(sp.GetRequiredService<IBillingService>(), invoiceId)));
    }

    [Fact]
    public async Task Each_clinic_numbers_its_own_invoices_and_patients()
    {
        foreach (var name in new[] { "J09 Numbers A", "J09 Numbers B" })
        {
            var clinic = await server.CreateClinicAsync(name);
            await server.InTenantAsync(clinic.TenantId, async sp =>
            {
                var billing = sp.GetRequiredService<IBillingService>();
                // A fresh clinic's first patient code is P000001, whichever clinic it is.
                Assert.Equal("P000001", await sp.GetRequiredService<IPatientService>().GetNextPatientCodeAsync());
                // Two calls in a row, with no invoice saved between them, yield 000001 and then
                // 000002, so each call moves the clinic's counter on.
                Assert.Equal(("INV000001", "INV000002"), (await billing.GenerateInvoiceNumberAsync(), await billing.GenerateInvoiceNumberAsync()));
            });
        }
    }

    [Fact]
    public async Task A_new_expense_without_a_date_is_dated_today()
    {
        var clinic = await server.CreateClinicAsync("J09 Expenses");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var expenses = sp.GetRequiredService<IExpenseService>();
            var category = Ok(await expenses.CreateCategoryAsync(new ExpenseCategoryDto { Name = "Supplies", IsActive = true }));
            // No ExpenseDate is given, so the service must fill one in.
            var expense = Ok(await expenses.CreateExpenseAsync(new ExpenseCreateDto { CategoryId = category.Id, Title = "Gloves", Amount = 120m }));
            // The filled-in date must equal DateTime.Today, a midnight value with no time of day.
            Assert.Equal(DateTime.Today, expense.ExpenseDate);
        });
    }

    [Fact]
    public async Task A_fixed_amount_discount_saved_on_its_page_takes_its_amount_off()
    {
        var clinic = await server.CreateClinicAsync("J09 Fixed Discount");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = Ui(sp);
            var popovers = ui.Render<MudPopoverProvider>();
            var page = ui.Render<Discounts>();
            Task Click(string key) => page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == l[key].Value).ClickAsync(new()));

            // Add, a code and a name, the type's "Fixed amount" option, a value of 50, Save.
            page.WaitForAssertion(() => Assert.Contains(l["NoDiscountsYet"].Value, page.Markup));
            await Click("Add");
            // The first text field takes the discount code and the second takes its name.
            var texts = page.FindComponents<MudTextField<string>>();
            await page.InvokeAsync(() => texts[0].Instance.ValueChanged.InvokeAsync("FIX50"));
            await page.InvokeAsync(() => texts[1].Instance.ValueChanged.InvokeAsync("Fifty off"));
            var type = page.FindComponent<MudSelect<string>>();
            await page.InvokeAsync(() => type.Instance.OpenMenu());
            var fixedAmount = popovers.FindComponents<MudSelectItem<string>>().Single(i => i.Markup.Contains(l["FixedAmount"].Value));
            await page.InvokeAsync(() => type.Instance.ValueChanged.InvokeAsync(fixedAmount.Instance.Value));
            await page.InvokeAsync(() => page.FindComponent<MudNumericField<decimal>>().Instance.ValueChanged.InvokeAsync(50m));
            await Click("Save");
            // Against 300, a 50 % discount would give 150; getting exactly 50 shows the Fixed
            // amount type was saved.
            Assert.Equal(50m, Ok(await sp.GetRequiredService<IDiscountService>().ValidateDiscountCodeAsync("FIX50", 300m)).DiscountAmount);
        });
    }

    [Fact]
    public async Task A_clinic_lists_and_sells_only_its_own_billing_packages()
    {
        var owner = await server.CreateClinicAsync("J09 Packages Owner");
        var other = await server.CreateClinicAsync("J09 Packages Other");
        // The package belongs to the owner clinic; its id is then tried from the other clinic.
        var package = await server.InTenantAsync(owner.TenantId, async sp => Ok(await sp.GetRequiredService<IBillingPackageService>()
            .CreatePackageAsync(new BillingPackageCreateUpdateDto { Name = "Owner's physio", SessionCount = 3, Price = 300, IsActive = true })));

        await server.InTenantAsync(other.TenantId, async sp =>
        {
            Assert.Empty(Ok(await sp.GetRequiredService<IBillingPackageService>().GetAllPackagesAsync()));
            var patientId = await CreatePatientAsync(sp, "Other clinic's patient");
            // Buying the owner clinic's package from the other clinic must be refused.
            Assert.False((await sp.GetRequiredService<IPackageService>().PurchasePackageAsync(
                new PatientPackageCreateDto { PatientId = patientId, ServicePackageId = package.Id })).Valid);
        });
    }

    [Fact]
    public async Task A_statement_to_today_counts_todays_paid_invoice_and_leaves_a_cancelled_one_out()
    {
        var clinic = await server.CreateClinicAsync("J09 Statement Period");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var billing = sp.GetRequiredService<IBillingService>();
            var patientId = await CreatePatientAsync(sp, "J09 Period Patient");
            var paid = await billing.CreateInvoiceAsync(new InvoiceCreateDto { PatientId = patientId, Items = [new() { Description = "Visit", Quantity = 1, UnitPrice = 300m }] });
            var cancelled = await billing.CreateInvoiceAsync(new InvoiceCreateDto { PatientId = patientId, Items = [new() { Description = "Visit", Quantity = 1, UnitPrice = 300m }] });
            Assert.True(await billing.IssueInvoiceAsync(paid.Id));
            await billing.RecordPaymentAsync(new PaymentCreateDto { InvoiceId = paid.Id, Amount = 300m, Method = PaymentMethod.Cash });
            // The second invoice is cancelled while still a draft, so it never carries a payment.
            Assert.True(await billing.CancelInvoiceAsync(cancelled.Id));

            // The page's default period: a month back to today.
            var statement = Ok(await sp.GetRequiredService<IPatientStatementService>().GenerateStatementAsync(new PatientStatementCreateDto
            {
                PatientId = patientId, StatementNumber = "ST-J09", PeriodStart = DateTime.Today.AddMonths(-1), PeriodEnd = DateTime.Today
            }));
            // Only the paid invoice is charged, 300, against 300 paid. A PeriodEnd of today at
            // midnight still covers an invoice made later today.
            Assert.Equal((300m, 300m, 0m), (statement.TotalCharges, statement.TotalPayments, statement.BalanceDue));
        });
    }

    [Fact]
    public async Task A_statements_status_reads_in_arabic_under_the_arabic_ui()
    {
        var clinic = await server.CreateClinicAsync("J09 Arabic Statement");
        // The current and default-thread cultures are saved first, so the finally block can put
        // them back even if the test fails.
        var (ui, format) = (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
        var (defaultUi, defaultFormat) = (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture);
        try
        {
            await server.InTenantAsync(clinic.TenantId, async sp =>
            {
                var patient = Ok(await sp.GetRequiredService<IPatientService>().GetPatientByIdAsync(await CreatePatientAsync(sp, "J09 Arabic Patient")));
                Ok(await sp.GetRequiredService<IPatientStatementService>().GenerateStatementAsync(new PatientStatementCreateDto
                {
                    PatientId = patient.Id, StatementNumber = "ST-AR", PeriodStart = DateTime.Today.AddMonths(-1), PeriodEnd = DateTime.Today
                }));
                // The UI is switched to Arabic before the page renders.
                sp.GetRequiredService<CultureState>().SetCulture("ar");
                await using var context = Ui(sp);
                context.Render<MudPopoverProvider>();
                var page = context.Render<PatientStatements>();
                await page.InvokeAsync(() => page.FindComponent<MudAutocomplete<PatientDto>>().Instance.ValueChanged.InvokeAsync(patient));
                // The status pill must show the status text in Arabic rather than a key or the
                // English label.
                page.WaitForAssertion(() => Assert.Equal("مسودة", page.Find(".status-pill").TextContent.Trim()));
            });
        }
        finally
        {
            (CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture) = (ui, format);
            (CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.DefaultThreadCurrentCulture) = (defaultUi, defaultFormat);
        }
    }

    [Fact]
    public async Task A_clinic_without_a_currency_prints_its_invoice_amounts_plain()
    {
        var clinic = await server.CreateClinicAsync("J09 No Currency");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The saved clinic profile sets no currency.
            Ok(await sp.GetRequiredService<ValmeRexProfileService>().SaveProfileAsync(new ClinicProfileCreateUpdateDto { ClinicType = ClinicType.GeneralPractice }));
            var invoice = await sp.GetRequiredService<IBillingService>().CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Plain Patient"),
                Items = [new() { Description = "Visit", Quantity = 1, UnitPrice = 300m }]
            });
            // Renders the invoice report as HTML and decodes its UTF-8 bytes to check the markup.
            var html = Encoding.UTF8.GetString(Ok(await sp.GetRequiredService<IReportRenderService>().RenderAsync(ReportTypes.Invoice, invoice.Id, "html")).Data);
            // The amount cell must read 300.00, with two decimal places and no currency mark.
            Assert.Contains("<td>300.00</td>", html);
        });
    }

    [Fact]
    public async Task Paying_every_installment_of_a_plan_pays_its_invoice()
    {
        var clinic = await server.CreateClinicAsync("J09 Plan Installments");
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var billing = sp.GetRequiredService<IBillingService>();
            var invoice = await billing.CreateInvoiceAsync(new InvoiceCreateDto
            {
                PatientId = await CreatePatientAsync(sp, "J09 Plan Patient"),
                Items = [new() { Description = "Crown", Quantity = 1, UnitPrice = 250m }]
            });
            Assert.True(await billing.IssueInvoiceAsync(invoice.Id));
            var plans = sp.GetRequiredService<IPaymentPlanService>();
            // 250 spread over three installments, 30 days apart. Each installment's stored Amount
            // is paid, so the test does not rely on an even split.
            var plan = Ok(await plans.CreatePlanAsync(new PaymentPlanDto { PatientId = invoice.PatientId, InvoiceId = invoice.Id, TotalAmount = 250m, NumberOfInstallments = 3, DaysBetweenInstallments = 30 }));
            // Each installment is paid in its own amount, as the plan page does; the first in two
            // parts, which together pay it.
            var first = plan.Installments.Single(i => i.InstallmentNumber == 1);
            Ok(await plans.RecordInstallmentPaymentAsync(plan.Id, first.Id, 50m, PaymentMethod.Cash, clinic.UserId));
            // The second part pays the first installment's remainder, its amount less the 50
            // already paid.
            var updated = Ok(await plans.RecordInstallmentPaymentAsync(plan.Id, first.Id, first.Amount - 50m, PaymentMethod.Cash, clinic.UserId));
            foreach (var installment in plan.Installments.Where(i => i.InstallmentNumber > 1))
                updated = Ok(await plans.RecordInstallmentPaymentAsync(plan.Id, installment.Id, installment.Amount, PaymentMethod.Cash, clinic.UserId));
            // The plan becomes Completed after its last installment is paid.
            Assert.Equal(nameof(PaymentPlanStatus.Completed), updated!.Status);
            // Paying every installment must also leave the invoice Paid with nothing owed.
            Assert.Equal((InvoiceStatus.Paid, 0m), await StatusAndBalanceAsync(billing, invoice.Id));
        });
    }

    [Fact]
    public async Task A_clinic_lists_only_its_own_insurance_providers()
    {
        var owner = await server.CreateClinicAsync("J09 Providers Owner");
        var other = await server.CreateClinicAsync("J09 Providers Other");
        // The callback returns the create task directly; InTenantAsync awaits it.
        await server.InTenantAsync(owner.TenantId, sp =>
            sp.GetRequiredService<IInsuranceService>().CreateProviderAsync(new InsuranceProviderDto { Name = "Owner's insurer", IsActive = true }));

        await server.InTenantAsync(other.TenantId, async sp =>
            Assert.Empty(await sp.GetRequiredService<IInsuranceService>().GetProvidersAsync()));
    }

    /// <summary>
    /// Re-reads the invoice and returns its status and balance. The invoice is assumed to exist,
    /// because a null would fail at the dereference.
    /// </summary>
    private static async Task<(InvoiceStatus, decimal)> StatusAndBalanceAsync(IBillingService billing, Guid invoiceId)
    {
        var invoice = await billing.GetInvoiceByIdAsync(invoiceId);
        return (invoice!.Status, invoice.Balance);
    }
}
