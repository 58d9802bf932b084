namespace Dalrilor.Devices.Properties {
    /// <summary>
    ///   Een sterk getypte resourceklasse, bijvoorbeeld voor het zoeken van vertaalde tekenreeksen enz.
    /// </summary>
    // Deze klasse is automatisch gegenereerd door de klasse StronglyTypedResourceBuilder
    // vanaf een bestand als Resources.xml opnieuw te genereren met behulp van het opdrachtprogramma 'ResGen' of via Visual Studio.
    // Als u een lid wilt toevoegen of verwijderen, bewerkt u het ResX-bestand en voert u ResGen uit met de /str-optie, of opnieuw uw VS-project bouwt.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourneert de in de cache opgeslagen ResourceManager-instantie die wordt gebruikt door deze klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalrilor.Devices.Properties.Resources", global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(Resources)).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overschrijft de eigenschap CurrentUICulture van de huidige thread voor alle
        ///   resourcezoekopdrachten die zijn uitgevoerd met behulp van deze klasse met sterk type.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Android Debug Bridge (ADB) could not be found on your system..
        /// </summary>
        internal static string AdbNotFound {
            get {
                return ResourceManager.GetString("AdbNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The AppleApplicationSupport.msi package needs to be installed..
        /// </summary>
        internal static string AppleApplicationSupportNotInstalled {
            get {
                return ResourceManager.GetString("AppleApplicationSupportNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Xcode Developer Disk Image is not installed on your machine. Please follow the steps in the manual to download.
        /// </summary>
        internal static string DeveloperDiskImageNotInstalled {
            get {
                return ResourceManager.GetString("DeveloperDiskImageNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not find a Developer Disk Image for {0}. Please follow the steps at {1} to manually download a compatible image..
        /// </summary>
        internal static string DeveloperImageNotFound {
            get {
                return ResourceManager.GetString("DeveloperImageNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device &apos;{0}&apos; could not be found. Make sure the device is connected..
        /// </summary>
        internal static string DeviceNotFound {
            get {
                return ResourceManager.GetString("DeviceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured while installing &apos;{0}&apos;: {1}.
        /// </summary>
        internal static string InstallationProxyInstallationFailed {
            get {
                return ResourceManager.GetString("InstallationProxyInstallationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured while refreshing the SpringBoard: {0}.
        /// </summary>
        internal static string InstallationProxySpringboardFailed {
            get {
                return ResourceManager.GetString("InstallationProxySpringboardFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unknown error occurred. Please see the inner exception for details..
        /// </summary>
        internal static string LockdownErrorGeneric {
            get {
                return ResourceManager.GetString("LockdownErrorGeneric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A pairing receipt was sent to the device by the host computer..
        /// </summary>
        internal static string LockdownPairingResponsePending {
            get {
                return ResourceManager.GetString("LockdownPairingResponsePending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The RemoteTestkit is not installed on your machine. Please follow the steps in the manual to install it..
        /// </summary>
        internal static string RemoteTestKitNotInstalled {
            get {
                return ResourceManager.GetString("RemoteTestKitNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A password (-p) is required..
        /// </summary>
        internal static string RemoteTestKitPasswordRequired {
            get {
                return ResourceManager.GetString("RemoteTestKitPasswordRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A user name is required..
        /// </summary>
        internal static string RemoteTestKitUserNameRequired {
            get {
                return ResourceManager.GetString("RemoteTestKitUserNameRequired", resourceCulture);
            }
        }
    }
}
