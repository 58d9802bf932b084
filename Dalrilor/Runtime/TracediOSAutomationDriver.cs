using Dalrilor.Common.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Records all calls made to an <see cref="IiOSAutomationDriver"/> object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class TracediOSAutomationDriver : TracedAutomationDriver, IiOSAutomationDriver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TracediOSAutomationDriver"/> class.
        /// </summary>
        /// <param name="inner">
        /// The <see cref="IiOSAutomationDriver"/> to trace.
        /// </param>
        public TracediOSAutomationDriver(IiOSAutomationDriver inner)
            : base(inner)
        {
        }

        /// <summary>
        /// Gets the <see cref="IiOSAutomationDriver"/> inside the <see cref="TracediOSAutomationDriver"/>.
        /// </summary>
        internal IiOSAutomationDriver InnerTyped
        {
            // The base constructor receives an IiOSAutomationDriver, so this cast is expected to
            // succeed. If Inner were some other type, the "as" cast would give null and Tap would
            // throw NullReferenceException.
            get
            {
                return this.Inner as IiOSAutomationDriver;
            }
        }

        /// <summary>
        /// Performs a click operation on the specified point.
        /// </summary>
        /// <param name="x">
        /// The x coordinate to click at.
        /// </param>
        /// <param name="y">
        /// The y coordinate to click at.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task Tap(int x, int y, CancellationToken cancellationToken)
        {
            // Traced under the wrapped type's runtime name, like the other wrappers, and awaited
            // so the span covers the whole tap.
            using (new Tracer(this.Inner.GetType(), nameof(this.Tap)))
            {
                await this.InnerTyped.Tap(x, y, cancellationToken).ConfigureAwait(false);
            }
        }        
    }
}
