using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents an exceptional situation where a test setting was not valid.
    /// </summary>
    [Serializable]
    public class TestSettingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingException"/> class.
        /// </summary>
        public TestSettingException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message explaining the error.
        /// </param>
        public TestSettingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingException"/> class.
        /// </summary>
        /// <param name="results">
        /// A list of <see cref="ValidationResult"/> objects which indicate which validations failed.
        /// </param>
        public TestSettingException(List<ValidationResult> results)
            : this(string.Format(Properties.Resources.SettingsValidationFailed, GetErrorMessage(results)))
        {
            // Only this constructor sets Results; the other constructors leave it null. The
            // caller's list itself is stored, so later changes to it show here but not in the
            // already-built message.
            this.Results = results;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingException"/> class.
        /// </summary>
        /// <param name="message">
        /// A message explaining the error.
        /// </param>
        /// <param name="inner">
        /// An exception which provides more information about the exception.
        /// </param>
        public TestSettingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSettingException"/> class.
        /// </summary>
        /// <param name="info">
        /// The SerializationInfo that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The StreamingContext that contains contextual information about the source or destination.
        /// </param>
        protected TestSettingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the results of each failed validation.
        /// </summary>
        public List<ValidationResult> Results { get; private set; }

        /// <summary>
        /// Runs in the constructor chain before Results is set, so a null list throws from the
        /// foreach, and an empty list yields an empty string.
        /// </summary>
        private static string GetErrorMessage(List<ValidationResult> results)
        {
            StringBuilder builder = new StringBuilder();

            foreach (var result in results)
            {
                // Members "Timeout" and "Retries" with "must be positive" give "Timeout, Retries:
                // must be positive"; with no member names the line starts with ": ".
                builder.AppendFormat("{0}: {1}", string.Join(", ", result.MemberNames), result.ErrorMessage);
                // Every entry ends with a line break, including the last.
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
