/*
 * Exposes build and platform metadata keys of a property list as typed string properties, each
 * getter and setter passing a fixed key to the base class's GetString and SetString. Most keys
 * carry the DT prefix; BuildMachineOSBuild uses its key unchanged.
 */
using System.IO;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// The property list embedded in an iPhone package (.ipa) file, containing additional metadata about
    /// the package.
    /// </summary>
    public class DeveloperPropertyList : PropertyList
    {
        #region Public properties

        /// <summary>
        /// Parses the property list from the stream through the base class.
        /// </summary>
        public DeveloperPropertyList(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Wraps an already parsed dictionary; readOnly is passed to the base class.
        /// </summary>
        public DeveloperPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        /// <summary>
        /// Gets or sets the BuildMachineOSBuild key.
        /// </summary>
        public string BuildMachineOSBuild
        {
            get
            {
                return this.GetString("BuildMachineOSBuild");
            }

            set
            {
                this.SetString("BuildMachineOSBuild", value);
            }
        }

        /// <summary>
        /// Maps to the DTCompiler key.
        /// </summary>
        public string Compiler
        {
            get
            {
                return this.GetString("DTCompiler");
            }

            set
            {
                this.SetString("DTCompiler", value);
            }
        }

        /// <summary>
        /// Gets or sets the DTPlatformBuild key.
        /// </summary>
        public string PlatformBuild
        {
            get
            {
                return this.GetString("DTPlatformBuild");
            }

            set
            {
                this.SetString("DTPlatformBuild", value);
            }
        }

        /// <summary>
        /// Gets or sets the DTPlatformName key.
        /// </summary>
        public string PlatformName
        {
            get
            {
                return this.GetString("DTPlatformName");
            }

            set
            {
                this.SetString("DTPlatformName", value);
            }
        }

        /// <summary>
        /// Gets or sets the DTPlatformVersion key.
        /// </summary>
        public string PlatformVersion
        {
            get
            {
                return this.GetString("DTPlatformVersion");
            }

            set
            {
                this.SetString("DTPlatformVersion", value);
            }
        }

        /// <summary>
        /// Maps to the DTSDKBuild key.
        /// </summary>
        public string SDKBuild
        {
            get
            {
                return this.GetString("DTSDKBuild");
            }

            set
            {
                this.SetString("DTSDKBuild", value);
            }
        }

        /// <summary>
        /// Maps to the DTSDKName key.
        /// </summary>
        public string SDKName
        {
            get
            {
                return this.GetString("DTSDKName");
            }

            set
            {
                this.SetString("DTSDKName", value);
            }
        }

        /// <summary>
        /// Maps to the DTXcode key, distinct from DTXcodeBuild below.
        /// </summary>
        public string XCode
        {
            get
            {
                return this.GetString("DTXcode");
            }

            set
            {
                this.SetString("DTXcode", value);
            }
        }

        /// <summary>
        /// Gets or sets the DTXcodeBuild key.
        /// </summary>
        public string XCodeBuild
        {
            get
            {
                return this.GetString("DTXcodeBuild");
            }

            set
            {
                this.SetString("DTXcodeBuild", value);
            }
        }

        #endregion
    }
}
