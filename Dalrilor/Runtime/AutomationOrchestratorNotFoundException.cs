/*
 * Declares a serializable exception with no state of its own, offering the usual empty, message
 * and message-plus-inner constructors.
 */
namespace Dalrilor.Runtime
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class AutomationOrchestratorNotFoundException : Exception
    {
        public AutomationOrchestratorNotFoundException()
        {
        }

        public AutomationOrchestratorNotFoundException(string message) : base(message)
        {
        }

        public AutomationOrchestratorNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The serialization runtime calls this to rebuild the exception, and the base class
        /// restores the message and inner exception.
        /// </summary>
        protected AutomationOrchestratorNotFoundException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
        }
    }
}
