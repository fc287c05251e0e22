/*
 * Maps the ILogger calls onto System.Diagnostics.Trace: Info as information, Error and Exception
 * as errors. The configured listeners decide where they go.
 */
using System;
using System.Diagnostics;

namespace uDTMBase.Common
{
    /// <summary>
    /// Writes the log through System.Diagnostics.Trace.
    /// </summary>
    public class TraceLogger : ILogger
    {
        public void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public void Error(string message)
        {
            Trace.TraceError(message);
        }

        public void Exception(string message, Exception exception)
        {
            Trace.TraceError("{0}\n{1}", message, exception);
        }
    }
}
