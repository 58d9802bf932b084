using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using Dalrilor.WebDriver.Backend.Etl;
using Dalrilor.WebDriver.Backend.Models;

namespace Dalrilor.WebDriver.Backend.Dal
{
    /// <inheritdoc/>
    public class TestLogRepo : ITestLogRepo
    {
        /// <summary>
        /// The repo owns this context and disposes it in Dispose, so the context must not be shared
        /// beyond the repo's lifetime.
        /// </summary>
        private readonly TestLogContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestLogRepo"/> class.
        /// </summary>
        /// <param name="context">The <see cref="TestLogContext"/> to interface with the database.</param>
        public TestLogRepo(TestLogContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // Imports through this repo save into the same context exposed by Context.
            this.context = context;
        }

        /// <inheritdoc/>
        public TestLogContext Context => this.context;

        /// <inheritdoc/>
        public void Import(Stream stream) => TestLogImporter.Import(stream, this.Context);

        /// <inheritdoc/>
        public void Dispose() => this.context.Dispose();
    }
}
