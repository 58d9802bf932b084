using Dalrilor.Common;
using Dalrilor.Runtime.Validation;
using System;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// A collection of keystore-based settings for the Dalrilor orchestrator.
    /// </summary>
    public class KeystoreSettings : ActiveDataObject, IOrchestrationSettings
    {
        private string fileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeystoreSettings"/> class.
        /// </summary>
        public KeystoreSettings()
        {
            this.Settings = new ObservableDictionary<string, KeystoreSetting>();
            // Registering the dictionary lets changes to contained settings reach this object's
            // change tracking.
            this.RegisterChildDictionary(this.Settings);
        }

        /// <summary>
        /// Gets or sets the full path to the keystore settings file.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                // PropertyChanged is raised only on a real change, so setting the same path sends
                // no notification.
                if (this.fileName != value)
                {
                    this.fileName = value;
                    this.OnPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Gets the last time the keystore settings file was modified.
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                // When the file is missing or no name is set, the current time is returned, so
                // each read looks newly modified.
                if (System.IO.File.Exists(this.FileName))
                {
                    return System.IO.File.GetLastWriteTime(this.FileName);
                }

                return DateTime.Now;
            }
        }

        /// <summary>
        /// Gets or sets the id of the default keystore setting.
        /// </summary>
        public string DefaultKeystoreId { get; set; }

        /// <summary>
        /// Gets the default key store setting.
        /// </summary>
        [ObjectValidator]
        public KeystoreSetting DefaultKeystore
        {
            get
            {
                if (this.DefaultKeystoreId == null)
                {
                    return null;
                }

                // The dictionary indexer is used, so an id with no matching entry throws rather
                // than returning null.
                return this.Settings[this.DefaultKeystoreId];
            }
        }

        /// <summary>
        /// Gets a dictionary which contains the keystore settings.
        /// </summary>
        public ObservableDictionary<string, KeystoreSetting> Settings { get; private set; }

        /// <summary>
        /// Ensures that the default keystore exists.
        /// </summary>
        public void EnsureDefault()
        {
            // An empty id counts as unset; a setting already stored under "default" is reused
            // rather than replaced.
            if (string.IsNullOrEmpty(this.DefaultKeystoreId))
            {
                this.DefaultKeystoreId = "default";

                // The new setting gets this object as its parent so its relative path resolves
                // beside the settings file.
                if (!this.Settings.ContainsKey("default"))
                {
                    this.Settings.Add("default", new KeystoreSetting(this)
                    {
                        Id = "default",
                    });
                }
            }
        }
    }
}
