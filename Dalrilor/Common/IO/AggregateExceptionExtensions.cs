namespace Dalrilor.Common.IO
{
    using System;

    public static class AggregateExceptionExtensions
    {
        /// <summary>
        /// Unwraps an <see cref="AggregateException" /> and returns the underlying exception.
        /// </summary>
        /// <param name="exception">The aggregate exception to unwrap.</param>
        /// <returns>The original exception.</returns>
        public static Exception Unwrap(this AggregateException exception)
        {
            if (exception == null)
            {
                return null;
            }

            var original = exception.InnerException;

            if (original is AggregateException aggregate)
            {
                return aggregate.Unwrap();
            }

            return original;
        }

        /// <summary>
        /// Determines whether the root of the <see cref="AggregateException" /> is an exception
        /// of a certain type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the exception to check.
        /// </typeparam>
        /// <param name="exception">
        /// The aggregate exception to check.
        /// </param>
        /// <returns>
        /// A value indicating whether the unwrapped <paramref name="exception"/> is an instance
        /// of type <typeparamref name="T"/>.
        /// </returns>
        public static bool Wraps<T>(this AggregateException exception) where T : Exception
        {
            return exception.Unwrap() is T;
        }
    }
}
