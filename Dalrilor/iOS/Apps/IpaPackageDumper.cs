using Dalrilor.Common.Licensing;
using Dalrilor.iOS.CodeSigning;
using System;
using System.IO;
using System.Linq;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Dumps the contents of an IPA package.
    /// </summary>
    public class IpaPackageDumper
    {
        /// <summary>
        /// The license information. Is required for the code signing assembly
        /// to execute.
        /// </summary>
        private readonly LicenseInformation license;

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaPackageDumper"/>.
        /// </summary>
        /// <param name="ipaPackage">
        /// A stream containing the package data.
        /// </param>
        /// <param name="output">
        /// A <see cref="TextWriter"/> where the dump will be written to.
        /// </param>
        /// <param name="license">The license information.</param>
        public IpaPackageDumper(Stream ipaPackage, TextWriter output, LicenseInformation license)
        {
            // All three arguments are checked before the package is opened, so a null argument
            // throws without reading anything from the stream.
            if (ipaPackage == null)
            {
                throw new ArgumentNullException(nameof(ipaPackage));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            // The package is opened here, in the constructor, so a stream that cannot be read as
            // an IPA fails at construction rather than at Dump.
            this.Package = IpaFactory.Open(ipaPackage);
            this.Output = output;
            this.license = license;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the raw sections
        /// in the dump output.
        /// </summary>
        public bool IncludeSections { get; set; }

        /// <summary>
        /// Gets the <see cref="IIpaPackage"/> which is read by the <see cref="IpaPackageDumper"/>.
        /// </summary>
        private IIpaPackage Package { get; set; }

        /// <summary>
        /// Gets the <see cref="TextWriter"/> the output is written to.
        /// </summary>
        private TextWriter Output { get; set; }

        /// <summary>
        /// Dumps the contents of an IPA package.
        /// </summary>
        /// <param name="path">
        /// The path to the IPA package.
        /// </param>
        /// <param name="license">The license information.</param>
        /// <returns>
        /// A string containing the contents of the IPA file.
        /// </returns>
        public static string Dump(string path, LicenseInformation license)
        {
            var output = new System.Text.StringBuilder();
            var textWriter = new StringWriter(output);

            // Dump runs inside the using block so the file stream stays open for the whole dump
            // and is closed even if dumping throws.
            using (Stream stream = File.OpenRead(path))
            {
                var reader = new IpaPackageDumper(stream, textWriter, license);
                reader.Dump();
            }

            return output.ToString();
        }

        /// <summary>
        /// Dumps the contents of the IPA package.
        /// </summary>
        public void Dump()
        {
            this.Dump(this.Package, this.Output);
        }

        /// <summary>
        /// Dumps the contents of an IPA package.
        /// </summary>
        /// <param name="package">
        /// The <see cref="IIpaPackage"/> to dump.
        /// </param>
        /// <param name="output">
        /// The <see cref="TextWriter"/> to write the data to.
        /// </param>
        protected void Dump(IIpaPackage package, TextWriter output)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            output.WriteLine("Files: ");

            // File names are listed in sorted order using the default string comparer.
            foreach (string file in package.GetFileNames().OrderBy(f => f))
            {
                output.Write('\t');
                output.WriteLine(file);
            }

            output.WriteLine("Executable: ");
            // IncludeSections is copied to every MachFileDumper, so set it before calling Dump.
            using (var stream = package.OpenExecutable(Dalrilor.Common.Zip.EntryOpenOptions.BestCompression))
            {
                var machReader = new MachFileDumper(stream, output, this.license);
                machReader.IncludeSections = IncludeSections;
                machReader.Dump();
            }

            output.WriteLine("Dylibs");

            // Only entries ending in ".dylib", in any letter case, are dumped. They keep archive
            // order, unlike the sorted file list above.
            foreach (string dylib in package.GetFileNames().Where(f => f.EndsWith(".dylib", StringComparison.OrdinalIgnoreCase)))
            {
                output.WriteLine(dylib);
                using (var stream = package.OpenFile(dylib, Dalrilor.Common.Zip.EntryOpenOptions.BestCompression))
                {
                    var machReader = new MachFileDumper(stream, output, this.license);
                    machReader.IncludeSections = IncludeSections;
                    machReader.Dump();
                }
            }

            output.WriteLine("Code Resources: ");
            using (var codeResourcesStream = package.OpenCodeResources(Dalrilor.Common.Zip.EntryOpenOptions.None))
            {
                // The package may return no code resources stream. A using block accepts null, and
                // this check skips reading, so only the heading is written.
                if (codeResourcesStream != null)
                {
                    using (StreamReader streamReader = new StreamReader(codeResourcesStream))
                    {
                        while (streamReader.Peek() > 0)
                        {
                            output.Write('\t');
                            output.WriteLine(streamReader.ReadLine());
                        }
                    }
                }
            }

            output.WriteLine("Framework Bundles:");
            // Each nested bundle dump adds one more tab to NewLine, so its lines are indented one
            // level deeper. Every level restores the value it saved, so nesting depth never leaks
            // out.
            string newLine = output.NewLine;
            output.NewLine += "\t";
            foreach (IFrameworkBundle frameworkBundle in package.GetFrameworkBundles())
            {
                this.Dump(frameworkBundle, output);
            }

            // The value must be restored before the plugin heading, or that heading would be
            // indented as part of the framework list.
            output.NewLine = newLine;

            output.WriteLine("Plugin Bundles:");
            output.NewLine += "\t";
            foreach (IPluginBundle pluginBundle in package.GetPluginBundles())
            {
                this.Dump(pluginBundle, output);
            }

            output.NewLine = newLine;
        }
    }
}
