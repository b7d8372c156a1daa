/*
 * Deserialization shape for an error reported by FoxPro, plus its conversion into
 * ValmelorException. The conversion copies method, code, message and trace, marks some codes as
 * warnings, adds the user value to the message and attaches the list of loaded programs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaTo.Exceptions;
using JaldaTo.Exceptions.Models;

namespace JaldaTo.Fox.VfpBridges
{
    public class FoxException
    {
        public virtual string Programa { get; set; }
        public virtual string Metodo { get; set; }
        public virtual int Erro { get; set; }
        public virtual string Mensagem { get; set; }
        public virtual string Trace { get; set; }
        public virtual string Conteudo { get; set; }
        public virtual string Detalhes { get; set; }
        public virtual string ValorUsuario { get; set; }
        public virtual List<Programa> Programs { get; set; }

        public ValmelorException ToValmelorException()
        {
            // Error 2071 or any negative code makes the exception a warning (Aviso).
            var ex = new ValmelorException
            {
                CustomSource = Metodo,
                CodigoErro = Erro,
                Aviso = Erro == 2071 || Erro < 0,
                CustomMessage = Mensagem,
                CustomStackTrace = Trace
            };
            
            // Code 1410 is also forced to a warning.
            if ((new[] { 1410 }).Contains(Erro))
            {
                ex.Aviso = true;
            }

            // The user value is appended only if it is non-empty and not already in the message;
            // "Campo inválido" with "ABC" becomes "Campo inválido - ABC".
            if (ValorUsuario?.Length > 0 && ex.CustomMessage.Contains(ValorUsuario) == false)
            {
                ex.CustomMessage += " - " + ValorUsuario;
            }

            // Both Data entries, including the error code, are added only when a program list
            // exists and is non-empty.
            if (Programs?.Count > 0)
            {
                ex.Data.Add("Programas Carregados", Programs);
                ex.Data.Add("Código do erro", Erro);
            }

            return ex;
        }
    }
}
