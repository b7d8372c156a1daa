/*
 * Declares a synchronous lookup that answers a LibCfg setting with a nullable LibCfgRetorno.
 */
namespace JaldaTo.Cfgs
{
    public interface IConfigRepositorySync
    {
        LibCfgRetorno? GetSync<T>(LibCfg<T> pCfg);
    }
}
