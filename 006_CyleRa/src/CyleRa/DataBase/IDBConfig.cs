namespace CyleRa.DataBase
{
    /// <summary>Nome base dos arquivos de banco: {GetBaseDBName()}_App.db e {GetBaseDBName()}_{area}.db.</summary>
    public interface IDBConfig
    {
        /// <summary>
        /// This is read on every context creation, so a different value points new contexts at
        /// different files.
        /// </summary>
        string GetBaseDBName();
    }
}
