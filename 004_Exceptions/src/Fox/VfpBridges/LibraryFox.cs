using JaldaTo.Exceptions.Log;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace JaldaTo.Fox.VfpBridges
{

    public class LibFox
    {
        // '1601-01-01T02:00:00+02:00' ou 1601-01-01 02:00:00“, tipo da data aceitado pela library do fox que deve ser usada
        public static DateTime DataMinimaFox = new DateTime(1601, 1, 1, 2, 0, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Wraps the VfpBridge COM object. The object is created lazily on first use and released by
    /// Dispose, which calls the bridge's finalizar method.
    /// </summary>
    public class ConexaoBase : IDisposable
    {
        protected readonly string _sCaminhoDefault;
        protected virtual dynamic _fox { get; set; }
        protected virtual dynamic fox
        {

            get
            {
                // The COM object is activated only on the first access. Later accesses return the
                // same instance until Dispose clears it.
                if (_fox == null)
                {
                    // This check runs before the ProgID lookup, so non-Windows hosts get
                    // InvalidOperationException instead of a COM failure.
                    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        throw new InvalidOperationException("Só há suporte ao VFPBridge no Windows!");
                    }

                    try
                    {
                        // A null type means the ProgID is not registered. The message tells the
                        // user how to register it.
                        Type vfpBridgeType = Type.GetTypeFromProgID("VfpBridge.Bridge") ??
                                             throw new Exception("Não foi possível instanciar o VfpBridge!\nAbra o CMD como administrador onde se encontra o vfpbridge.exe e execute: \"vfpbridge.exe /regserver\" ");
                        _fox = Activator.CreateInstance(vfpBridgeType);
                    }
                    catch (Exception ex)
                    {
                        // Activation failures are logged and then rethrown with their original
                        // stack.
                        _logger.Log(ex, "");
                        throw;
                    }

                    // _fox is already assigned at this point, so the nested chamarMetodo reads it
                    // through this getter and does not create a second bridge. An empty default
                    // path skips setDefault.
                    if (_sCaminhoDefault != "") chamarMetodo("setDefault", new string[] { _sCaminhoDefault });
                }

                return _fox;
            }
        }

        private readonly CustomLoggerFile _logger = new CustomLoggerFile();
        public ConexaoBase(string sCaminhoDefault = "")
        {
            _sCaminhoDefault = sCaminhoDefault;
        }
        public object chamarMetodo(string pMetodo)
        {
            return chamarMetodo(pMetodo, new object[0], false);
        }
        /// <summary>
        /// Invokes a bridge method by name. Longs in parametros are rewritten in place. Results are
        /// mapped: dates are cut to whole seconds, DBNull becomes null, and
        /// "&lt;ObjectReference&gt;42" becomes RemoteObject id 42 (the digits after the
        /// 17-character prefix).
        /// </summary>
        public object chamarMetodo(string metodo, object[] parametros, bool pNaoTratarExcecao = false)
        {
            try
            {
                // A bridge that was never created is not created just to finalize it.
                if (metodo == "finalizar" && _fox == null)
                    return null;

                ParameterModifier[] modif = null;

                if (parametros != null && parametros.Length > 0)
                {
                    // Longs are narrowed to int before the call. A value outside the Int32 range
                    // throws OverflowException here.
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i] is long)
                            parametros[i] = Convert.ToInt32(parametros[i]);

                    modif = new[]
                    {
                        new ParameterModifier(parametros.Length)
                    };

                    // Every argument except the first is marked as by-reference.
                    for (int i = 1; i < parametros.Length; i++)
                        modif[0][i] = true;
                }

                // Reading fox here creates the bridge on the first call.
                object objRetorno = fox.GetType().InvokeMember(metodo, BindingFlags.InvokeMethod, null, fox, parametros, modif, null, null);


                if (objRetorno is DateTime)
                {
                    var dataReturn = (DateTime)objRetorno;

                    // em tese esse codigo serve para remover os milissegundos "null value" que o VfpBridge retorna, pois independente da hora, é retornado o milissegundo 999, porem o Fox na verdade e retorna com o millisecond 0,
                    // como o milissegundo esta definido como 999 o universal converter transforma a hora do milisegundo maior caso ela seja o dia 31-12-xxxx 23:59:59.999, tornando o dia 01-01-xxx+1 00:00:00.000. Para corrigir esse erro,
                    // estou adicionando 1millisegundo na data caso o milissegundo seja 999, e removo o millisegundo após isso. Obs: não ira mais retornar a data com os milissegundos certos, pois o Fox so trabalha com seg, min, h, dia, mes, ano.

                    if (dataReturn.Millisecond == 999)
                        dataReturn = dataReturn.AddMilliseconds(1);

                    // This drops the leftover milliseconds. For example, 10:15:30.999 becomes
                    // 10:15:31.000 and 10:15:30.500 becomes 10:15:30.000.
                    dataReturn = dataReturn.AddMilliseconds(-dataReturn.Millisecond);

                    // An Unspecified kind is relabeled Local without shifting the clock time.
                    if (dataReturn.Kind == DateTimeKind.Unspecified)
                        dataReturn = DateTime.SpecifyKind(dataReturn, DateTimeKind.Local);

                    objRetorno = dataReturn;
                }


                else if (objRetorno is string && Regex.IsMatch((string)objRetorno, "^<ObjectReference>[0-9]+$"))
                    objRetorno = new RemoteObject(this, Convert.ToInt32(((string)objRetorno).Substring(17)));
                else if (objRetorno is DBNull)
                    objRetorno = null;

                return objRetorno;
            }
            catch (TargetInvocationException tie) when (!pNaoTratarExcecao)
            {
                // When pNaoTratarExcecao is true, this filter fails and the raw
                // TargetInvocationException propagates.
                throw _tratarExcecao(tie);
            }
            catch (MissingMethodException ex) when (ex.Message == ".ctor")
            {
                //Não foi possível desserializar um objeto que não foi especificado
                return null;
            }
        }

        /// <summary>
        /// Expects the inner exception's message to be a JSON FoxException. A missing inner
        /// exception or malformed JSON gives a generic Exception that carries the full original
        /// text. The exception is returned, and the caller throws it.
        /// </summary>
        protected virtual Exception _tratarExcecao(Exception ex)
        {
            try
            {
                return JsonLib.JsonDeserialize<FoxException>(ex.InnerException.Message).ToValmelorException();
            }
            //Erro ao desserializar a exceção do fox. Provavelmente ocorrendo devido a má formação do JSON
            catch (Exception)
            {
                return new Exception("Erro ao avaliar o erro do FOX: " + ex.ToString());
            }
        }
        /// <summary>
        /// Swallows every exception. _fox is cleared even if finalizar fails, so a second Dispose
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_fox != null)
                {
                    try
                    {
                        chamarMetodo("finalizar");
                    }
                    finally
                    {
                        _fox = null;
                    }
                }
            }
            catch { }
        }
    }
}
