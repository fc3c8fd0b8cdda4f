/*
 * Pairs a Changed event with a Notify call, both carrying an optional tenant id.
 */
namespace ValmeRex.Services.Interfaces;

public interface IChatActivityNotifier
{
    event Action<Guid?> Changed;
    void Notify(Guid? tenantId);
}
