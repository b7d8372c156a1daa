/*
 * An exception for failed validation that collects error messages by field name in Errors. Aviso
 * defaults to true. The constructors add errors one field at a time, from a dictionary, or by
 * copying another ValidationException under a prefix. CustomToString appends every field and its
 * messages to the text.
 */
using System;
using System.Collections.Generic;

namespace JaldaTo.Exceptions
{
    /// <summary>
    /// falha de validação
    /// </summary>
    public class ValidationException : ValmelorException
    {
        /// <summary>
        /// <see cref="ValmelorException"/>
        /// </summary>
        public override bool Aviso { get; set; } = true;

        /// <summary>
        /// Erros encontrados
        /// </summary>
        public Dictionary<string, List<string>> Errors { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// construtor padrão
        /// </summary>
        public ValidationException()
        {
            // Every constructor chains to this one, so they all start with this message.
            CustomMessage = "Dados inválidos!";
        }
        /// <summary>
        /// construtor sobrecarregado
        /// </summary>
        public ValidationException(string campo, params string[] erros) : this()
        {
            // params allows zero messages. In that case the field is still added with an empty
            // list.
            AddError(campo, erros);
        }
        /// <summary>
        /// construtor sobrecarregado
        /// </summary>
        public ValidationException(Dictionary<string, string[]> dicErros) : this()
        {
            dicErros.ForEach((campo, erros) => AddError(campo, erros));
        }
        /// <summary>
        /// construtor sobrecarregado
        /// </summary>
        public ValidationException(string campoPrefixo, ValidationException ex) : this()
        {
            // AtualizaException makes Errors point to ex's own dictionary, so it is copied first
            // and Errors is then given a new dictionary. Without this, the prefixed keys would be
            // added to ex's dictionary.
            AtualizaException(ex, false);

            var dic = new Dictionary<string, List<string>>(ex.Errors);
            Errors = new Dictionary<string, List<string>>();

            // For example, prefix "Endereco" and field "Cep" give the key "Endereco.Cep". Each
            // message list is moved across as it is, without copying.
            dic.ForEach((campo, erros) => Errors.Add(campoPrefixo + "." + campo, erros));
        }

        /// <summary>
        /// Adiciona um erro para o campo 
        /// </summary>
        public void AddError(string campo, params string[] erros)
        {
            // A field that already exists keeps its list, and the new messages are added to it,
            // including repeats.
            if (!Errors.ContainsKey(campo)) Errors.Add(campo, new List<string>());

            Errors[campo].AddRange(erros);
        }
        /// <summary>
        /// <see cref="ValmelorException"/>
        /// </summary>
        public override string CustomToString(string pOverrideMessage = null)
        {
            var strRetorno = pOverrideMessage ?? Message;

            if (Errors != null)
            {
                foreach (var oErros in Errors)
                {
                    // sMensagem starts as a single space, and StrCat adds each message after "; ".
                    var sMensagem = " ";
                    foreach (var erros in oErros.Value)
                    {
                        sMensagem = sMensagem.StrCat("; ", erros);
                    }

                    // Each field is added as "field: messages" after a blank line, following the
                    // given message or Message.
                    strRetorno = strRetorno.StrCat("\n\n", oErros.Key + ": " + sMensagem);
                }
            }

            return base.CustomToString(strRetorno);
        }
        /// <summary>
        /// <see cref="ValmelorException"/>
        /// </summary>
        public override ValmelorException AtualizaException(Exception ex, bool? messageInverse = false)
        {
            // A ValidationException passes on its error dictionary by reference. An HttpException
            // passes on its errors only when they are not null. The base class then updates the
            // rest of the exception.
            switch (ex)
            {
                case ValidationException validationEx:
                    Errors = validationEx.Errors;
                    break;

                case HttpException httpEx:
                    Errors = httpEx.Errors ?? Errors;
                    break;
            }

            return base.AtualizaException(ex, messageInverse);
        }
    }
}
