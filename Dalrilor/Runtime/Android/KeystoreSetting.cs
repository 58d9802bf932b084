using Dalrilor.Common;
using Dalrilor.Runtime.Properties;
using Dalrilor.Runtime.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Xml.Linq;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// A setting which specifies access to a keyentry in a keystore.
    /// </summary>
    [Serializable]
    public class KeystoreSetting : ActiveDataObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeystoreSetting"/> class.
        /// </summary>
        public KeystoreSetting()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeystoreSetting"/> class.
        /// </summary>
        /// <param name="parent">The <see cref="KeystoreSettings"/> instance containing this <see cref="KeystoreSetting"/> instance.</param>
        public KeystoreSetting(KeystoreSettings parent)
        {
            // The parent supplies the base directory for relative keystore paths, so it is
            // required here.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this.Parent = parent;
        }

        /// <summary>
        /// Gets the <see cref="KeystoreSettings"/> instance containing this <see cref="KeystoreSetting"/> instance.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public KeystoreSettings Parent { get; protected set; }

        /// <summary>
        /// Gets or sets a unique identifier for the current keystore setting.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the full path to a file on the local file system to be used as the keystore.
        /// </summary>
        [Required(ErrorMessageResourceName = "KeystoreSettingPathMissing", ErrorMessageResourceType = typeof(Resources))]
        [FileExistsValidator(FullPathProperty = "FullPath", ErrorMessageResourceName = "KeystoreSettingPathFileNotFound", ErrorMessageResourceType = typeof(Resources))]
        [FileExtensions(Extensions=".keystore", ErrorMessage = null, ErrorMessageResourceName = "KeystoreSettingPathExtensionInvalid", ErrorMessageResourceType = typeof(Resources))]
        public string FileName { get; set; }

        /// <summary>
        /// Gets the fully qualified path to the current keystore file.
        /// </summary>
        public string FullPath
        {
            // A relative FileName is resolved against the folder of the parent settings file;
            // without a parent or a parent file name, the base directory is null.
            get
            {
                string baseDirectory = null;
                if (this.Parent != null && this.Parent.FileName != null)
                {
                    baseDirectory = Path.GetDirectoryName(this.Parent.FileName);
                }

                return SettingsPath.GetFullPath(baseDirectory, this.FileName);
            }
        }

        /// <summary>
        /// Gets or sets the password used to unlock the keystore.
        /// </summary>
        [Required(ErrorMessageResourceName = "KeystoreSettingsKeyPasswordMissing", ErrorMessageResourceType = typeof(Resources))]
        [KeystorePasswordValidator(PathPropertyName = "FullPath", ErrorMessageResourceName = "KeystoreSettingsKeyPasswordInvalid", ErrorMessageResourceType = typeof(Resources))]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the default key alias to use to sign <c>.apk</c> files using this key.
        /// </summary>
        [Required(ErrorMessageResourceName = "KeystoreSettingsKeyAliasMissing", ErrorMessageResourceType = typeof(Resources))]
        [KeystoreKeyValidator(PathPropertyName = "FullPath", ErrorMessageResourceName = "KeystoreSettingKeyAliasInvalid", ErrorMessageResourceType = typeof(Resources))]
        public string DefaultKeyAlias { get; set; }

        /// <summary>
        /// Converts the current <see cref="KeystoreSetting"/> to a <see cref="System.Xml.Linq.XElement"/>.
        /// </summary>
        /// <returns>The <see cref="System.Xml.Linq.XElement"/> which represents the current <see cref="KeystoreSetting"/>.</returns>
        public XElement ToXElement()
        {
            // The stored FileName is written rather than FullPath, keeping relative paths
            // relative; the password is written as plain attribute text.
            XElement result = new XElement("keystore");
            // Null values give no attribute, since SetAttributeValue removes an attribute set to
            // null.
            result.SetAttributeValue("id", this.Id);
            result.SetAttributeValue("path", this.FileName);
            result.SetAttributeValue("password", this.Password);
            result.SetAttributeValue("defaultkey", this.DefaultKeyAlias);

            return result;
        }
    }
}
