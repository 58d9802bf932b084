using System;
using System.ComponentModel.DataAnnotations;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents an operating system independent description of a deployable
    /// application.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Gets, for Android, the file extension of the packacge.
        /// </summary>
        string FileExtension { get; }

        /// <summary>
        /// No summary is given; the ApplicationRunner and package APIs elsewhere use the term app
        /// id for the package name, but this property's format is not fixed here.
        /// </summary>
        string AppId { get; }

        /// <summary>
        /// Gets the file that defines this application.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the technical version number of this application.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the marketing version number of this  application.
        /// </summary>
        string VersionDisplayName { get; }
    }
}
