/*
 * Dynamic proxy for an object that lives inside the Fox bridge and is known only by a numeric id.
 * Method calls, property reads and writes, and disposal are each sent through the connection's
 * chamarMetodo as a named command with the id first. Through dynamic, any member name is accepted
 * locally and resolved only on the Fox side.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using JaldaTo.Tasks;

namespace JaldaTo.Fox.VfpBridges
{
    public class RemoteObject : DynamicObject, IDisposable
    {
        public readonly ConexaoBase conexaoBase;
        /// <summary>
        /// Id issued by the bridge's createInstance; every command sent from here carries it.
        /// </summary>
        public readonly int idObjeto;

        public RemoteObject(ConexaoBase pConexao, int pIdObjeto)
        {
            conexaoBase = pConexao;
            idObjeto = pIdObjeto;
        }

        public void invokeMethod(string pMetodo, object[] pParametros = null)
        {
            this.invokeMethod<object>(pMetodo, pParametros);
        }

        /// <summary>
        /// Este metodo chama o fox
        /// </summary>
        public T invokeMethod<T>(string pMetodo, object[] pParametros = null)
        {
            // Arguments are sent as [id, method, args...]; Soma with [1, 2] on object 5 sends
            // invokeMethod with [5, "Soma", 1, 2].
            pParametros ??= new object[0];

            var resParametros = new object[pParametros.Length + 2];
            resParametros[0] = idObjeto;
            resParametros[1] = pMetodo;

            pParametros.CopyTo(resParametros, 2);

            return (T)conexaoBase.chamarMetodo("invokeMethod", resParametros);
        }

        public async Task<T> invokeMethodAsync<T>(string pMetodo, object[] pParametros = null)
        {
            // The synchronous call runs only after TaskUtil.ChangeThread has been awaited.
            await TaskUtil.ChangeThread();
            return this.invokeMethod<T>(pMetodo, pParametros);
        }

        public Task invokeMethodAsync(string pMetodo, object[] pParametros = null)
        {
            return this.invokeMethodAsync<object>(pMetodo, pParametros);
        }

        public object GetProperty(string psField)
        {
            return conexaoBase.chamarMetodo("getProperty", new object[] { idObjeto, psField });
        }

        public void Dispose()
        {
            // Asks the bridge to remove the instance; this object keeps no disposed flag, so later
            // calls still send the same id.
            conexaoBase.chamarMetodo("removeInstance", new object[] { idObjeto });
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            //Salva os tipos genericos, necessário para descobrir se existe um assincrono...
            var typeArguments = binder.GetType().GetInterface("Microsoft.CSharp.RuntimeBinder.ICSharpInvokeOrInvokeMemberBinder").GetProperty("TypeArguments").GetValue(binder) as IList<Type>;
            // Only a first type argument named exactly Task selects the async path; Task<T> is
            // named "Task`1" and stays synchronous.
            if (typeArguments?.Count > 0 && typeArguments[0].Name == "Task")
            {
                result = invokeMethodAsync<object>(binder.Name, args);
            }
            else
            {
                result = invokeMethod<object>(binder.Name, args);
            }

            // Always reports success, so a missing member shows up as a Fox-side error rather than
            // a binder error.
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = conexaoBase.chamarMetodo("getProperty", new object[] { idObjeto, binder.Name });
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            conexaoBase.chamarMetodo("setProperty", new object[] { idObjeto, binder.Name, value });
            return true;
        }
    }
}
