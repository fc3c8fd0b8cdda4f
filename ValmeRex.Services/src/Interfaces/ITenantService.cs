/*
 * Contract for listing tenants, finding one by key or as the current tenant, and creating new
 * ones.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;
public interface ITenantService
{
    Task<List<TenantDto>> GetTenantsAsync(bool includeInactive = false);
    Task<TenantDto?> GetTenantByKeyAsync(string tenantKey);
    Task<TenantDto?> GetCurrentTenantAsync();
    Task<TenantDto> CreateTenantAsync(TenantCreateDto dto, Guid creatorUserId);
}
