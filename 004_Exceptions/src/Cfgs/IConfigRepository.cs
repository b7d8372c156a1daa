namespace JaldaTo.Cfgs
{
    /// <summary>A place where configuration values live (command line, file, memory, database...).</summary>
    public interface IConfigRepository
    {
        List<string> SupportedRepositories { get; }
        Task<LibCfgRetorno?> Get<T>(LibCfg<T> pCfg, int? idArea = null);
        Task<List<LibCfgRetorno>> GetList(List<ILibCfg> pCfgs, int? idArea = null);
        Task Set<T>(LibCfg<T> pCfg, string pNewValueString, T pNewValueOriginal, int? idArea = null);
        Task Delete<T>(LibCfg<T> pCfg, int? idArea = null);
    }
}
