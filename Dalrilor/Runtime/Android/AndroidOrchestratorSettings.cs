namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// Orchestrator settings for Android-based mobile orchestrators.
    /// </summary>
    public class AndroidOrchestratorSettings : IOrchestrationSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidOrchestratorSettings"/> class.
        /// </summary>
        /// <param name="keystoreSettings">The keystore settings for this orchestrator.</param>
        public AndroidOrchestratorSettings(KeystoreSettings keystoreSettings)
        {
            // The keystore settings are stored as given; LastModified reads through them, so a
            // null here makes that getter throw.
            this.KeyStoreSettings = keystoreSettings;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidOrchestratorSettings"/> class.
        /// </summary>
        /// <param name="keystoreSettings">The keystore settings for this orchestrator.</param>
        /// <param name="googleGeoApiKey">Google API key to use to perform reverse address lookups.</param>
        public AndroidOrchestratorSettings(KeystoreSettings keystoreSettings, string googleGeoApiKey)
            : this(keystoreSettings)
        {
            this.GoogleGeoApiKey = googleGeoApiKey;
        }

        /// <summary>
        /// Gets or sets the Google API key to use to perform reverse address lookups.
        /// </summary>
        public string GoogleGeoApiKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the keystore settings for this orchestrator.
        /// </summary>
        public KeystoreSettings KeyStoreSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the last date/time that any of the keystore settings of this orchestrator have been modified.
        /// </summary>
        public System.DateTime LastModified
        {
            // Modification time comes entirely from the keystore settings, so changing
            // GoogleGeoApiKey does not move this value.
            get { return this.KeyStoreSettings.LastModified; }
        }
    }
}
