using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides extension to the <see cref="IProgress{T}"/> class.
    /// </summary>
    public static class ProgressExtensions
    {
        /// <summary>
        /// Lets callers treat progress as optional. A null progress drops the report silently.
        /// </summary>
        public static void ReportIfNotNull<T>(this IProgress<T> progress, T value)
        {
            if (progress != null)
            {
                progress.Report(value);
            }
        }
    }
}
