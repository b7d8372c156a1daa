/*
 * Base exception whose Message, Source, StackTrace and Data come from settable Custom* properties,
 * so its state can be copied between instances; JSON attributes name these Message, Source, Data
 * and ErrorCode. Aviso marks an expected error: when it is set, ToString returns only the message
 * and the stack trace is hidden outside tests. CreateInstance turns any exception, including an
 * AggregateException, into a ValmelorException. AtualizaException copies the message, type, trace,
 * source, data and inner exception chain from another exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;
using JaldaTo.Json;
using JaldaTo.Utils.Tests;
namespace JaldaTo.Exceptions {
    [JsonConverter(typeof(ValmelorExceptionJsonConverter<ValmelorException>))]
    public class ValmelorException : Exception {
        public override string ToString() {
            return CustomToString();
        }

        [JsonIgnore]
        public override string Message => this.CustomMessage;
        [JsonIgnore]
        public override string Source => this.CustomSource ?? "";
        [JsonIgnore]
        public override string StackTrace => this.CustomStackTrace ?? "";
        [JsonIgnore]
        public override IDictionary Data => this.CustomData;

        public virtual bool Aviso { get; set; }
        public virtual bool AddDataInMessage { get; set; }
        [JsonPropertyName("ErrorCode")] public virtual int? CodigoErro { get; set; }

        protected string _CustomMessage = "";
        [JsonPropertyName("Message")]
        public virtual string CustomMessage {
            get {
                var msg = this._CustomMessage;

                // Data is appended as indented JSON only when AddDataInMessage is set or tests are
                // running; _CustomMessage always holds the bare text.
                if (this.AddDataInMessage || LibTests.InTests()) {
                    if (this.Data.Count > 0) {
                        msg += "\n" + JsonLib.JsonSerialize(this.Data, new System.Text.Json.JsonSerializerOptions(JsonLib.DefaultOptions) {
                            WriteIndented = true
                        });
                    }
                }

                if (LibTests.InTests()) {
                    msg += "\n" + this.CustomStackTrace;
                }

                return msg;
            }
            set => this._CustomMessage = value;
        }

        [JsonPropertyName("Source")] public virtual string CustomSource { get; set; }
        public virtual string ErrorType { get; set; }

        protected string _CustomStackTrace;
        public virtual string CustomStackTrace {
            // Returns null for Aviso outside tests; otherwise it returns the stored trace joined
            // to the runtime trace of this instance, which adds nothing until the instance is
            // thrown.
            get => this.Aviso && !LibTests.InTests() ? null : this._CustomStackTrace + "\n" + base.StackTrace;
            set => this._CustomStackTrace = value;
        }

        [JsonIgnore]
        public Exception OriginalException { get; set; }

        [JsonPropertyName("Data")]
        public virtual IDictionary CustomData { get; set; } = new Dictionary<string, object>();

        public ValmelorException() {
        }

        /// <summary>
        /// A message alone makes an Aviso exception, while the parameterless constructor leaves
        /// Aviso false.
        /// </summary>
        public ValmelorException(string msg) {
            CustomMessage = msg;
            this.Aviso = true;
        }

        public virtual string CustomToString(string pOverrideMessage = null) {
            var pMessage = pOverrideMessage ?? Message;
            if (this.Aviso) {
                return pMessage;
            }

            // Non-Aviso rendering follows the Exception.ToString layout: the message, then the
            // inner exception after ' ---> ' with an end marker, then the stack trace.
            if (InnerException != null) {
                pMessage = pMessage + " ---> " + InnerException + Environment.NewLine + "   --- End of inner exception stack trace ---";
            }

            if (StackTrace != null) {
                pMessage = pMessage + Environment.NewLine + StackTrace;
            }

            return pMessage;
        }

        public static ValmelorException CreateInstance(Exception ex, string mensagem = null, bool? messageInverse = false) {
            switch (ex) {
                case AggregateException aggregateException:
                    return CreateInstance(aggregateException, mensagem, messageInverse);
            }

            // The raw _CustomMessage is used so that any Data JSON or test stack trace added by
            // the getter is not baked into the new message.
            string newMessage = ex is ValmelorException exValmelor ? exValmelor._CustomMessage : ex.Message;
            // With mensagem 'Falha' and message 'timeout' the result is 'Falha\ntimeout', or
            // 'timeout\nFalha' when messageInverse is true.
            if (mensagem != null) {
                if (messageInverse == true) {
                    newMessage = newMessage + "\n" + mensagem;
                } else {
                    newMessage = mensagem + "\n" + newMessage;
                }
            }

            ValmelorException valmelorException = null;
            switch (ex) {
                // A ValmelorException is updated in place and the same instance is returned; any
                // other exception is wrapped, and AtualizaException then clears the Aviso that the
                // constructor set.
                case ValmelorException customEx:
                    valmelorException = customEx;
                    valmelorException.CustomMessage = newMessage;
                    break;
                default:
                    valmelorException = new ValmelorException(newMessage);
                    valmelorException.AtualizaException(ex, messageInverse);
                    break;
            }

            return valmelorException;
        }

        public static ValmelorException CreateInstance(AggregateException pEx, string mensagem = null, bool? messageInverse = false) {
            var aviso = true;
            string message = "";
            // First throws when the aggregate has no inner exceptions; the loop reassigns firstEx
            // on each pass, so the instance is built from the last inner exception.
            Exception firstEx = pEx.InnerExceptions.First();
            pEx.InnerExceptions.ForEach(ex => {
                string msg = ex.ToString();
            
                if (!message.Contains(msg)) { // Aggregate muitas vezes chama a mesma instancia varias vezes.
                    // Each distinct inner text becomes a '- ' item separated by a blank line, and
                    // texts already contained in the message are skipped.
                    message = StringExtension.Concat(message, "\n\n", $"- {ex}");
                }
            
                // The result stays Aviso only if every inner exception is an Aviso
                // ValmelorException.
                if (!(ex is ValmelorException customEx && customEx.Aviso)) {
                    aviso = false;
                }
            
                firstEx = ex;
            });

            // When the last inner exception is a ValmelorException, that same object receives the
            // aggregate's message, Aviso and stack trace; the final call then applies mensagem.
            var valmelorException = CreateInstance(firstEx, null, false);
            valmelorException.OriginalException = pEx;
            valmelorException.CustomMessage = message;
            valmelorException.Aviso = aviso;
            valmelorException.CustomStackTrace = pEx.StackTrace;

            return CreateInstance(valmelorException, mensagem, messageInverse);
        }

        public virtual ValmelorException AtualizaException(Exception ex, bool? messageInverse = false) {
            this.OriginalException = ex;

            switch (ex) {
                case ValmelorException customEx:
                    this.Aviso = customEx.Aviso;
                    this.ErrorType = customEx.ErrorType;
                    break;
                default:
                    this.Aviso = false;
                    this.ErrorType = ex.GetType().Name;
                    break;
            }

            // The exception's message is appended only when it is not already present, so wrapping
            // through CreateInstance does not repeat it.
            if (this.CustomMessage.Equals("")) {
                CustomMessage = ex.Message;
            } else if (!this.CustomMessage.Contains(ex.Message)) {
                CustomMessage = CustomMessage + "\n" + ex.Message;
            }

            CustomStackTrace = ex.StackTrace;
            CustomSource = ex.Source;
            // Data is replaced rather than merged, and only when the source has entries.
            if (ex.Data.Count > 0) {
                Data.Clear();
                Data.AddRange(ex.Data);
            }

            Exception innerEx = ex.InnerException;
            // Walks the whole InnerException chain; with messageInverse, each inner message, trace
            // and source goes in front, so the deepest one ends up first.
            while (innerEx != null) {
                if (messageInverse == true) {
                    CustomMessage = innerEx.Message + "\n" + CustomMessage;
                    CustomStackTrace = innerEx.StackTrace + "\n" + CustomStackTrace;
                    CustomSource = innerEx.Source + "\n" + CustomSource;
                } else {
                    CustomMessage = CustomMessage + "\n" + innerEx.Message;
                    CustomStackTrace = CustomStackTrace + "\n" + innerEx.StackTrace;
                    CustomSource = CustomSource + "\n" + innerEx.Source;
                }

                innerEx = innerEx.InnerException;
            }

            return this;
        }
    }
}
