/*
 * Kinds of care episode, such as pregnancy, surgery or rehabilitation.
 */
namespace ValmeRex.Data.Models;

public enum CareEpisodeType
{
    Pregnancy,
    Surgery,
    Treatment,
    PostOperative,
    Rehabilitation
}
