using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Dalrilor.Common;

namespace Dalrilor.WebDriver.Backend.Dal
{
    /// <summary>
    /// Registers the test log database, a SQLite file in the local data folder, and brings its
    /// schema up to date.
    /// </summary>
    public static class TestLogDatabase
    {
        /// <summary>
        /// The name of the database file in <see cref="ISettings.LocalAppData"/>.
        /// </summary>
        public const string FileName = "TestLog.db";

        /// <summary>
        /// Registers <see cref="TestLogContext"/> on the file <see cref="FileName"/> in
        /// <see cref="ISettings.LocalAppData"/>, and <see cref="ITestLogRepo"/> per scope.
        /// </summary>
        /// <param name="services">The service collection to add the services to.</param>
        /// <param name="settings">The settings which give the local data folder.</param>
        /// <returns>The <paramref name="services"/>.</returns>
        public static IServiceCollection AddTestLogDatabase(this IServiceCollection services, ISettings settings)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            string path = Path.Combine(settings.LocalAppData, FileName);
            TestLogContext.DatabasePath = path;

            services.AddDbContext<TestLogContext>(options => UseTestLogDatabase(options, path));
            services.AddScoped<ITestLogRepo, TestLogRepo>();
            return services;
        }

        /// <summary>
        /// Creates the test log database, or applies the migrations it lacks.
        /// </summary>
        /// <param name="services">The service provider on which <see cref="AddTestLogDatabase"/> registered the context.</param>
        public static void MigrateTestLogDatabase(this IServiceProvider services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            using (var scope = services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<TestLogContext>().Database.Migrate();
            }
        }

        /// <summary>
        /// Configures a context to use the SQLite database file at <paramref name="path"/>.
        /// </summary>
        /// <param name="options">The options to configure.</param>
        /// <param name="path">The path of the database file.</param>
        internal static void UseTestLogDatabase(DbContextOptionsBuilder options, string path)
        {
            // The model snapshot of the migrations predates the model classes (it has neither the
            // later columns nor their names), so the check for model changes without a migration
            // would refuse every start.
            options.UseSqlite($"Data Source={path}")
                .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
        }
    }
}
