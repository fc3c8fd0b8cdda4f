/*
 * Manages a clinic's invitations for users to join it, from creation by a clinic administrator
 * through renewal, revocation and the invitee's accept or decline. Username invitations name one
 * existing account and are answered by id from that account's pending list. Email and link
 * invitations carry a token whose hash is stored; the plain token reaches the invitee only through
 * the returned share data or the email sent by ShareAsync. Every query bypasses global query
 * filters and applies its own soft-delete, tenant and status conditions. State changes bump
 * ModifiedAt and Version through Touch and are saved with TrySaveAsync, which turns a concurrency
 * conflict into a failure message.
 */
using System.ComponentModel.DataAnnotations;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Keeps a clinic's invitations for users to join it. Renewing uses a fresh random value whose hash
    /// replaces the old one.
    /// </summary>
    public class TenantInvitationService(
        ServerDbContext context,
        ITenantAccessor tenantAccessor,
        IEmailSender emailSender,
        IOptions<TenantInvitationOptions> options) : ITenantInvitationService
    {
        /// <summary>
        /// Messages reused by several methods, so the same situation reads the same to the user
        /// wherever it is detected.
        /// </summary>
        private const string NotAdministrator = "Only clinic administrators can manage invitations.";
        private const string InvalidLink = "This invitation link is not valid.";
        private const string ExpiredInvitation = "This invitation has expired. Ask the clinic for a new one.";
        private const string AlreadyUsed = "This invitation has already been used.";
        private const string ChangedMeanwhile = "The invitation changed in the meantime. Refresh and try again.";

        private readonly ServerDbContext _context = context;
        private readonly ITenantAccessor _tenantAccessor = tenantAccessor;
        private readonly IEmailSender _emailSender = emailSender;
        /// <summary>
        /// Options are read once here, so a change to the bound options after construction is not
        /// seen by this instance.
        /// </summary>
        private readonly TenantInvitationOptions _options = options.Value;

        /// <summary>
        /// Keeps the configured lifetime between 1 and 30 days: 0 becomes 1, 90 becomes 30, and 14
        /// stays 14.
        /// </summary>
        private int ExpiryDays => Math.Clamp(_options.ExpiryDays, 1, 30);

        /// <summary>
        /// Checks run cheapest-first and each returns on the first failure: administrator rights in
        /// the current tenant, the DTO's data annotations, the role's tenant, the plan's user
        /// limit, and then channel-specific addressing. Nothing is written until all of them pass.
        /// </summary>
        public async Task<OperationResult<TenantInvitationShareDto>> CreateAsync(
            TenantInvitationCreateDto dto,
            Guid actorUserId,
            CancellationToken cancellationToken = default)
        {
            var tenantId = await GetAdministeredTenantAsync(actorUserId, cancellationToken);

            if (tenantId is null)
            {
                return OperationResult<TenantInvitationShareDto>.Failure(NotAdministrator);
            }

            var validationResults = new List<ValidationResult>();

            // Only the first validation error is reported, with a generic message if it carries
            // none.
            if (!Validator.TryValidateObject(dto, new ValidationContext(dto), validationResults, validateAllProperties: true))
            {
                return OperationResult<TenantInvitationShareDto>.Failure(validationResults[0].ErrorMessage
                    ?? "The invitation is not valid.");
            }

            // The role is optional; when one is given it must belong to this clinic, so an
            // invitation cannot grant a role from another tenant.
            if (dto.RoleId is { } roleId &&
                !await RoleBelongsToAsync(roleId, tenantId.Value, cancellationToken))
            {
                return OperationResult<TenantInvitationShareDto>.Failure("The selected role does not exist in this clinic.");
            }

            // Counts current members only, not open invitations, so several invitations may exceed
            // the limit; AcceptCoreAsync checks the limit again before adding a member.
            var capacityError = await GetUserLimitErrorAsync(tenantId.Value, cancellationToken);

            if (capacityError is not null)
            {
                return OperationResult<TenantInvitationShareDto>.Failure(capacityError);
            }

            var now = DateTime.UtcNow;
            // TenantId and InvitedTenantId are both the administered tenant; the queries in this
            // class filter on InvitedTenantId.
            var invitation = new TenantInvitation
            {
                TenantId = tenantId.Value,
                InvitedTenantId = tenantId.Value,
                InvitedByUserId = actorUserId,
                RoleId = dto.RoleId,
                Channel = dto.Channel,
                Status = InvitationStatus.Pending,
                ExpiresAt = now.AddDays(ExpiryDays),
            };

            // The Username channel also reads dto.Email, because the account is looked up by its
            // email. The addressing helpers fill the invitee fields on the invitation and return
            // an error message, or null when it is addressed.
            var addressingError = dto.Channel switch
            {
                InvitationChannel.Username => await AddressToAccountAsync(invitation, dto.Email, now, cancellationToken),
                InvitationChannel.Email => await AddressToEmailAsync(invitation, dto.Email, now, cancellationToken),
                InvitationChannel.Link => null,
                _ => "Choose how to send the invitation.",
            };

            if (addressingError is not null)
            {
                return OperationResult<TenantInvitationShareDto>.Failure(addressingError);
            }

            // Username invitations get no token and so can never be opened through
            // FindUsableLinkAsync.
            var token = invitation.Channel == InvitationChannel.Username ? null : IssueToken(invitation);
            _context.TenantInvitations.Add(invitation);
            // The invitation is saved before ShareAsync sends any email, so a failed email leaves
            // the invitation in place and is reported on the share instead.
            await _context.SaveChangesAsync(cancellationToken);

            var share = await ShareAsync(invitation.Id, token, dto.Culture, cancellationToken);
            return OperationResult<TenantInvitationShareDto>.Success(share);
        }

        public async Task<OperationResult<List<TenantInvitationDto>>> GetSentAsync(
            Guid actorUserId,
            CancellationToken cancellationToken = default)
        {
            var tenantId = await GetAdministeredTenantAsync(actorUserId, cancellationToken);

            if (tenantId is null)
            {
                return OperationResult<List<TenantInvitationDto>>.Failure(NotAdministrator);
            }

            // Lists every non-deleted invitation of the clinic, newest first, whatever its status;
            // MapToDto shows Pending rows past their expiry as Expired.
            var invitations = await InvitationsWithDetails()
                .AsNoTracking()
                .Where(i => i.InvitedTenantId == tenantId.Value && !i.IsDeleted)
                .OrderByDescending(i => i.CreatedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<List<TenantInvitationDto>>.Success(invitations.Select(MapToDto).ToList());
        }

        /// <summary>
        /// Gives a link or email invitation a new token and a full new lifetime. Once the hash is
        /// replaced, the old link no longer matches any row, so only the new link works.
        /// </summary>
        public async Task<OperationResult<TenantInvitationShareDto>> RenewAsync(
            Guid invitationId,
            string culture,
            Guid actorUserId,
            CancellationToken cancellationToken = default)
        {
            var tenantId = await GetAdministeredTenantAsync(actorUserId, cancellationToken);

            if (tenantId is null)
            {
                return OperationResult<TenantInvitationShareDto>.Failure(NotAdministrator);
            }

            // Restricting the lookup to the administered tenant means an id from another clinic
            // reads as not found.
            var invitation = await _context.TenantInvitations
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(i => i.Id == invitationId
                    && i.InvitedTenantId == tenantId.Value && !i.IsDeleted, cancellationToken);

            if (invitation is null)
            {
                return OperationResult<TenantInvitationShareDto>.Failure("Invitation not found.");
            }

            if (invitation.Channel == InvitationChannel.Username)
            {
                return OperationResult<TenantInvitationShareDto>.Failure("Username invitations have no link to renew.");
            }

            // Stored status is checked, so a row still stored as Pending but past its expiry
            // passes here too.
            if (invitation.Status is not (InvitationStatus.Pending or InvitationStatus.Expired))
            {
                return OperationResult<TenantInvitationShareDto>.Failure("Only pending or expired invitations can be renewed.");
            }

            // The token is issued before saving; if the save fails, the new token is dropped with
            // the cleared change tracker and never returned.
            var token = IssueToken(invitation);
            invitation.Status = InvitationStatus.Pending;
            invitation.ExpiresAt = DateTime.UtcNow.AddDays(ExpiryDays);
            Touch(invitation);

            if (!await TrySaveAsync(cancellationToken))
            {
                return OperationResult<TenantInvitationShareDto>.Failure(ChangedMeanwhile);
            }

            // For the Email channel this resends the message with the new link.
            var share = await ShareAsync(invitation.Id, token, culture, cancellationToken);
            return OperationResult<TenantInvitationShareDto>.Success(share);
        }

        /// <summary>
        /// Revocation needs a stored Pending status, so an invitation past its expiry that was
        /// never answered can still be revoked.
        /// </summary>
        public async Task<OperationResult> RevokeAsync(
            Guid invitationId,
            Guid actorUserId,
            CancellationToken cancellationToken = default)
        {
            var tenantId = await GetAdministeredTenantAsync(actorUserId, cancellationToken);

            if (tenantId is null)
            {
                return OperationResult.Failure(NotAdministrator);
            }

            var invitation = await _context.TenantInvitations
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(i => i.Id == invitationId
                    && i.InvitedTenantId == tenantId.Value && !i.IsDeleted, cancellationToken);

            if (invitation is null)
            {
                return OperationResult.Failure("Invitation not found.");
            }

            if (invitation.Status != InvitationStatus.Pending)
            {
                return OperationResult.Failure("Only pending invitations can be revoked.");
            }

            invitation.Status = InvitationStatus.Revoked;
            Touch(invitation);

            return await TrySaveAsync(cancellationToken)
                ? OperationResult.Success()
                : OperationResult.Failure(ChangedMeanwhile);
        }

        /// <summary>
        /// Needs no signed-in user and loads the row without tracking, since nothing is changed.
        /// </summary>
        public async Task<OperationResult<TenantInvitationPreviewDto>> PreviewAsync(
            string token,
            CancellationToken cancellationToken = default)
        {
            var (invitation, reason) = await FindUsableLinkAsync(token, tracked: false, cancellationToken);

            return invitation is null
                ? OperationResult<TenantInvitationPreviewDto>.Failure(reason!)
                : OperationResult<TenantInvitationPreviewDto>.Success(ToPreview(invitation));
        }

        /// <summary>
        /// The account is checked before the token so that an anonymous or disabled user learns
        /// nothing about the link. The invitation is loaded tracked because AcceptCoreAsync changes
        /// it and saves.
        /// </summary>
        public async Task<OperationResult<TenantInvitationPreviewDto>> AcceptLinkAsync(
            string token,
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            var account = await FindActiveAccountAsync(userId, cancellationToken);

            if (account is null)
            {
                return OperationResult<TenantInvitationPreviewDto>.Failure(
                    "Sign in with an active account to accept the invitation.");
            }

            var (invitation, reason) = await FindUsableLinkAsync(token, tracked: true, cancellationToken);

            return invitation is null
                ? OperationResult<TenantInvitationPreviewDto>.Failure(reason!)
                : await AcceptCoreAsync(invitation, account, cancellationToken);
        }

        /// <summary>
        /// Lists only unexpired Username invitations still stored as Pending. They are matched to
        /// this user by id, or by username when no id was recorded.
        /// </summary>
        public async Task<OperationResult<List<TenantInvitationDto>>> GetPendingForUserAsync(
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            var account = await FindActiveAccountAsync(userId, cancellationToken);

            // A missing or inactive account gets an empty list rather than an error.
            if (account is null)
            {
                return OperationResult<List<TenantInvitationDto>>.Success(new List<TenantInvitationDto>());
            }

            var now = DateTime.UtcNow;
            var invitations = await InvitationsWithDetails()
                .AsNoTracking()
                .Where(i => i.Channel == InvitationChannel.Username
                    && (i.InvitedUserId == userId || (i.InvitedUserId == null && i.InvitedUsername == account.Username))
                    && i.Status == InvitationStatus.Pending && i.ExpiresAt > now && !i.IsDeleted)
                .OrderByDescending(i => i.CreatedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<List<TenantInvitationDto>>.Success(invitations.Select(MapToDto).ToList());
        }

        /// <summary>
        /// Addressing is checked first, then usability (status, expiry, clinic, inviter's rights),
        /// and the generic result of AcceptCoreAsync is reduced to a plain one.
        /// </summary>
        public async Task<OperationResult> AcceptAsync(
            Guid invitationId,
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            var (invitation, account, error) = await FindAddressedInvitationAsync(invitationId, userId, cancellationToken);

            if (invitation is null || account is null)
            {
                return OperationResult.Failure(error!);
            }

            // FindAddressedInvitationAsync checks only that the invitation was sent to this
            // account; whether it is still usable is checked here.
            var unusableReason = await GetUnusableReasonAsync(invitation, cancellationToken);

            if (unusableReason is not null)
            {
                return OperationResult.Failure(unusableReason);
            }

            var result = await AcceptCoreAsync(invitation, account, cancellationToken);
            return result.Valid ? OperationResult.Success() : OperationResult.Failure(result.GetErrorMessage());
        }

        /// <summary>
        /// Declining needs only a stored Pending status; expiry, the clinic's state and the
        /// inviter's rights are not checked.
        /// </summary>
        public async Task<OperationResult> DeclineAsync(
            Guid invitationId,
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            var (invitation, account, error) = await FindAddressedInvitationAsync(invitationId, userId, cancellationToken);

            if (invitation is null || account is null)
            {
                return OperationResult.Failure(error!);
            }

            if (invitation.Status != InvitationStatus.Pending)
            {
                return OperationResult.Failure("This invitation is no longer pending.");
            }

            invitation.Status = InvitationStatus.Declined;
            // Records the answering account even when the invitation was matched by username only.
            invitation.InvitedUserId = account.Id;
            invitation.RespondedAt = DateTime.UtcNow;
            Touch(invitation);

            return await TrySaveAsync(cancellationToken)
                ? OperationResult.Success()
                : OperationResult.Failure(ChangedMeanwhile);
        }

        /// <summary>
        /// Shared by link and username acceptance. It makes the account a member, grants the
        /// offered role and marks the invitation Accepted in one save, or returns a failure and
        /// changes nothing.
        /// </summary>
        private async Task<OperationResult<TenantInvitationPreviewDto>> AcceptCoreAsync(
            TenantInvitation invitation,
            AppUser account,
            CancellationToken cancellationToken)
        {
            // A clinic is joined only with an account whose email address is verified.
            if (!await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, account.Id, cancellationToken))
            {
                return OperationResult<TenantInvitationPreviewDto>.Failure(
                    "Verify your email before you create, join or enter a clinic");
            }

            var tenantId = invitation.InvitedTenantId;

            // The role is checked again because it may have been deleted or moved since the
            // invitation was created.
            if (invitation.RoleId is { } roleId && !await RoleBelongsToAsync(roleId, tenantId, cancellationToken))
            {
                return OperationResult<TenantInvitationPreviewDto>.Failure(
                    "The role this invitation grants no longer exists. Ask the clinic for a new invitation.");
            }

            // Soft-deleted rows are loaded too, so a former member's row can be revived instead of
            // adding a second row for the same user and clinic.
            var memberships = await _context.UserTenants
                .IgnoreQueryFilters()
                .Where(ut => ut.UserId == account.Id && ut.MemberTenantId == tenantId)
                .ToListAsync(cancellationToken);

            var isMember = memberships.Any(ut => !ut.IsDeleted);

            // A link or email invitation opened by someone who is already a member and who already
            // has the offered role (or no role is offered) succeeds without a save. The invitation
            // stays Pending and can still be used by others. Username invitations always go on to
            // be consumed.
            if (isMember && invitation.Channel != InvitationChannel.Username &&
                (invitation.RoleId is not { } offeredRoleId ||
                await HasRoleAsync(account.Id, offeredRoleId, tenantId, cancellationToken)))
            {
                return OperationResult<TenantInvitationPreviewDto>.Success(ToPreview(invitation));
            }

            // The user limit is checked only when a new member would be added. Example: with a
            // limit of 5 and 5 active members the call fails, while with 4 it goes on.
            if (!isMember)
            {
                var capacityError = await GetUserLimitErrorAsync(tenantId, cancellationToken);

                if (capacityError is not null)
                {
                    return OperationResult<TenantInvitationPreviewDto>.Failure(capacityError);
                }

                // Reviving the first soft-deleted row keeps the user's earlier membership record.
                var membership = memberships.FirstOrDefault();

                if (membership is not null)
                {
                    membership.IsDeleted = false;
                    membership.ModifiedAt = DateTime.UtcNow;
                }
                else
                {
                    _context.UserTenants.Add(new UserTenant { UserId = account.Id, MemberTenantId = tenantId, TenantId = tenantId });
                }
            }

            // A soft-deleted grant of the same role in this tenant is revived, otherwise a new one
            // is added, so no duplicate role rows are created.
            if (invitation.RoleId is { } grantedRoleId)
            {
                var existing = await _context.UserRoles
                    .IgnoreQueryFilters()
                    .FirstOrDefaultAsync(ur => ur.UserId == account.Id && ur.RoleId == grantedRoleId
                        && ur.TenantId == tenantId, cancellationToken);

                if (existing is not null)
                {
                    existing.IsDeleted = false;
                }
                else
                {
                    _context.UserRoles.Add(new UserRole { UserId = account.Id, RoleId = grantedRoleId, TenantId = tenantId });
                }
            }

            invitation.Status = InvitationStatus.Accepted;
            invitation.InvitedUserId = account.Id;
            // A link or email invitation has no username until it is accepted, so the accepting
            // account's username is stored for display.
            if (string.IsNullOrEmpty(invitation.InvitedUsername))
            {
                invitation.InvitedUsername = account.Username;
            }
            invitation.RespondedAt = DateTime.UtcNow;
            Touch(invitation);

            // A concurrency failure here most likely means another request answered or changed the
            // same invitation first, so it is reported as already used.
            return await TrySaveAsync(cancellationToken)
                ? OperationResult<TenantInvitationPreviewDto>.Success(ToPreview(invitation))
                : OperationResult<TenantInvitationPreviewDto>.Failure(AlreadyUsed);
        }

        // --- Creation helpers -------------------------------------------------

        private async Task<string?> AddressToAccountAsync(
            TenantInvitation invitation, string? address, DateTime now, CancellationToken cancellationToken)
        {
            // Finds the single active account whose email matches, ignoring case and surrounding
            // spaces, and copies its id, username and email onto the invitation.
            var email = address?.Trim();

            if (string.IsNullOrEmpty(email))
            {
                return "Enter the email of the account to invite.";
            }

            var normalized = email.ToUpperInvariant();

            // Both sides are upper-cased so the match ignores case. Taking two rows is enough to
            // tell "one match" from "ambiguous" without loading every duplicate.
            var matches = await _context.AppUsers
                .IgnoreQueryFilters()
                .Where(u => u.Email != null && u.Email.ToUpper() == normalized && !u.IsDeleted)
                .Take(2)
                .ToListAsync(cancellationToken);

            if (matches.Count > 1)
            {
                return "That email matches more than one account. Send an email or link invitation instead.";
            }

            var account = matches.SingleOrDefault();

            if (account is null)
            {
                return "No account uses that email. Send an email invitation instead.";
            }

            if (!account.IsActive)
            {
                return "That account is disabled.";
            }

            // Inviting an existing member is refused here, unlike link invitations, which tolerate
            // members in AcceptCoreAsync.
            if (await IsMemberAsync(account.Id, invitation.InvitedTenantId, cancellationToken))
            {
                return $"{email} is already a member of this clinic.";
            }

            // Rejects a second open Username invitation to the same account in this clinic. The
            // row matches on id or username; expired rows still stored as Pending do not block.
            if (await _context.TenantInvitations
                .IgnoreQueryFilters()
                .AnyAsync(i => i.InvitedTenantId == invitation.InvitedTenantId
                    && i.Channel == InvitationChannel.Username
                    && (i.InvitedUserId == account.Id || i.InvitedUsername == account.Username)
                    && i.Status == InvitationStatus.Pending && i.ExpiresAt > now && !i.IsDeleted,
                    cancellationToken))
            {
                return $"{email} already has a pending invitation.";
            }

            invitation.InvitedUserId = account.Id;
            invitation.InvitedUsername = account.Username;
            invitation.InvitedEmail = account.Email;
            return null;
        }

        /// <summary>
        /// Accepts any syntactically valid email. It does not need to belong to an account, and the
        /// address is stored trimmed with its original casing.
        /// </summary>
        private async Task<string?> AddressToEmailAsync(
            TenantInvitation invitation, string? address, DateTime now, CancellationToken cancellationToken)
        {
            var email = address?.Trim();

            if (string.IsNullOrEmpty(email) || !new EmailAddressAttribute().IsValid(email))
            {
                return "Enter a valid email address.";
            }

            var normalized = email.ToUpperInvariant();
            // A pending, unexpired email invitation to the same address in this clinic, compared
            // case-insensitively, blocks a new one so the admin renews the existing one instead.
            var alreadyInvited = await _context.TenantInvitations
                .IgnoreQueryFilters()
                .AnyAsync(i => i.InvitedTenantId == invitation.InvitedTenantId
                    && i.Channel == InvitationChannel.Email && i.InvitedEmail != null
                    && i.InvitedEmail.ToUpper() == normalized
                    && i.Status == InvitationStatus.Pending && i.ExpiresAt > now && !i.IsDeleted,
                    cancellationToken);

            if (alreadyInvited)
            {
                return $"An invitation to {email} is already pending. Resend it from the invitations list instead.";
            }

            invitation.InvitedEmail = email;
            return null;
        }

        /// <summary>Creates a token and stores only its hash on the invitation.</summary>
        private static string IssueToken(TenantInvitation invitation)
        {
            // The plain token exists only in this return value; callers must hand it on before it
            // is lost, since only its hash is saved.
            var token = TenantInvitationLinks.CreateToken();
            invitation.TokenHash = TenantInvitationLinks.HashToken(token);
            return token;
        }

        /// <summary>
        /// Builds the result shown to the administrator. It reloads the saved row with its tenant,
        /// inviter and role so names are available, and adds the link and email outcome when a
        /// token exists.
        /// </summary>
        private async Task<TenantInvitationShareDto> ShareAsync(
            Guid invitationId, string? token, string? culture, CancellationToken cancellationToken)
        {
            // FirstAsync throws if the row is gone; callers invoke this right after saving that
            // row.
            var invitation = await InvitationsWithDetails()
                .AsNoTracking()
                .FirstAsync(i => i.Id == invitationId, cancellationToken);
            var share = new TenantInvitationShareDto { Invitation = MapToDto(invitation) };

            // A null token means a Username invitation, which has no link and sends no email.
            if (token is null)
            {
                return share;
            }

            share.Token = token;
            share.Link = TenantInvitationLinks.JoinUrl(_options.PublicBaseUrl, token);

            // Only the Email channel sends mail; a failed send is reported through EmailSent and
            // EmailError, not as a failed operation.
            if (invitation.Channel == InvitationChannel.Email)
            {
                var sent = await SendEmailAsync(invitation, share.Link, culture, cancellationToken);
                share.EmailSent = sent.Valid;
                share.EmailError = sent.Valid ? null : sent.GetErrorMessage();
            }

            return share;
        }

        private async Task<OperationResult> SendEmailAsync(
            TenantInvitation invitation, string link, string? culture, CancellationToken cancellationToken)
        {
            // Only an absolute http or https link is mailed, so a relative or oddly schemed base
            // URL is reported as a configuration problem instead of sending a useless link.
            if (!Uri.TryCreate(link, UriKind.Absolute, out var url) ||
                url.Scheme is not ("https" or "http"))
            {
                return OperationResult.Failure(
                    "Set Invitations:PublicBaseUrl on the server so emailed links can open the clinic's website.");
            }

            // InvitedEmail is always set for the Email channel by AddressToEmailAsync. Missing
            // related rows become an empty clinic name or a null role name.
            var email = TenantInvitationEmail.Create(
                to: invitation.InvitedEmail!,
                clinicName: invitation.InvitedTenant?.Name ?? string.Empty,
                inviterName: InviterName(invitation.InvitedByUser),
                roleName: invitation.Role?.Name,
                link,
                invitation.ExpiresAt,
                culture);

            return await _emailSender.SendAsync(email, cancellationToken);
        }

        // --- Shared helpers ---------------------------------------------------

        private async Task<(TenantInvitation? Invitation, string? Error)> FindUsableLinkAsync(
            string? token,
            bool tracked,
            CancellationToken cancellationToken)
        {
            // Malformed tokens are rejected before hashing or querying, with the same message as
            // an unknown token.
            if (!TenantInvitationLinks.IsWellFormed(token))
            {
                return (null, InvalidLink);
            }

            var hash = TenantInvitationLinks.HashToken(token!);
            var query = InvitationsWithDetails();

            if (!tracked)
            {
                query = query.AsNoTracking();
            }

            // Username invitations are excluded, so a token can open only link and email
            // invitations. The caller chooses tracking: acceptance needs a tracked row, while
            // preview does not.
            var invitation = await query.FirstOrDefaultAsync(i => i.TokenHash == hash
                && i.Channel != InvitationChannel.Username && !i.IsDeleted, cancellationToken);

            if (invitation is null)
            {
                return (null, InvalidLink);
            }

            // A found but unusable invitation is returned as null with its specific reason, so
            // callers only need to check for null.
            var reason = await GetUnusableReasonAsync(invitation, cancellationToken);

            return reason is null ? (invitation, null) : (null, reason);
        }

        /// <summary>
        /// Loads a Username invitation, tracked so callers can change it. It is returned only when
        /// it was sent to the given active account, by id or, when no id was recorded, by username.
        /// </summary>
        private async Task<(TenantInvitation? Invitation, AppUser? Account, string? Error)> FindAddressedInvitationAsync(
            Guid invitationId, Guid userId, CancellationToken cancellationToken)
        {
            var invitation = await InvitationsWithDetails().FirstOrDefaultAsync(
                i => i.Id == invitationId && i.Channel == InvitationChannel.Username && !i.IsDeleted,
                cancellationToken);

            if (invitation is null)
            {
                return (null, null, "Invitation not found.");
            }

            var account = await FindActiveAccountAsync(userId, cancellationToken);

            // A missing or inactive account yields the same "another account" message as a real
            // mismatch.
            var addressedToAccount = account is not null
                && (invitation.InvitedUserId == account.Id
                    || (invitation.InvitedUserId is null && invitation.InvitedUsername == account.Username));

            return addressedToAccount
                ? (invitation, account, null)
                : (null, null, "This invitation is addressed to another account.");
        }

        /// <summary>Returns why an open invitation cannot be used, or <c>null</c> when it still can be.</summary>
        private async Task<string?> GetUnusableReasonAsync(TenantInvitation invitation, CancellationToken cancellationToken)
        {
            // Stored terminal states are reported first; Pending and any other status fall through
            // to the remaining checks.
            switch (invitation.Status)
            {
                case InvitationStatus.Accepted:
                    return AlreadyUsed;
                case InvitationStatus.Declined:
                    return "This invitation was declined.";
                case InvitationStatus.Revoked:
                    return "The clinic withdrew this invitation.";
                case InvitationStatus.Expired:
                    return ExpiredInvitation;
            }

            // An expiry equal to the current time already counts as expired, matching MapToDto.
            if (invitation.ExpiresAt <= DateTime.UtcNow)
            {
                return ExpiredInvitation;
            }

            // The tenant comes from the included navigation, so this needs a query built with
            // InvitationsWithDetails.
            var tenant = invitation.InvitedTenant;

            if (tenant is null || !tenant.IsActive || tenant.IsDeleted)
            {
                return "This clinic is no longer available.";
            }

            // The inviter may have stopped being an administrator of the clinic while this link was open;
            // such an invitation must not grant access any more.
            if (!await IsAdministratorAsync(invitation.InvitedByUserId, invitation.InvitedTenantId, cancellationToken))
            {
                return "This invitation is no longer valid. Ask the clinic for a new one.";
            }

            return null;
        }

        /// <summary>
        /// Returns the current tenant only when the caller is an administrator there, and null when
        /// there is no current tenant or the caller lacks the right.
        /// </summary>
        private async Task<Guid?> GetAdministeredTenantAsync(Guid userId, CancellationToken cancellationToken)
        {
            if (_tenantAccessor.CurrentTenantId is not { } tenantId)
            {
                return null;
            }

            return await IsAdministratorAsync(userId, tenantId, cancellationToken) ? tenantId : null;
        }

        /// <summary>
        /// Requires an active account, an active clinic, a live membership and a live role named
        /// "Administrator" that belongs to the same clinic, both as the grant's tenant and as the
        /// role's own tenant.
        /// </summary>
        private async Task<bool> IsAdministratorAsync(Guid userId, Guid tenantId, CancellationToken cancellationToken)
        {
            if (await FindActiveAccountAsync(userId, cancellationToken) is null
                || !await _context.Tenants.IgnoreQueryFilters()
                    .AnyAsync(t => t.Id == tenantId && t.IsActive && !t.IsDeleted, cancellationToken)
                || !await IsMemberAsync(userId, tenantId, cancellationToken))
            {
                return false;
            }

            return await (from userRole in _context.UserRoles.IgnoreQueryFilters()
                          join role in _context.Roles.IgnoreQueryFilters() on userRole.RoleId equals role.Id
                          where userRole.UserId == userId && userRole.TenantId == tenantId
                              && role.TenantId == tenantId
                              && !userRole.IsDeleted && !role.IsDeleted
                              && role.Name == "Administrator"
                          select role.Id).AnyAsync(cancellationToken);
        }

        /// <summary>
        /// Ignores soft-deleted memberships, so a removed member counts as not a member.
        /// </summary>
        private Task<bool> IsMemberAsync(Guid userId, Guid tenantId, CancellationToken cancellationToken)
            => _context.UserTenants.IgnoreQueryFilters()
                .AnyAsync(ut => ut.UserId == userId && ut.MemberTenantId == tenantId && !ut.IsDeleted, cancellationToken);

        /// <summary>
        /// Loaded without tracking; callers only read it, and AcceptCoreAsync uses its Id and
        /// Username.
        /// </summary>
        private Task<AppUser?> FindActiveAccountAsync(Guid userId, CancellationToken cancellationToken)
            => _context.AppUsers.IgnoreQueryFilters().AsNoTracking()
                .FirstOrDefaultAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted, cancellationToken);

        private Task<bool> HasRoleAsync(Guid userId, Guid roleId, Guid tenantId, CancellationToken cancellationToken)
            => _context.UserRoles.IgnoreQueryFilters()
                .AnyAsync(ur => ur.UserId == userId && ur.RoleId == roleId && ur.TenantId == tenantId && !ur.IsDeleted, cancellationToken);

        private Task<bool> RoleBelongsToAsync(Guid roleId, Guid tenantId, CancellationToken cancellationToken)
            => _context.Roles.IgnoreQueryFilters()
                .AnyAsync(r => r.Id == roleId && r.TenantId == tenantId && !r.IsDeleted, cancellationToken);

        /// <summary>
        /// Reads the plan limit of the clinic's first non-deleted subscription. No subscription or
        /// a null MaxUsers both mean no limit and return null.
        /// </summary>
        private async Task<string?> GetUserLimitErrorAsync(Guid tenantId, CancellationToken cancellationToken)
        {
            var userLimit = await _context.TenantSubscriptions
                .IgnoreQueryFilters()
                .Where(s => s.ClinicTenantId == tenantId && !s.IsDeleted)
                .Select(s => s.SubscriptionPlan.MaxUsers)
                .FirstOrDefaultAsync(cancellationToken);

            if (userLimit is null)
            {
                return null;
            }

            // Counts distinct users with a live membership whose account is active and not
            // deleted, so disabled users do not use up places.
            var activeMembers = await _context.UserTenants
                .IgnoreQueryFilters()
                .Join(_context.AppUsers.IgnoreQueryFilters(), membership => membership.UserId, user => user.Id, (membership, user) => new { membership, user })
                .Where(x => x.membership.MemberTenantId == tenantId
                    && !x.membership.IsDeleted && x.user.IsActive && !x.user.IsDeleted)
                .Select(x => x.membership.UserId)
                .Distinct()
                .CountAsync(cancellationToken);

            // The limit is reached when the count equals it, so a limit of 0 refuses every new
            // member.
            return activeMembers < userLimit.Value
                ? null
                : $"This clinic's plan includes {userLimit.Value} users and all of them are in use. "
                    + "Upgrade the plan or remove a user first.";
        }

        /// <summary>
        /// Global query filters are bypassed here, so every caller must add its own IsDeleted and
        /// tenant conditions, as each query in this class does.
        /// </summary>
        private IQueryable<TenantInvitation> InvitationsWithDetails()
            => _context.TenantInvitations.IgnoreQueryFilters()
                .Include(i => i.InvitedTenant)
                .Include(i => i.InvitedByUser)
                .Include(i => i.Role);

        /// <summary>
        /// Every state change goes through here, so the modification time and Version move
        /// together.
        /// </summary>
        private static void Touch(TenantInvitation invitation)
        {
            invitation.ModifiedAt = DateTime.UtcNow;
            invitation.Version++;
        }

        /// <summary>
        /// Returns false only for a concurrency conflict; other save errors propagate to the
        /// caller.
        /// </summary>
        private async Task<bool> TrySaveAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _context.SaveChangesAsync(cancellationToken);
                return true;
            }
            catch (DbUpdateConcurrencyException)
            {
                // Clearing drops the rejected changes, so a later save on the same context does
                // not try to write them again.
                _context.ChangeTracker.Clear();
                return false;
            }
        }

        /// <summary>
        /// Uses the display name unless it is blank or whitespace, then the username, then an empty
        /// string when the inviter was not loaded.
        /// </summary>
        private static string InviterName(AppUser? inviter)
            => !string.IsNullOrWhiteSpace(inviter?.DisplayName)
                ? inviter.DisplayName
                : inviter?.Username ?? string.Empty;

        /// <summary>
        /// The preview carries only what an invitee needs to decide: the clinic, inviter, role and
        /// expiry. It holds no invitation id, token or invitee details.
        /// </summary>
        private static TenantInvitationPreviewDto ToPreview(TenantInvitation invitation)
        {
            return new TenantInvitationPreviewDto
            {
                InvitedTenantId = invitation.InvitedTenantId,
                TenantName = invitation.InvitedTenant?.Name ?? string.Empty,
                InvitedByDisplayName = InviterName(invitation.InvitedByUser),
                RoleName = invitation.Role?.Name,
                ExpiresAt = invitation.ExpiresAt,
            };
        }

        private static TenantInvitationDto MapToDto(TenantInvitation invitation)
        {
            // An invitation is stored as Pending until somebody answers it, so a past expiry would otherwise
            // never display as such. This is a display fact, not a filter: the stored status is left untouched.
            var status = invitation.Status == InvitationStatus.Pending
                         && invitation.ExpiresAt <= DateTime.UtcNow
                ? InvitationStatus.Expired
                : invitation.Status;

            return new TenantInvitationDto
            {
                Id = invitation.Id,
                InvitedTenantId = invitation.InvitedTenantId,
                TenantName = invitation.InvitedTenant?.Name ?? string.Empty,
                TenantKey = invitation.InvitedTenant?.Key ?? string.Empty,
                InvitedUserId = invitation.InvitedUserId,
                InvitedUsername = invitation.InvitedUsername,
                Channel = invitation.Channel,
                InvitedEmail = invitation.InvitedEmail,
                InvitedByUserId = invitation.InvitedByUserId,
                InvitedByDisplayName = InviterName(invitation.InvitedByUser),
                Status = status.ToString(),
                RoleName = invitation.Role?.Name,
                RoleId = invitation.RoleId,
                CreatedAt = invitation.CreatedAt,
                ExpiresAt = invitation.ExpiresAt,
                RespondedAt = invitation.RespondedAt,
            };
        }
    }
}
