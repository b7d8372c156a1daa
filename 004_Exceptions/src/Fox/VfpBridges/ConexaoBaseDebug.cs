/*
 * Debug variant of the FoxPro connection. On first access to fox it starts a Visual FoxPro
 * automation server over COM, loads a debug bridge object into it and applies the default path. It
 * also turns Fox-side errors into ValmelorException by reading a JSON error text from the Fox
 * session.
 */
using System;
using JaldaTo.Exceptions;

namespace JaldaTo.Fox.VfpBridges
{
    public class ConexaoBaseDebug : ConexaoBase
    {
        public ConexaoBaseDebug(string sCaminhoDefault = "") : base(sCaminhoDefault) { }

        private dynamic vfp;
        protected override dynamic fox
        {
            get
            {
                // Lazy creation: the COM server is started once and later reads reuse _fox.
                if (_fox == null)
                {
                    //Verifica se está rodando no Windows e cria a instância do objeto
                    if (_fox == null)
                        if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                        {
                            throw new InvalidOperationException("Só há suporte ao VFPBridge no Windows!");
                        }

                    // Creation repeats while the new instance's StartMode evaluates to 2, so an
                    // instance with that mode is never used.
                    do
                    {
                        Type dyn_type = Type.GetTypeFromProgID("VisualFoxpro.Application") ??
                                        throw new Exception("Não foi possível instanciar o Visual FoxPro!\nVerifique se o Visual FoxPro está corretamente instalado e se a COM VisualFoxpro.Application está acessível");

                        vfp = Activator.CreateInstance(dyn_type);
                    } while (vfp.Eval("application.StartMode") == 2);

                    vfp.OLERequestPendingTimeout = 90;
                    vfp.OLEServerBusyTimeout = 90;
                    // The goBridge variable is cleared, the search path is set, the bridge is
                    // created with bridgeDebug(), and the object read back from goBridge becomes
                    // _fox.
                    vfp.SetVar("goBridge", null);
                    vfp.DoCmd("set path to 's:\\sistema\\util\\vfpbridge\\prg'");
                    vfp.DoCmd("goBridge = bridgeDebug()");
                    _fox = vfp.Eval("goBridge");

                    // _fox is already assigned here, so setDefault goes to the new bridge; an
                    // empty path skips the call.
                    if (_sCaminhoDefault != "")
                        chamarMetodo("setDefault", new[] { _sCaminhoDefault });
                }
                return _fox;
            }
        }

        protected override Exception _tratarExcecao(Exception ex)
        {
            // The error detail is read from the Fox global gcJsonError, not from ex.
            string lsError = chamarMetodo("execScript", new object[] { "return gcJsonError" }, true)?.ToString();
            ValmelorException lsException;

            try
            {
                lsException = JsonLib.JsonDeserialize<FoxException>(lsError).ToValmelorException();
            }
            catch (Exception)
            {
                // If reading or converting the JSON throws, the original exception's text is
                // wrapped in a plain Exception.
                return new Exception("Erro ao avaliar o erro do FOX: " + ex.ToString());
            }

            return lsException;
        }

    }


}
