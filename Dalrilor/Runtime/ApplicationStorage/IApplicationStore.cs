using Dalrilor.Primitives;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.ApplicationStorage
{
    /// <summary>
    /// Local store of APK and IPA packages. Several versions of one app may be stored; changes are
    /// raised through CollectionChanged.
    /// </summary>
    public interface IApplicationStore : INotifyCollectionChanged
    {

        /// <summary>
        /// Lists the apps in the store.
        /// </summary>
        IEnumerable<App> ListApps();

        /// <summary>
        /// Lists the apps in the store.
        /// </summary>
        Task<IEnumerable<App>> ListAppsAsync();

        /// <summary>
        /// Resets the store so the storage location is up to date, and the list of apps
        /// should be reloaded.
        /// </summary>
        Task ResetAsync();

        /// <summary>
        /// Gets the specified app.
        /// </summary>
        /// <param name="operatingSystem">
        /// The mobile operating system on which the app is installed.
        /// </param>
        /// <param name="appId">
        /// The ID of the app to retrieve.
        /// </param>
        /// <returns>
        /// The app on success; <c>null</c> on failure.
        /// </returns>
        Task<App> GetAppAsync(MobileOperatingSystem operatingSystem, string appId);

        /// <summary>
        /// Gets the specified app.
        /// </summary>
        /// <param name="operatingSystem">
        /// The mobile operating system on which the app is installed.
        /// </param>
        /// <param name="appId">
        /// The ID of the app to retrieve.
        /// </param>
        /// <param name="version">
        /// The version of the APK that should be retrieved. <c>null</c> if the latest version should be retrieved.
        /// </param>
        /// <returns>
        /// The app on success; <c>null</c> on failure.
        /// </returns>
        Task<App> GetAppAsync(MobileOperatingSystem operatingSystem, string appId, string version);

        /// <summary>
        /// Remove the specified app from the local storage.
        /// </summary>
        /// <param name="operatingSystem">
        /// The name of the mobile operating system.
        /// </param>
        /// <param name="appId">
        /// The ID of the app.
        /// </param>
        /// <param name="version">
        /// The version of the app. The collection allows multiple versions of the same app to be present. <c>null</c>
        /// if all versions should be removed.
        /// </param>
        Task RemoveAppAsync(MobileOperatingSystem operatingSystem, string appId, string version = null);

        /// <summary>
        /// Remove the specified app from the local storage.
        /// </summary>
        /// <param name="operatingSystem">
        /// The name of the mobile operating system.
        /// </param>
        /// <param name="appId">
        /// The ID of the app.
        /// </param>
        /// <param name="version">
        /// The version of the app. The collection allows multiple versions of the same app to be present. <c>null</c>
        /// if all versions should be removed.
        /// </param>
        void RemoveApp(MobileOperatingSystem operatingSystem, string appId, string version = null);

        /// <summary>
        /// Add the specified application to the local storage, indexed by its unique ID.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> that contains the contents of the IPA or APK file.
        /// </param>
        /// <param name="fileName">
        /// The name of the file.
        /// </param>
        /// <returns>
        /// An <see cref="App"/> which describes the package.
        /// </returns>
        Task<App> AddAsync(Stream stream, string fileName);

        /// <summary>
        /// Add the specified application to the local storage, indexed by its unique ID.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> that contains the contents of the IPA or APK file.
        /// </param>
        /// <param name="fileName">
        /// The name of the file.
        /// </param>
        /// <returns>
        /// An <see cref="App"/> which describes the package.
        /// </returns>
        App Add(Stream stream, string fileName);
    }
}
