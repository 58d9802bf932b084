using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Thrown when a method the test server called on a widget failed, or gave no result.
    /// </summary>
    public class MethodException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodException"/> class for a call that gave no result.
        /// </summary>
        public MethodException()
            : base("The method on the widget returned no result.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodException"/> class from the fault the test server reported.
        /// </summary>
        /// <param name="error">The error message of the fault.</param>
        /// <param name="methodName">The name of the method that failed.</param>
        /// <param name="receiverString">The widget the method was called on, as text.</param>
        /// <param name="receiverClass">The class of that widget.</param>
        public MethodException(string error, string methodName, string receiverString, string receiverClass)
            : base($"{methodName} on {receiverClass} ({receiverString}) failed: {error}")
        {
            this.Error = error;
            this.MethodName = methodName;
            this.ReceiverString = receiverString;
            this.ReceiverClass = receiverClass;
        }

        /// <summary>
        /// Gets the error message of the fault.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Gets the name of the method that failed.
        /// </summary>
        public string MethodName { get; }

        /// <summary>
        /// Gets the widget the method was called on, as text.
        /// </summary>
        public string ReceiverString { get; }

        /// <summary>
        /// Gets the class of the widget the method was called on.
        /// </summary>
        public string ReceiverClass { get; }
    }
}
