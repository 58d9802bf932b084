using System;
using System.IO;

namespace Dalrilor.WebDriver.Backend.Dal
{
    /// <summary>
    /// Manages the continious integration database.
    /// </summary>
    public interface ITestLogRepo : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="TestLogContext"/>. The <see cref="TestLogContext"/> is an Entity Framework context, enabling
        /// native Entity Framework queries and access to the data within the database.
        /// </summary>
        TestLogContext Context { get; }

        /// <summary>
        /// Import the specified TestLog stream.
        /// </summary>
        /// <param name="stream">
        /// A stream containing the contents of the TestLog.xml file.</param>
        void Import(Stream stream);
    }
}
