using System;
using System.IO;

namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// Provides the unsigned device agent package, which the <see cref="DeviceAgentInstaller"/>
    /// signs and installs.
    /// </summary>
    public interface IWebDriverAgentBuilder
    {
        /// <summary>
        /// Gets the build of the agent this builder writes; an installed or cached agent with
        /// another build is replaced.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Writes the agent package (an IPA) to <paramref name="stream"/>.
        /// </summary>
        void BuildWebDriverAgent(Stream stream);
    }
}
