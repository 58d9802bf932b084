/*
 * Defines an internal serializable exception that carries a numeric result code and two result
 * strings beside the usual message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    [Serializable]
    internal class DeveloperCenterException : Exception
    {
        public DeveloperCenterException()
        {
        }

        public DeveloperCenterException(string message) : base(message)
        {
        }

        public DeveloperCenterException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DeveloperCenterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// No constructor sets these three properties, so they stay 0 or null unless assigned after
        /// construction.
        /// </summary>
        public int ResultCode { get; set; }

        public string ResultString { get; set; }

        public string UserString { get;  set; }
    }
}
