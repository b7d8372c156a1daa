/*
 * Entry point to the FoxPro bridge. It picks the normal or debug connection, then turns app and
 * path settings, object creation, script execution and program calls into named commands sent
 * through chamarMetodo. Objects created on the Fox side come back as RemoteObject proxies that
 * share this connection, so disposing the bridge disposes that shared connection.
 */
using System;
using System.Collections.Generic;
using JaldaTo.Fox.Interface;

namespace JaldaTo.Fox.VfpBridges
{
    public class VfpBridge : IDisposable, IVfpBridge
    {
        private readonly ConexaoBase conexaoBase;

        /// <summary>
        /// debugFox selects ConexaoBaseDebug; otherwise a plain ConexaoBase is used, both taking
        /// the same default path.
        /// </summary>
        public VfpBridge(string pPathDefault = "", bool debugFox = false)
        {
            if (debugFox)
            {
                conexaoBase = new ConexaoBaseDebug(pPathDefault);
            }
            else
            {
                conexaoBase = new ConexaoBase(pPathDefault);
            }

        }

        /// <summary>
        /// Runs the other constructor first, so setApp is sent over an already chosen connection.
        /// </summary>
        public VfpBridge(string pPathDefault, string pApp, bool debugFox = false) : this(pPathDefault, debugFox)
        {
            setApp(pApp);
        }

        public void setApp(string app)
        {
            conexaoBase.chamarMetodo("setApp", new[] { app });
        }

        public void setDefault(string pCaminho)
        {
            conexaoBase.chamarMetodo("setDefault", new[] { pCaminho });
        }

        public object createInstance(string pClasse)
        {
            return createInstance(pClasse, new object[0]);
        }

        /// <summary>
        /// Sends [class, args...] and expects a boxed int id back; any other return type makes the
        /// cast throw.
        /// </summary>
        public object createInstance(string pClasse, params object[] pParametros)
        {
            var resParametros = new object[pParametros.Length + 1];
            resParametros[0] = pClasse;

            pParametros.CopyTo(resParametros, 1);

            var idObjeto = (int)conexaoBase.chamarMetodo("createInstance", resParametros);

            return new RemoteObject(conexaoBase, idObjeto);
        }

        public object execScript(string psScript)
        {
            return conexaoBase.chamarMetodo("execscript", new object[] { psScript });
        }

        /// <summary>
        /// Este metodo chama o fox
        /// </summary>
        public T invokeProgram<T>(string programa, params object[] pParametros)
        {
            object[] resParametros;

            // A null array, passed explicitly, sends only the program name.
            if (pParametros != null)
            {
                resParametros = new object[pParametros.Length + 1];
                pParametros.CopyTo(resParametros, 1);
                resParametros[0] = programa;
            }
            else
            {
                resParametros = new object[] { programa };
            }

            var ret = conexaoBase.chamarMetodo("invokeProgram", resParametros);

            // Values in resParametros are copied back into the caller's array, so anything written
            // into it during the call reaches the caller; with params this is visible only when
            // the caller passed an array.
            if (pParametros != null)
            {
                for (int i = 0; i < pParametros.Length; i++)
                {
                    pParametros[i] = resParametros[i + 1];
                }
            }

            return (T)ret;
        }

        /// <summary>
        /// Disposes the shared connection, which any RemoteObject made from this bridge also uses.
        /// </summary>
        public void Dispose()
        {
            this.conexaoBase.Dispose();
        }
    }
}
