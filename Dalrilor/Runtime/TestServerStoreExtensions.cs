/*
 * Copies an app into a test server store under the store's exclusive lock and returns the stored
 * file's full path. The path overload opens the source file and stores it under its bare file
 * name.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    internal static class TestServerStoreExtensions
    {
        public static async Task<string> Add(this ITestServerStore testServerStore, string fileName, CancellationToken cancellationToken)
        {
            using (Stream stream = File.OpenRead(fileName))
            {
                return await testServerStore.Add(Path.GetFileName(fileName), stream, cancellationToken).ConfigureAwait(false);
            }
        }

        public static async Task<string> Add(this ITestServerStore testServerStore, string fileName, Stream app, CancellationToken cancellationToken)
        {
            await testServerStore.UpdateWithExclusiveAccess(
                fileName,
                async stream =>
                    {
                        // The store opens with OpenOrCreate, so the stream is rewound and
                        // truncated; otherwise a shorter new app would leave trailing bytes of the
                        // old file.
                        stream.Position = 0;
                        stream.SetLength(0);
                        // Copies with a 10 * 1024 = 10240-byte buffer, from the source stream's
                        // current position.
                        await app.CopyToAsync(stream, 10 * 1024, cancellationToken).ConfigureAwait(false);
                    },
                cancellationToken).ConfigureAwait(false);

            // The result is built from the store's Path and the name, not taken from the stream.
            return Path.Combine(testServerStore.Path, fileName);
        }
    }
}
