
/*
 * Fills the IN_MEMORY repository slot of both the async and sync configuration contracts. Reads
 * report no value, GetList returns an empty list, and Set and Delete complete without storing or
 * raising anything.
 */
namespace JaldaTo.Cfgs.Services;

public class InMemoryConfigRepoService : IConfigRepository, IConfigRepositorySync{
   public List<string> SupportedRepositories => ["IN_MEMORY"];

   public async Task<LibCfgRetorno?> Get<T>(LibCfg<T> pEnv, int? idArea = null) {
      return null;
   }

   public LibCfgRetorno? GetSync<T>(LibCfg<T> pEnv) {
      return null;
   }

   public async Task Delete<T>(LibCfg<T> pEnv, int? idArea = null) {
      return;
   }

   public async Task Set<T>(LibCfg<T> pEnv, string pNewValueString,T pNewValueOriginal, int? idArea = null) {
      return;
   }

   public async Task<List<LibCfgRetorno>> GetList(List<ILibCfg> pCfgs, int? idArea = null) {
      return new List<LibCfgRetorno>();
   }
}
