/*
 * Returns chat members as a plain list of ChatUserDto, with no result wrapper.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IChatDirectory
{
    Task<List<ChatUserDto>> GetMembersAsync(CancellationToken cancellationToken = default);
}
