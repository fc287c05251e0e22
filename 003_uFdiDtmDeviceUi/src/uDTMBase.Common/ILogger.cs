using System;

namespace uDTMBase.Common
{
    /// <summary>
    /// Log of a DTM.
    /// </summary>
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Exception(string message, Exception exception);
    }
}
