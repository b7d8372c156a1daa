
/*
 * Read-only configuration repository IN_COMMAND_LINE that reads values from the process arguments.
 * Get, GetSync and GetList re-read Environment.GetCommandLineArgs on each call and share one key
 * lookup.
 */
namespace JaldaTo.Cfgs.Services;

public class InCommandLineRepoService:IConfigRepository, IConfigRepositorySync {
   public List<string> SupportedRepositories =>["IN_COMMAND_LINE"];

   public virtual Task<LibCfgRetorno?> Get<T>(LibCfg<T> pCfg, int? idArea = null) {
      return Task.FromResult(GetSync(pCfg));
   }

   public LibCfgRetorno? GetSync<T>(LibCfg<T> pCfg) {
      var argumentos = Environment.GetCommandLineArgs();
      return SearchKeyInCommandLine(pCfg, argumentos);
   }

   public async Task<List<LibCfgRetorno>> GetList(List<ILibCfg> pCfgs, int? idArea = null) {
      var argumentos = Environment.GetCommandLineArgs();

      // Keys with no matching argument give null, and OfType drops them, so the list can be
      // shorter than pCfgs.
      return pCfgs.Select(c => SearchKeyInCommandLine(c, argumentos)).OfType<LibCfgRetorno>().ToList();
   }

   /// <summary>
   /// Matching ignores case and leading dashes, and the first match wins: key "Porta" with argument
   /// "--porta=8080" gives "8080". The split keeps the argument's casing and any later '=', so
   /// "--conn=a=b" gives "a=b".
   /// </summary>
   private static LibCfgRetorno? SearchKeyInCommandLine(ILibCfg pCfg, string[] argumentos) {
      var key = pCfg.Key.ToUpper().Trim();
      var lineKey = argumentos.FirstOrDefault(a => {
         var item =a.ToUpper();
         return item.TrimStart('-').StartsWith(key + "=")
                &&a.Contains('=');
      });

      if (lineKey is not null) {
         var value = lineKey.Split(new[] { '=' }, 2)[1]; //vai pegar o Valor atrelado a chave

         return new LibCfgRetorno {
            Key = pCfg.Key,
            ValueString = value
         };
      }

      return null;
   }

   /// <summary>
   /// Returns a faulted task, so NotSupportedException surfaces when the task is awaited, not at
   /// the call.
   /// </summary>
   public virtual  Task Set<T>(LibCfg<T> pEnv, string?  pNewValueString, T? pNewValueOriginal, int? idArea = null) {
      return Task.FromException(new NotSupportedException());
   }

   public virtual Task Delete<T>(LibCfg<T> pConfig, int? idArea = null) {
      return Task.FromException(new NotSupportedException());
   }
}
