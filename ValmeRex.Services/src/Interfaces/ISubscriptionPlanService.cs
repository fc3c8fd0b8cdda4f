/*
 * Declares the subscription plan catalogue contract. It covers create, read, update and delete for
 * plans, a bulk publish step to Stripe, and custom field templates scoped to a plan. Unlike most
 * interfaces here it has no RemoteService attribute. It imports the data-model namespace for
 * CustomFieldEntityType, which narrows template listings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;


namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Subscription plan catalogue management, including publishing plans to Stripe and
/// per-plan custom field templates.
/// </summary>
public interface ISubscriptionPlanService
{
    Task<OperationResult<IEnumerable<SubscriptionPlanDto>>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<SubscriptionPlanDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<SubscriptionPlanDto>> CreateAsync(SubscriptionPlanDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<SubscriptionPlanDto>> UpdateAsync(Guid id, SubscriptionPlanDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Publishing takes no plan id, so it acts on the catalogue rather than one plan, and it
    /// reports an int in its result.
    /// </summary>
    Task<OperationResult<int>> PublishToStripeAsync(CancellationToken cancellationToken = default);

    // Field template per (plan × entity type)
    Task<OperationResult<IEnumerable<CustomFieldDefinitionDto>>> GetFieldTemplatesAsync(
        Guid planId, CustomFieldEntityType? entityType = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// One save call handles both new and existing templates for the given plan id, and
    /// GetFieldTemplatesAsync lists all entity types when its filter is null.
    /// </summary>
    Task<OperationResult<CustomFieldDefinitionDto>> SaveFieldTemplateAsync(
        Guid planId, CustomFieldDefinitionCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletion is by template id alone, with no plan id.
    /// </summary>
    Task<OperationResult> DeleteFieldTemplateAsync(Guid templateId, CancellationToken cancellationToken = default);
}
