using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A transient fault detection strategy for HTTP calls.
    /// </summary>
    internal class HttpTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Gets a value which determines whether a particular exception represents a transient error.
        /// </summary>
        /// <param name="ex">
        /// The exception to test.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="ex"/> is a transient error; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTransient(Exception ex)
        {
            // An aggregate counts as transient if any one of its inner exceptions is transient. If
            // none is, the checks below then fall through to false, since AggregateException is
            // none of those types.
            if (ex is AggregateException)
            {
                foreach (var inner in ((AggregateException)ex).InnerExceptions)
                {
                    if (this.IsTransient(inner))
                    {
                        return true;
                    }
                }
            }

            if (ex is HttpRequestException)
            {
                return true;
            }

            if (ex is WebException)
            {
                return true;
            }

            // IOException matches its derived types as well, so any I/O failure is treated as
            // transient and will be retried.
            if (ex is IOException)
            {
                return true;
            }

            if (ex is SocketException)
            {
                return true;
            }

            return false;
        }
    }
}
