/*
 * Configuration repository IN_FILE_CONFIG that reads values from the application's IConfiguration,
 * resolved from the injected provider on every synchronous read. Get wraps GetSync in a completed
 * task. Set and Delete fail with NotSupportedException inside a faulted task.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Cfgs;

namespace JaldaTo.Cfgs.Services;

public class InFileConfigRepoService:IConfigRepository, IConfigRepositorySync {
   protected readonly IServiceProvider ServiceProvider;
   public List<string> SupportedRepositories =>["IN_FILE_CONFIG"];

   public InFileConfigRepoService(IServiceProvider pServiceProvider) {
      this.ServiceProvider=pServiceProvider;
   }

   public  virtual Task<LibCfgRetorno?> Get<T>(LibCfg<T> pCfg, int? idArea = null) {
      return Task.FromResult(GetSync(pCfg));
   }

   public virtual LibCfgRetorno? GetSync<T>(LibCfg<T> pCfg) {
      // GetRequiredService throws if no IConfiguration is registered.
      var configuration = ServiceProvider.GetRequiredService<IConfiguration>();
      //pegando o valor da chave, caso não exista retorna null
      var cfgValue=configuration.GetSection(pCfg.Key).Value;



      // Value is also null for a key that names a section with only children, e.g. "Logging"
      // rather than "Logging:LogLevel:Default", so such keys read as absent.
      if(cfgValue is not null) {
         return new LibCfgRetorno() {
            Key=pCfg.Key,
            ValueString=cfgValue
         };
      }

      return null;
   }

   public virtual Task Set<T>(LibCfg<T> pEnv, string pNewValueString, T pNewValueOriginal, int? idArea = null) {
      return Task.FromException(new NotSupportedException());
   }

   public virtual Task Delete<T>(LibCfg<T> pConfig, int? idArea = null) {
      return Task.FromException(new NotSupportedException());
   }

   public async Task<List<LibCfgRetorno>> GetList(List<ILibCfg> pCfgs, int? idArea = null) {
      return null;
   }
}
