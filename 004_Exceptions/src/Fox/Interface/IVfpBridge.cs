namespace JaldaTo.Fox.Interface
{
    /// <summary>The Visual FoxPro bridge (Windows COM).</summary>
    public interface IVfpBridge : IDisposable
    {
        void setApp(string app);
        void setDefault(string pCaminho);
        object createInstance(string pClasse);
        object createInstance(string pClasse, params object[] pParametros);
        object execScript(string psScript);
        T invokeProgram<T>(string programa, params object[] pParametros);
    }
}
