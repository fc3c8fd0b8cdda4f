/*
 * Manages paid add-on modules: it reads and edits the product catalog, lists which clinics hold
 * which add-ons, grants and revokes them, and starts Stripe checkouts for them. Each mutating or
 * listing method wraps its work in try/catch and turns any exception into a failed OperationResult
 * with the exception's message. The three active-check methods let exceptions propagate.
 * GrantAsync and CreateCheckoutAsync look up the first TenantAddOn row for a clinic and product,
 * ignoring IsDeleted, and revive it instead of adding another. Whether a row counts as active is
 * decided in memory by AddOnRules.IsActive against one UTC timestamp taken per call.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    /// <summary>Catalog, tenant entitlements and checkout of paid modules.</summary>
    public class AddOnService : IAddOnService
    {
        /// <summary>
        /// Every read and write goes through this context; entity changes become permanent only at
        /// the SaveChangesAsync call near the end of each mutating method.
        /// </summary>
        private readonly ServerDbContext _context;
        /// <summary>
        /// Stripe work goes through this gateway: canceling subscriptions, creating customers and
        /// creating checkout sessions.
        /// </summary>
        private readonly IBillingGatewayService _gateway;

        public AddOnService(ServerDbContext context, IBillingGatewayService gateway)
        {
            _context = context;
            _gateway = gateway;
        }

        /// <summary>The catalog's modules that are not deleted, ordered by name.</summary>
        public async Task<OperationResult<IEnumerable<AddOnProductDto>>> GetProductsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Only soft-deleted products are filtered out; products with IsActive false are
                // still returned, so the catalog shows both.
                var products = await _context.AddOnProducts
                    .Where(p => !p.IsDeleted)
                    .OrderBy(p => p.Name)
                    .ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<AddOnProductDto>>.Success(products.Select(MapToDto).ToList());
            }
            catch (Exception ex) { return OperationResult<IEnumerable<AddOnProductDto>>.Failure(ex.Message); }
        }

        /// <summary>
        /// Updates a module's name, description, prices and price IDs. Does not change the code or the linked modules.
        /// </summary>
        public async Task<OperationResult<AddOnProductDto>> UpdateProductAsync(AddOnProductCreateUpdateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The lookup runs before validation, so an unknown or soft-deleted Id gives a
                // not-found result even when the name or prices are also invalid.
                var product = await _context.AddOnProducts.FirstOrDefaultAsync(p => p.Id == dto.Id && !p.IsDeleted, cancellationToken);
                if (product is null)
                {
                    var notFound = new OperationResult<AddOnProductDto>();
                    notFound.AddNotFoundError("AddOnProduct");
                    return notFound;
                }

                if (string.IsNullOrWhiteSpace(dto.Name))
                    return OperationResult<AddOnProductDto>.Failure("Enter a name for the add-on.");
                // Zero passes, so a free add-on is allowed; only negative prices are rejected.
                if (dto.MonthlyPrice < 0 || dto.AnnualPrice < 0)
                    return OperationResult<AddOnProductDto>.Failure("Prices cannot be negative.");

                product.Name = dto.Name.Trim();
                product.Description = string.IsNullOrWhiteSpace(dto.Description) ? null : dto.Description.Trim();
                product.MonthlyPrice = dto.MonthlyPrice;
                product.AnnualPrice = dto.AnnualPrice;
                // A blank currency falls back to "usd"; any other value is stored trimmed and
                // lowercased, so " EUR " becomes "eur".
                product.Currency = string.IsNullOrWhiteSpace(dto.Currency) ? "usd" : dto.Currency.Trim().ToLowerInvariant();
                // Blank price IDs become null, which CreateCheckoutAsync treats as no Stripe price
                // configured for that interval.
                product.StripePriceIdMonthly = string.IsNullOrWhiteSpace(dto.StripePriceIdMonthly) ? null : dto.StripePriceIdMonthly.Trim();
                product.StripePriceIdAnnual = string.IsNullOrWhiteSpace(dto.StripePriceIdAnnual) ? null : dto.StripePriceIdAnnual.Trim();
                product.IsActive = dto.IsActive;
                product.ModifiedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync(cancellationToken);
                return OperationResult<AddOnProductDto>.Success(MapToDto(product));
            }
            catch (Exception ex) { return OperationResult<AddOnProductDto>.Failure(ex.Message); }
        }

        /// <summary>The assigned modules of a clinic — all (also expired or canceled).</summary>
        public async Task<OperationResult<IEnumerable<TenantAddOnDto>>> GetTenantAddOnsAsync(Guid tenantId, CancellationToken cancellationToken = default)
        {
            try
            {
                // The Include is what lets MapToDto fill AddOnCode and AddOnName; without it both
                // would be empty strings. Rows of every status are returned, and only soft-deleted
                // ones are left out.
                var addOns = await _context.TenantAddOns
                    .Include(a => a.AddOnProduct)
                    .Where(a => a.ClinicTenantId == tenantId && !a.IsDeleted)
                    .OrderBy(a => a.AddOnProduct.Name)
                    .ToListAsync(cancellationToken);

                // A single timestamp is used for all rows, so every IsActive flag is computed
                // against the same instant.
                var now = DateTime.UtcNow;
                return OperationResult<IEnumerable<TenantAddOnDto>>.Success(
                    addOns.Select(a => MapToDto(a, now)).ToList());
            }
            catch (Exception ex) { return OperationResult<IEnumerable<TenantAddOnDto>>.Failure(ex.Message); }
        }

        /// <summary>
        /// Assigns or reactivates a module — administrative, without charging (Manual source).
        /// </summary>
        public async Task<OperationResult<TenantAddOnDto>> GrantAsync(Guid tenantId, Guid addOnProductId, DateTime? expiresAt, string? notes, CancellationToken cancellationToken = default)
        {
            try
            {
                // Only existence matters here; the tenant entity itself is never used.
                if (!await _context.Tenants.AnyAsync(t => t.Id == tenantId, cancellationToken))
                {
                    var tenantNotFound = new OperationResult<TenantAddOnDto>();
                    tenantNotFound.AddNotFoundError("Clinic");
                    return tenantNotFound;
                }

                var product = await _context.AddOnProducts.FirstOrDefaultAsync(p => p.Id == addOnProductId && !p.IsDeleted, cancellationToken);
                if (product is null)
                {
                    var productNotFound = new OperationResult<TenantAddOnDto>();
                    productNotFound.AddNotFoundError("AddOnProduct");
                    return productNotFound;
                }

                var now = DateTime.UtcNow;
                // A past or current end date is rejected, and a null one means no end date. A
                // Local or Unspecified date is converted to UTC before the comparison.
                if (expiresAt is not null && expiresAt.Value.ToUniversalTime() <= now)
                    return OperationResult<TenantAddOnDto>.Failure("The end date must be in the future.");

                // There is no IsDeleted filter, so a soft-deleted row for the same clinic and
                // product is found and revived below rather than duplicated.
                var addOn = await _context.TenantAddOns
                    .FirstOrDefaultAsync(a => a.ClinicTenantId == tenantId && a.AddOnProductId == addOnProductId, cancellationToken);

                if (addOn is null)
                {
                    addOn = new TenantAddOn
                    {
                        ClinicTenantId = tenantId,
                        AddOnProductId = addOnProductId,
                        CreatedAt = now
                    };
                    _context.TenantAddOns.Add(addOn);
                }
                else if (!AddOnRules.IsActive(addOn, now))
                {
                    // An inactive one starts a new period; an active one keeps its original start.
                    addOn.StartedAt = now;
                }

                // These assignments apply to new, revived and already-active rows alike. Granting
                // over an active Stripe row turns it into a Manual one with the new end date and
                // clears its cancel and past-due marks.
                addOn.IsDeleted = false;
                addOn.Status = AddOnStatus.Active;
                addOn.Source = AddOnSource.Manual;
                addOn.CurrentPeriodEnd = expiresAt?.ToUniversalTime();
                addOn.CanceledAt = null;
                addOn.PastDueSince = null;
                // Blank notes keep whatever notes the row already had instead of erasing them.
                addOn.Notes = string.IsNullOrWhiteSpace(notes) ? addOn.Notes : notes.Trim();
                addOn.ModifiedAt = now;

                await _context.SaveChangesAsync(cancellationToken);
                // The product is attached after saving because the row was loaded without Include,
                // and the returned DTO needs the product's code and name.
                addOn.AddOnProduct = product;
                return OperationResult<TenantAddOnDto>.Success(MapToDto(addOn, now));
            }
            catch (Exception ex) { return OperationResult<TenantAddOnDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Revokes a module: a paid one also cancels its subscription in Stripe; a manual one just becomes Canceled.
        /// </summary>
        public async Task<OperationResult> RevokeAsync(Guid tenantAddOnId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Soft-deleted rows are filtered out here, so revoking one reports not found.
                var addOn = await _context.TenantAddOns
                    .FirstOrDefaultAsync(a => a.Id == tenantAddOnId && !a.IsDeleted, cancellationToken);
                if (addOn is null)
                {
                    var notFound = new OperationResult();
                    notFound.AddNotFoundError("TenantAddOn");
                    return notFound;
                }

                // Stripe is called only for a Stripe-sourced row that has a subscription ID and is
                // not already Canceled. Manual rows and repeated revokes change only local state.
                if (addOn.Source == AddOnSource.Stripe && !string.IsNullOrWhiteSpace(addOn.StripeSubscriptionId)
                    && addOn.Status != AddOnStatus.Canceled)
                {
                    // If it fails, do not cancel anything locally.
                    await _gateway.CancelSubscriptionAsync(addOn.StripeSubscriptionId!, cancellationToken);
                }

                // The row is kept, not deleted. It still appears in GetTenantAddOnsAsync, and
                // GrantAsync or CreateCheckoutAsync can reactivate it.
                addOn.Status = AddOnStatus.Canceled;
                addOn.CanceledAt = DateTime.UtcNow;
                addOn.ModifiedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync(cancellationToken);
                return OperationResult.Success();
            }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// Creates a Stripe Checkout session to pay for a module at a clinic. The same add-on already paid by them cannot
        /// be paid for again; a canceled or expired billing starts from scratch with a new Checkout.
        /// </summary>
        public async Task<OperationResult<string>> CreateCheckoutAsync(
            Guid tenantId,
            Guid addOnProductId,
            string billingInterval,
            string successUrl,
            string cancelUrl,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The full tenant is loaded rather than just checked, because its Name is needed
                // if a Stripe customer has to be created.
                var tenant = await _context.Tenants.FirstOrDefaultAsync(t => t.Id == tenantId, cancellationToken);
                if (tenant is null)
                {
                    var tenantNotFound = new OperationResult<string>();
                    tenantNotFound.AddNotFoundError("Clinic");
                    return tenantNotFound;
                }

                var product = await _context.AddOnProducts.FirstOrDefaultAsync(p => p.Id == addOnProductId && !p.IsDeleted, cancellationToken);
                if (product is null)
                {
                    var productNotFound = new OperationResult<string>();
                    productNotFound.AddNotFoundError("AddOnProduct");
                    return productNotFound;
                }

                // Only "annual", in any letter case, selects the annual price. Any other value,
                // such as "monthly", "yearly" or an empty string, uses the monthly price, while
                // the error message below shows the raw value.
                var annual = billingInterval.Equals("annual", StringComparison.OrdinalIgnoreCase);
                var priceId = annual ? product.StripePriceIdAnnual : product.StripePriceIdMonthly;
                if (string.IsNullOrWhiteSpace(priceId))
                    return OperationResult<string>.Failure($"Add-on '{product.Name}' has no Stripe price configured for the {billingInterval} interval.");

                var now = DateTime.UtcNow;
                var addOn = await _context.TenantAddOns
                    .FirstOrDefaultAsync(a => a.ClinicTenantId == tenantId && a.AddOnProductId == addOnProductId, cancellationToken);

                // Only an active Stripe-sourced row is refused. An active Manual grant may still
                // start a checkout, and because the IsActive branch below is skipped, that row
                // keeps its Active status and Manual source.
                if (addOn is not null && addOn.Source == AddOnSource.Stripe && AddOnRules.IsActive(addOn, now))
                    return OperationResult<string>.Failure("The clinic already pays for this add-on.");

                if (addOn is null)
                {
                    addOn = new TenantAddOn { ClinicTenantId = tenantId, AddOnProductId = addOnProductId, CreatedAt = now };
                    _context.TenantAddOns.Add(addOn);
                }

                // New, canceled or expired rows are marked PendingPayment with a Stripe source
                // until the checkout is paid; the tenantAddOnId metadata sent below identifies
                // this row.
                if (!AddOnRules.IsActive(addOn, now))
                {
                    // An inactive one that goes back to being paid for waits for the checkout.
                    addOn.Status = AddOnStatus.PendingPayment;
                    addOn.Source = AddOnSource.Stripe;
                }
                addOn.IsDeleted = false;

                // Stripe Customer: reuses the one of the clinic's subscription when there is one.
                if (addOn.StripeCustomerId is null)
                {
                    // Takes the customer ID of any clinic subscription that has one; with several,
                    // no OrderBy fixes which one is chosen.
                    addOn.StripeCustomerId = await _context.TenantSubscriptions
                        .Where(s => s.ClinicTenantId == tenantId && s.StripeCustomerId != null)
                        .Select(s => s.StripeCustomerId)
                        .FirstOrDefaultAsync(cancellationToken);
                }
                // A new Stripe customer is created, named after the clinic, only when neither this
                // row nor any subscription supplies one.
                if (addOn.StripeCustomerId is null)
                    addOn.StripeCustomerId = await _gateway.CreateCustomerAsync(tenant.Name, null, cancellationToken);

                addOn.ModifiedAt = now;
                // The row and its customer ID are saved before the session is requested. If the
                // session call throws, the catch returns a failure, but the saved row and customer
                // remain and a retry reuses that customer.
                await _context.SaveChangesAsync(cancellationToken);

                var url = await _gateway.CreateCheckoutSessionAsync(
                    addOn.StripeCustomerId!,
                    priceId!,
                    successUrl,
                    cancelUrl,
                    new Dictionary<string, string>
                    {
                        ["tenantId"] = tenantId.ToString(),
                        ["tenantAddOnId"] = addOn.Id.ToString()
                    },
                    cancellationToken);

                // The gateway's return value is passed back unchanged as the success value.
                return OperationResult<string>.Success(url);
            }
            catch (Exception ex) { return OperationResult<string>.Failure(ex.Message); }
        }

        /// <summary>If the clinic pays for (or has been granted) a module, regardless of when it was granted.</summary>
        public async Task<bool> IsActiveAsync(Guid tenantId, string addOnCode, CancellationToken cancellationToken = default)
            => (await GetActiveSinceAsync(tenantId, addOnCode, cancellationToken)) is not null;

        /// <summary>
        /// When the clinic's paid or granted module became active; null when it is not active.
        /// </summary>
        public async Task<DateTime?> GetActiveSinceAsync(Guid tenantId, string addOnCode, CancellationToken cancellationToken = default)
        {
            // Compares in memory: the active filter is business rules in code, and the add-on count per clinic is small.
            var addOns = await _context.TenantAddOns
                .AsNoTracking()
                .Where(a => a.ClinicTenantId == tenantId && !a.IsDeleted && a.AddOnProduct.Code == addOnCode)
                .ToListAsync(cancellationToken);

            // One instant is shared by every IsActive check in this call.
            var now = DateTime.UtcNow;
            // The nullable cast makes Min return null for an empty set instead of throwing, so
            // null means no active row. With two active rows started at t1 and t2, where t1 is
            // earlier, the result is t1.
            return addOns.Where(a => AddOnRules.IsActive(a, now)).Min(a => (DateTime?)a.StartedAt);
        }

        /// <summary>Clinics with the module active, through Manual or Stripe.</summary>
        public async Task<IReadOnlyList<Guid>> GetTenantsWithActiveAddOnAsync(string addOnCode, CancellationToken cancellationToken = default)
        {
            // The candidate filter also covers PastDue; AddOnRules.IsActive decides the rest.
            var activeCandidates = await _context.TenantAddOns
                .AsNoTracking()
                .Where(a => !a.IsDeleted && a.AddOnProduct.Code == addOnCode
                    && (a.Status == AddOnStatus.Active
                        || a.Status == AddOnStatus.Trialing
                        || a.Status == AddOnStatus.PastDue))
                .ToListAsync(cancellationToken);

            // The Status filter runs in SQL to narrow the rows loaded; the in-memory IsActive
            // check makes the final decision.
            var now = DateTime.UtcNow;
            // Distinct collapses a clinic that has more than one active row for the same code into
            // a single ID.
            return activeCandidates
                .Where(a => AddOnRules.IsActive(a, now))
                .Select(a => a.ClinicTenantId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Modules is computed by AddOnRules.Modules from the product and is not copied from a
        /// column.
        /// </summary>
        private static AddOnProductDto MapToDto(AddOnProduct product) => new()
        {
            Id = product.Id,
            Code = product.Code,
            Name = product.Name,
            Description = product.Description,
            MonthlyPrice = product.MonthlyPrice,
            AnnualPrice = product.AnnualPrice,
            Currency = product.Currency,
            StripePriceIdMonthly = product.StripePriceIdMonthly,
            StripePriceIdAnnual = product.StripePriceIdAnnual,
            Modules = AddOnRules.Modules(product).ToList(),
            IsActive = product.IsActive
        };

        /// <summary>
        /// AddOnProduct may not be loaded, so a missing product yields empty code and name. Status
        /// and Source are sent as enum names, and IsActive uses the caller's timestamp.
        /// </summary>
        private static TenantAddOnDto MapToDto(TenantAddOn addOn, DateTime utcNow) => new()
        {
            Id = addOn.Id,
            ClinicTenantId = addOn.ClinicTenantId,
            AddOnProductId = addOn.AddOnProductId,
            AddOnCode = addOn.AddOnProduct?.Code ?? string.Empty,
            AddOnName = addOn.AddOnProduct?.Name ?? string.Empty,
            Status = addOn.Status.ToString(),
            Source = addOn.Source.ToString(),
            StartedAt = addOn.StartedAt,
            CurrentPeriodEnd = addOn.CurrentPeriodEnd,
            CanceledAt = addOn.CanceledAt,
            PastDueSince = addOn.PastDueSince,
            Notes = addOn.Notes,
            IsActive = AddOnRules.IsActive(addOn, utcNow)
        };
    }
}
