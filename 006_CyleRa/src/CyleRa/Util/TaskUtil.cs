/*
 * Starts async work on the thread pool without awaiting it, reporting any failure through
 * Error.HandleException with the launching caller's stack trace attached.
 */
using JaldaTo.Exceptions;
using CyleRa.Applications;
using CyleRa.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CyleRa.Util
{
    public static class TaskUtil
    {
        public static void RunNoWait(Func<Task> pFunc)
        {
            // Captured before Task.Run, since inside the task only thread-pool frames remain.
            string stackTrace = Environment.StackTrace;

            Task.Run(async () =>
            {
                string stackTraceAux = stackTrace;
                try
                {
                    // Runs before the callback in every task started here.
                    await ApplicationService.ConfigureThreadEvents();
                    await pFunc.Invoke();
                }
                catch (Exception erro)
                {
                    Debugger.Break();
                    ValmelorException exception = ValmelorException.CreateInstance(erro, null, false);
                    exception.CustomStackTrace += "\n" + stackTraceAux;
                    await Error.HandleException(exception, false, false);
                }
            });
        }
    }
}
