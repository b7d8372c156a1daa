using System;

namespace JaldaTo.Exceptions
{
    /// <summary>
    /// An exception carrying a message meant for the person using the program, wrapping the technical cause.
    /// <see cref="ExceptionReport"/> tells whether it should be reported to the vendor as a crash
    /// (false: an expected failure, shown as a warning, <see cref="ValmelorException.Aviso"/> = true).
    /// </summary>
    public class SensumException : ValmelorException
    {
        public bool ExceptionReport { get; set; } = true;

        public SensumException()
        {
        }

        public SensumException(string message, bool exceptionReport = true) : base(message)
        {
            ExceptionReport = exceptionReport;
            Aviso = !exceptionReport;
        }

        /// <summary>
        /// Wraps <paramref name="ex"/> (kept as <see cref="ValmelorException.OriginalException"/>) under
        /// <paramref name="mensagem"/>; the cause's message follows on the next lines.
        /// </summary>
        public static SensumException CreateInstance(Exception? ex, string? mensagem = null, bool exceptionReport = true)
        {
            var sensum = new SensumException(mensagem ?? "", exceptionReport);
            if (ex != null)
            {
                sensum._CustomMessage = string.IsNullOrEmpty(mensagem) ? ex.Message : mensagem + "\n" + ex.Message;
                sensum.OriginalException = ex;
                sensum.ErrorType = ex.GetType().Name;
                sensum.CustomStackTrace = ex.StackTrace;
                sensum.CustomSource = ex.Source;
            }
            return sensum;
        }
    }
}
