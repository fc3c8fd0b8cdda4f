/*
 * Stores patient consent forms and the consent templates they can be based on, and returns them as
 * DTOs inside OperationResult. Each public operation except Hash catches exceptions and turns them
 * into a failure result carrying the exception message. Creating a consent can load a template,
 * which supplies default text, signature and witness rules and an expiry window, and the drawn
 * signature is checked before the form is saved. When a signature is present and the capturing
 * user is known, a separate ElectronicSignature row stores a SHA-256 hash that ties the patient,
 * the text and the signature together. Revoking a form and deleting a template only change flags,
 * while deleting a form removes the row.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.Dental;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Services.Implementations;

public class ConsentService : IConsentService
{
    /// <summary>
    /// The three repositories are used independently; nothing here wraps the form insert and the
    /// signature insert in one shared transaction.
    /// </summary>
    private readonly IRepository<ConsentForm> _consentRepository;
    private readonly IRepository<ConsentTemplate> _templateRepository;
    private readonly IRepository<ElectronicSignature> _signatureRepository;

    /// <summary>
    /// Upper bound, in characters, on the trimmed signature string that CreateConsentAsync accepts;
    /// a longer string is rejected with the same message as one without the image data prefix.
    /// </summary>
    private const int MaxSignatureLength = 1_000_000;

    public ConsentService(
        IRepository<ConsentForm> consentRepository,
        IRepository<ConsentTemplate> templateRepository,
        IRepository<ElectronicSignature> signatureRepository)
    {
        _consentRepository = consentRepository;
        _templateRepository = templateRepository;
        _signatureRepository = signatureRepository;
    }

    #region Consent Forms

    /// <summary>
    /// Patient and ObtainedByEmployee are included so that MapToDto can fill PatientName and
    /// ObtainedByName; the newest ConsentDate comes first. An unknown patient id gives a successful
    /// empty list, not a not-found error.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ConsentFormDto>>> GetPatientConsentsAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var patientConsents = await _consentRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.ObtainedByEmployee)
                .Where(c => c.PatientId == patientId)
                .OrderByDescending(c => c.ConsentDate)
                .ToListAsync(cancellationToken);

            // Select is lazy, so MapToDto runs when the caller enumerates the result, but only
            // over the list already loaded into memory.
            var mappedResult = patientConsents.Select(MapToDto);
            return OperationResult<IEnumerable<ConsentFormDto>>.Success(mappedResult);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ConsentFormDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Same query and same result as GetPatientConsentsAsync under a second name.
    /// </summary>
    public Task<OperationResult<IEnumerable<ConsentFormDto>>> GetConsentsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        return GetPatientConsentsAsync(patientId, cancellationToken);
    }

    /// <summary>
    /// Uses the same includes as the list query so that the mapped names are filled; an id with no
    /// row gives a not-found result rather than a Failure message.
    /// </summary>
    public async Task<OperationResult<ConsentFormDto>> GetConsentByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var consent = await _consentRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.ObtainedByEmployee)
                .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

            if (consent == null)
            {
                // The not-found case is built with AddNotFoundError and the entity name instead of
                // Failure.
                var notFoundResult = new OperationResult<ConsentFormDto>();
                notFoundResult.AddNotFoundError("ConsentForm");
                return notFoundResult;
            }

            return OperationResult<ConsentFormDto>.Success(MapToDto(consent));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentFormDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first one that fails returns: signature format, then a
    /// required signature, then a required witness, then the signer name. If the template lookup
    /// returns null, the form is saved with the id as given but with no template text, rules or
    /// expiry.
    /// </summary>
    public async Task<OperationResult<ConsentFormDto>> CreateConsentAsync(ConsentFormCreateDto dto, Guid? capturedByUserId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            ConsentTemplate? template = dto.ConsentTemplateId.HasValue
                ? await _templateRepository.GetByIdAsync(dto.ConsentTemplateId.Value, cancellationToken)
                : null;

            var consentText = dto.ConsentText;
            // The caller's text wins; the template body is used only when the text is null, empty
            // or whitespace.
            if (template != null && string.IsNullOrWhiteSpace(consentText))
                consentText = template.BodyTemplate;

            // A whitespace-only signature counts as no signature, so every later check treats it
            // as absent.
            var signature = string.IsNullOrWhiteSpace(dto.SignatureData) ? null : dto.SignatureData.Trim();
            // The prefix match is ordinal and so case-sensitive, and nothing past the prefix is
            // decoded. For example, a 1,000,001-character data URI fails here even though its
            // prefix is correct.
            if (signature != null && (!signature.StartsWith("data:image/", StringComparison.Ordinal) || signature.Length > MaxSignatureLength))
                return OperationResult<ConsentFormDto>.Failure("The signature could not be read. Clear the pad and sign again.");
            // Template requirements apply only when consent is granted, so a refusal can be
            // recorded without a signature or a witness.
            if (dto.IsGranted && template != null && template.RequiresSignature && signature == null)
                return OperationResult<ConsentFormDto>.Failure("The patient needs to sign this consent.");
            if (dto.IsGranted && template != null && template.RequiresWitness && string.IsNullOrWhiteSpace(dto.WitnessName))
                return OperationResult<ConsentFormDto>.Failure("This consent needs a witness.");
            // Any signature needs a signer name, whatever the template or the grant flag.
            if (signature != null && string.IsNullOrWhiteSpace(dto.SignedByName))
                return OperationResult<ConsentFormDto>.Failure("Enter the name of the person signing.");

            // An unparseable or null Type falls back to GeneralTreatment; Enum.TryParse also
            // accepts numeric strings. ConsentDate is local time, while the signature row below
            // uses UTC.
            var consent = new ConsentForm
            {
                PatientId = dto.PatientId,
                Type = Enum.TryParse<ConsentType>(dto.Type, out var type) ? type : ConsentType.GeneralTreatment,
                ConsentTemplateId = dto.ConsentTemplateId,
                ExaminationId = dto.ExaminationId,
                ConsentText = consentText,
                IsGranted = dto.IsGranted,
                ConsentDate = DateTime.Now,
                SignatureData = signature,
                SignedByName = dto.SignedByName?.Trim(),
                SignerRelationship = dto.SignerRelationship?.Trim(),
                WitnessName = dto.WitnessName?.Trim(),
                ObtainedByEmployeeId = dto.ObtainedByEmployeeId,
                Notes = dto.Notes?.Trim()
            };
            // The pattern is false for null, zero and negative values, so those forms get no
            // expiry. A ValidForDays of 365 gives an expiry 365 days after a second DateTime.Now
            // reading, which can differ slightly from ConsentDate.
            if (template?.ValidForDays is > 0)
                consent.ExpiryDate = DateTime.Now.AddDays(template.ValidForDays.Value);

            // created.Id links the signature row and drives the re-query below.
            var created = await _consentRepository.AddAsync(consent, cancellationToken);

            // Without a capturing user id, the signature is kept only on the form itself and no
            // hash row is written.
            if (signature != null && capturedByUserId.HasValue)
            {
                // The hash covers the form's final ConsentText, which may have come from the
                // template, so it matches what was actually stored.
                await _signatureRepository.AddAsync(new ElectronicSignature
                {
                    SignedByUserId = capturedByUserId.Value,
                    PatientId = consent.PatientId,
                    EntityType = SignatureEntityType.ConsentForm,
                    EntityId = created.Id,
                    SignerName = consent.SignedByName,
                    SignerRole = consent.SignerRelationship,
                    SignatureData = signature,
                    Method = SignatureMethod.Drawn,
                    SignedAt = DateTime.UtcNow,
                    HashValue = Hash(consent.ConsentText, signature, consent.PatientId)
                }, cancellationToken);
            }

            // AddAsync's result is read again with navigations included so that the DTO carries
            // the patient and employee names; the null-forgiving operator assumes the row just
            // added is found.
            var withRelations = await _consentRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.ObtainedByEmployee)
                .FirstOrDefaultAsync(c => c.Id == created.Id, cancellationToken);

            return OperationResult<ConsentFormDto>.Success(MapToDto(withRelations!));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentFormDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Revocation keeps the record and only sets flags. RevokedDate is local time and ModifiedAt is
    /// UTC; revoking again overwrites RevokedDate.
    /// </summary>
    public async Task<OperationResult<ConsentFormDto>> RevokeConsentAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var consent = await _consentRepository.GetByIdAsync(id, cancellationToken);
            if (consent == null)
            {
                var notFoundResult = new OperationResult<ConsentFormDto>();
                notFoundResult.AddNotFoundError("ConsentForm");
                return notFoundResult;
            }

            consent.IsRevoked = true;
            consent.RevokedDate = DateTime.Now;
            consent.ModifiedAt = DateTime.UtcNow;
            await _consentRepository.UpdateAsync(consent, cancellationToken);

            var withRelations = await _consentRepository.Query()
                .Include(c => c.Patient)
                .Include(c => c.ObtainedByEmployee)
                .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

            return OperationResult<ConsentFormDto>.Success(MapToDto(withRelations!));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentFormDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A hard delete; the existence check comes first so that a missing id gives not-found rather
    /// than whatever DeleteAsync does.
    /// </summary>
    public async Task<OperationResult> DeleteConsentAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var consent = await _consentRepository.GetByIdAsync(id, cancellationToken);
            if (consent == null)
            {
                var notFoundResult = new OperationResult();
                notFoundResult.AddNotFoundError("ConsentForm");
                return notFoundResult;
            }

            await _consentRepository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Seeds built-in templates by name. Each DentalConsentTemplates entry yields an English and an
    /// Arabic template, and a name already present among all templates, inactive ones included, is
    /// skipped, so repeated runs add nothing. For example, with three entries whose English names
    /// already exist, only the three Arabic ones are added and 3 is returned.
    /// </summary>
    public async Task<OperationResult<int>> AddDentalTemplatesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var existing = await _templateRepository.Query().Select(t => t.Name).ToListAsync(cancellationToken);
            var added = 0;
            foreach (var template in DentalConsentTemplates.All)
            {
                // Pairs each language code with that language's name and body so that one loop
                // body handles both.
                foreach (var (language, name, body) in new[] { ("en", template.NameEn, template.BodyEn), ("ar", template.NameAr, template.BodyAr) })
                {
                    // List.Contains compares names exactly and case-sensitively, so a name that
                    // differs only in case or spacing is added again.
                    if (existing.Contains(name)) continue;
                    // Seeded templates always require a signature; the witness rule and
                    // ValidForDays keep their defaults, so they set no expiry unless the property
                    // defaults to a positive value.
                    await _templateRepository.AddAsync(new ConsentTemplate
                    {
                        Name = name,
                        Type = template.Type,
                        BodyTemplate = body,
                        Language = language,
                        RequiresSignature = true,
                        IsActive = true
                    }, cancellationToken);
                    added++;
                }
            }
            return OperationResult<int>.Success(added);
        }
        catch (Exception ex)
        {
            return OperationResult<int>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The input is the patient id as 32 hex digits without hyphens, then the text, then the
    /// signature, separated by newlines and UTF-8 encoded. The output is 64 uppercase hex
    /// characters. Any change to this layout produces different values from the hashes already
    /// stored for the same inputs.
    /// </summary>
    public static string Hash(string text, string signature, Guid patientId)
    {
        var bytes = Encoding.UTF8.GetBytes($"{patientId:N}\n{text}\n{signature}");
        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    #endregion

    #region Consent Templates

    /// <summary>
    /// Only active templates are returned, ordered by name, so templates soft-deleted by
    /// DeleteTemplateAsync disappear from this list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ConsentTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var templates = await _templateRepository.Query()
                .Where(t => t.IsActive)
                .OrderBy(t => t.Name)
                .ToListAsync(cancellationToken);

            var mappedResult = templates.Select(MapTemplateToDto);
            return OperationResult<IEnumerable<ConsentTemplateDto>>.Success(mappedResult);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ConsentTemplateDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// New templates are always active whatever dto.IsActive says. A null Name throws inside the
    /// try and comes back as a Failure with the exception message.
    /// </summary>
    public async Task<OperationResult<ConsentTemplateDto>> CreateTemplateAsync(ConsentTemplateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var template = new ConsentTemplate
            {
                Name = dto.Name.Trim(),
                Type = Enum.TryParse<ConsentType>(dto.Type, out var type) ? type : ConsentType.GeneralTreatment,
                BodyTemplate = dto.BodyTemplate,
                Language = dto.Language,
                RequiresSignature = dto.RequiresSignature,
                RequiresWitness = dto.RequiresWitness,
                ValidForDays = dto.ValidForDays,
                IsDefault = dto.IsDefault,
                IsActive = true
            };

            var created = await _templateRepository.AddAsync(template, cancellationToken);
            return OperationResult<ConsentTemplateDto>.Success(MapTemplateToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentTemplateDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Every editable field is overwritten, IsActive included, so this can reactivate a deleted
    /// template. An unparseable Type resets the template to GeneralTreatment rather than keeping
    /// its old type.
    /// </summary>
    public async Task<OperationResult<ConsentTemplateDto>> UpdateTemplateAsync(ConsentTemplateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var template = await _templateRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (template == null)
            {
                var notFoundResult = new OperationResult<ConsentTemplateDto>();
                notFoundResult.AddNotFoundError("ConsentTemplate");
                return notFoundResult;
            }

            template.Name = dto.Name.Trim();
            template.Type = Enum.TryParse<ConsentType>(dto.Type, out var type) ? type : ConsentType.GeneralTreatment;
            template.BodyTemplate = dto.BodyTemplate;
            template.Language = dto.Language;
            template.RequiresSignature = dto.RequiresSignature;
            template.RequiresWitness = dto.RequiresWitness;
            template.ValidForDays = dto.ValidForDays;
            template.IsDefault = dto.IsDefault;
            template.IsActive = dto.IsActive;
            template.ModifiedAt = DateTime.UtcNow;

            await _templateRepository.UpdateAsync(template, cancellationToken);
            return OperationResult<ConsentTemplateDto>.Success(MapTemplateToDto(template));
        }
        catch (Exception ex)
        {
            return OperationResult<ConsentTemplateDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// A soft delete: the row stays, so forms that point to it keep their ConsentTemplateId,
    /// CreateConsentAsync can still load it by id, and AddDentalTemplatesAsync still counts its
    /// name as existing.
    /// </summary>
    public async Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var template = await _templateRepository.GetByIdAsync(id, cancellationToken);
            if (template == null)
            {
                var notFoundResult = new OperationResult();
                notFoundResult.AddNotFoundError("ConsentTemplate");
                return notFoundResult;
            }

            template.IsActive = false;
            template.ModifiedAt = DateTime.UtcNow;
            await _templateRepository.UpdateAsync(template, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    #endregion

    #region Mapping Helpers

    /// <summary>
    /// PatientName and ObtainedByName are null when the navigations were not loaded or are absent.
    /// Type is written as the enum name, which Enum.TryParse on create accepts back.
    /// </summary>
    private static ConsentFormDto MapToDto(ConsentForm c)
    {
        return new ConsentFormDto
        {
            Id = c.Id,
            PatientId = c.PatientId,
            PatientName = c.Patient?.Name,
            Type = c.Type.ToString(),
            ConsentTemplateId = c.ConsentTemplateId,
            ExaminationId = c.ExaminationId,
            ConsentText = c.ConsentText,
            IsGranted = c.IsGranted,
            ConsentDate = c.ConsentDate,
            SignatureData = c.SignatureData,
            SignedByName = c.SignedByName,
            SignerRelationship = c.SignerRelationship,
            WitnessName = c.WitnessName,
            ObtainedByEmployeeId = c.ObtainedByEmployeeId,
            ObtainedByName = c.ObtainedByEmployee?.Name,
            ExpiryDate = c.ExpiryDate,
            IsRevoked = c.IsRevoked,
            RevokedDate = c.RevokedDate,
            Notes = c.Notes
        };
    }

    /// <summary>
    /// A field-for-field copy; Type is written as the enum name, matching the parse in
    /// CreateTemplateAsync and UpdateTemplateAsync.
    /// </summary>
    private static ConsentTemplateDto MapTemplateToDto(ConsentTemplate t)
    {
        return new ConsentTemplateDto
        {
            Id = t.Id,
            Name = t.Name,
            Type = t.Type.ToString(),
            BodyTemplate = t.BodyTemplate,
            Language = t.Language,
            RequiresSignature = t.RequiresSignature,
            RequiresWitness = t.RequiresWitness,
            ValidForDays = t.ValidForDays,
            IsDefault = t.IsDefault,
            IsActive = t.IsActive
        };
    }

    #endregion
}
