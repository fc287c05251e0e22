// Stand-in for the FDI UIP interface assemblies: the list type, the asynchronous result and the
// exceptions that the UIP host uses.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Fdi
{
    public class FdiList<T> : List<T>
    {
    }
}

namespace Fdi.Ui.Common.Utilities
{
    /// <summary>
    /// An IAsyncResult completed by hand: the first ReportCompletion or ReportFailure ends it,
    /// sets the wait handle and calls the callback once.
    /// </summary>
    public class ManualAsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback _Callback;
        private readonly ManualResetEvent _WaitHandle = new ManualResetEvent(false);
        private readonly object _Sync = new object();
        private T _Result;
        private Exception _Failure;

        public ManualAsyncResult(AsyncCallback callback, object asyncState)
        {
            _Callback = callback;
            AsyncState = asyncState;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get { return _WaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Waits for the end, then returns the result or throws the reported failure.
        /// </summary>
        public T Result
        {
            get
            {
                _WaitHandle.WaitOne();
                if (_Failure != null)
                {
                    ExceptionDispatchInfo.Capture(_Failure).Throw();
                }
                return _Result;
            }
        }

        public void ReportCompletion(T result)
        {
            Complete(result, null);
        }

        public void ReportFailure(Exception failure)
        {
            Complete(default(T), failure);
        }

        private void Complete(T result, Exception failure)
        {
            lock (_Sync)
            {
                if (IsCompleted)
                {
                    return;
                }
                _Result = result;
                _Failure = failure;
                IsCompleted = true;
            }
            _WaitHandle.Set();
            _Callback?.Invoke(this);
        }
    }
}

namespace Fdi.Ui.Common.Exceptions
{
    public class FdiUnexpectedErrorException : Exception
    {
        public FdiUnexpectedErrorException(string message)
            : base(message)
        {
        }
    }

    public class FdiInvalidSubscriptionIdException : Exception
    {
        public FdiInvalidSubscriptionIdException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
