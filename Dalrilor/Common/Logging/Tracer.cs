using System;
using System.Diagnostics;

namespace Dalrilor.Common.Logging
{
    /// <summary>
    /// Traces a call: logs its start when created and its end, with the time it took, when
    /// disposed.
    /// </summary>
    public class Tracer : IDisposable
    {
        private readonly string type;
        private readonly string method;
        private readonly string block;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Initializes a new instance of the <see cref="Tracer"/> class and logs the start of the call.
        /// </summary>
        /// <param name="type">The type whose method is called.</param>
        /// <param name="method">The name of the method.</param>
        /// <param name="block">The part of the method that is traced, if any.</param>
        public Tracer(Type type, string method, string block = null)
        {
            this.type = type?.FullName;
            this.method = method;
            this.block = block;
            TracerEventSource.Instance.Enter(this.type, this.method, this.block);
        }

        /// <summary>
        /// Logs the end of the call.
        /// </summary>
        public void Dispose()
        {
            TracerEventSource.Instance.Exit(this.type, this.method, this.block, this.stopwatch.ElapsedMilliseconds);
        }
    }
}
