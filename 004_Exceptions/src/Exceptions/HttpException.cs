/*
 * Carries an HTTP failure as a ValmelorException, holding the status code, the request method and
 * URI, and optional field errors. The CreateInstance overloads build one from an
 * HttpResponseMessage or convert any exception, and an existing HttpException is returned
 * unchanged. CustomToString adds request context, field errors and nested validations stored in
 * Data before handing off to the base rendering. The StatusCode setter ties status to Aviso, and
 * Aviso decides whether that context and the stack trace are shown.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System;
using System.Text.Json.Serialization;
using JaldaTo.Json;
namespace JaldaTo.Exceptions {
    [JsonConverter(typeof(ValmelorExceptionJsonConverter<HttpException>))]
    public class HttpException : ValmelorException {
        /// <summary>
        /// 0 means no status was set, and the getter then reports 400 for an Aviso exception.
        /// </summary>
        protected int _statusCode = 0;
        public int StatusCode {
            get {
                if (_statusCode == 0 && this.Aviso) {
                    return 400;
                }

                return _statusCode;
            }

            set {
                _statusCode = value;
                // Server errors are never rendered as Aviso, so their request prefix and stack
                // trace are printed; setting 503, for example, clears the Aviso that the message
                // constructor set.
                if (value >= 500) {
                    this.Aviso = false;
                }
            }
        }

        public Dictionary<string, List<string>> Errors { get; set; }
        public string Request { get; set; } = "";
        public string Method { get; set; } = "";

        public HttpException() {
        }

        public HttpException(string msg) : base(msg) {
        }

        public static async Task<HttpException> CreateInstance(HttpResponseMessage pResponse) {
            string method = pResponse.RequestMessage?.Method?.ToString();
            string request = pResponse.RequestMessage?.RequestUri?.ToString();
            string status = pResponse.StatusCode.ToString();
            string message = await pResponse.ReadStringResponse();

            // The message constructor sets Aviso and the initializer runs after it, so a 5xx
            // status here turns Aviso back off while a 4xx status keeps it.
            return new HttpException($"Inconsistência retornada pelo servidor! \n{method} {request}\n{status} - {message}") {
                StatusCode = (int)pResponse.StatusCode,
                Request = pResponse.RequestMessage?.RequestUri?.ToString() ?? "",
                Method = pResponse.RequestMessage?.Method?.ToString() ?? ""
            };
        }

        public static HttpException CreateInstance(Exception pEx) {
            // Patterns are tested in order, so a ValidationException takes the overload that also
            // copies Errors.
            switch (pEx) {
                case HttpException httpException:
                    return httpException;
                case ValidationException validationException:
                    return CreateInstance(validationException);
                case ValmelorException valmelorException:
                    return CreateInstance(valmelorException);
            }

            return CreateInstance(ValmelorException.CreateInstance(pEx));
        }

        public static HttpException CreateInstance(ValmelorException pEx) {
            var ex = new HttpException();
            ex.AtualizaException(pEx);
            return ex;
        }

        public static HttpException CreateInstance(ValidationException pEx) {
            var ex = new HttpException();
            ex.AtualizaException(pEx);
            ex.Errors = pEx.Errors;
            return ex;
        }

        /// <summary>
        /// This overload is chosen only when the argument's static type is HttpException;
        /// CreateInstance(ValmelorException) binds to the base method instead, so StatusCode is not
        /// copied there.
        /// </summary>
        public virtual void AtualizaException(HttpException ex) {
            base.AtualizaException(ex);
            this.StatusCode = ex.StatusCode;
        }

        public override string CustomToString(string pOverrideMessage = null) {
            var pMessage = pOverrideMessage ?? Message;
            // The 'METHOD uri:' prefix is added only for non-Aviso exceptions that know their
            // request, giving for example 'GET /x:', a newline, then the message.
            if (!this.Aviso && (!Method.IsEmpty() || !Request.IsEmpty())) {
                pMessage = Method.ToUpper() + " " + Request + ":" + "\n" + pMessage;
            }

            if (Errors != null) {
                var validtionException = new ValidationException();
                validtionException.AtualizaException(this);

                pMessage = pMessage + "\n" + validtionException.CustomToString("");
            }

            // Whatever object sits under Validations is serialized and read back as
            // List<NestedValidation>, so any value with that JSON shape can be rendered.
            if (Data["Validations"] != null) {
                string validationStr = JsonLib.JsonSerialize(Data["Validations"]);
                var nestedValidations = JsonLib.JsonDeserialize<List<NestedValidation>>(validationStr);
                if (nestedValidations != null) {
                    pMessage = StringExtension.Concat(pMessage, "\n\n", NestedValidationException.GetNestedValidationMessages(nestedValidations));
                }
            }

            return base.CustomToString(pMessage);
        }
    }
}
