using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Describes one developer disk image folder: the parsed version, an optional build identifier,
    /// and the paths to the image and its signature. Instances come from ParseVersion, and List
    /// fills in the paths.
    /// </summary>
    public class DeveloperImage
    {
        /// <summary>
        /// Gets or sets the path to the image, i.e. the DeveloperDiskImage.dmg file.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or sets the path to the image signature, i.e. the DeveloperDiskImage.dmg.signature.
        /// </summary>
        public string SignaturePath { get; set; }

        /// <summary>
        /// Gets or sets the version of iOS this developer image is for.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Gets or sets the 'Apple version' of the developer image. Since Apple might release
        /// multiple minor releases on a single image version (for instance, iOS 9.3.1
        /// and 9.3.2) we need additional information. Not all developer images have this
        /// value.
        /// </summary>
        public AppleVersion AppleVersion { get; set; }

        /// <summary>
        /// Lists the developer images that are available in a specific folder.
        /// </summary>
        /// <param name="folder">
        /// The folder in which to search for developer disk images.
        /// </param>
        /// <returns>
        /// A list of <see cref="DeveloperImage"/> objects.
        /// </returns>
        public static IEnumerable<DeveloperImage> List(string folder)
        {
            // A null or empty folder is logged and yields nothing rather than throwing, so callers
            // always get an enumerable. Because this is an iterator, the check only runs on first
            // enumeration.
            if (string.IsNullOrEmpty(folder))
            {
                DeveloperImageEventSource.Instance.DeveloperImageDirectoryNotFound(folder);
                yield break;
            }

            // If the directory does not exist, return an empty list.
            DirectoryInfo directory = new DirectoryInfo(folder);

            // A missing directory is handled like an empty one: one error event and an empty
            // sequence.
            if (!directory.Exists)
            {
                DeveloperImageEventSource.Instance.DeveloperImageDirectoryNotFound(folder);
                yield break;
            }

            // The directory name is typically 9.2b3(13B143). The first part
            // is the actual version number, and we parse that. The second part is an Apple internal
            // build number which is completely useless, since it's not the iOS build number.
            // (it's not in the info.plist, and since Apple has all sort of internal build numbers
            // for their apps as well, we're simply not sure what it is).
            // Additionally, on some images the second part might be missing.
            foreach (DirectoryInfo baseDirectory in directory.GetDirectories())
            {
                // Subfolders whose names do not start with a parseable version, such as "Latest",
                // are skipped with an informational event.
                DeveloperImage image = DeveloperImage.ParseVersion(baseDirectory.Name);
                if (image == null)
                {
                    DeveloperImageEventSource.Instance.CouldNotParseDeveloperDiskVersion(baseDirectory.Name);
                    continue;
                }

                const string ImageFileName = "DeveloperDiskImage.dmg";
                const string ImageFileSignature = "DeveloperDiskImage.dmg.signature";

                // GetFiles with an exact name returns at most one match on a case-sensitive file
                // system. SingleOrDefault would throw if a case-insensitive match ever returned
                // several.
                FileInfo imageFileInfo = baseDirectory.GetFiles(ImageFileName).SingleOrDefault();
                FileInfo imageFileSignatureFileInfo = baseDirectory.GetFiles(ImageFileSignature).SingleOrDefault();

                // A folder is only yielded when both the image and its signature exist, so every
                // returned image has both paths set.
                if (imageFileInfo == null)
                {
                    DeveloperImageEventSource.Instance.CouldNotFindDeveloperDiskFile(baseDirectory.FullName, ImageFileName);
                    continue;
                }

                if (imageFileSignatureFileInfo == null)
                {
                    DeveloperImageEventSource.Instance.CouldNotFindDeveloperDiskSignatureFile(baseDirectory.FullName, ImageFileSignature);
                    continue;
                }

                image.ImagePath = imageFileInfo.FullName;
                image.SignaturePath = imageFileSignatureFileInfo.FullName;

                yield return image;
            }
        }

        /// <summary>
        /// Copy the developer disk images to a local directory so you can use it without the need
        /// of iTunes or Xcode.
        /// </summary>
        /// <param name="targetDirectory">
        /// The target directory.
        /// </param>
        public static void CopyDeveloperDiskImages(string targetDirectory)
        {
            // The Xcode locations are only looked up on macOS; on other platforms this overload
            // copies nothing.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                CopyDeveloperDiskImages("/Applications/Xcode.app/Contents/Developer/Platforms/iPhoneOS.platform/DeviceSupport/", targetDirectory);
                // The beta Xcode is copied second, and versions already copied from the release
                // Xcode are skipped because that folder name now exists in the target.
                CopyDeveloperDiskImages("/Applications/Xcode-beta.app/Contents/Developer/Platforms/iPhoneOS.platform/DeviceSupport/", targetDirectory);
            }
        }

        /// <summary>
        /// Copies the developer disk images from one folder to another folder. Only new images are coped.
        /// </summary>
        /// <param name="sourceDirectory">
        /// The source directory.
        /// </param>
        /// <param name="targetDirectory">
        /// The target directory.
        /// </param>
        public static void CopyDeveloperDiskImages(string sourceDirectory, string targetDirectory)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                return;
            }

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Only folder names are compared, so a version folder already in the target is never
            // refreshed, even if its contents differ.
            IEnumerable<string> sourceDirectories = Directory.GetDirectories(sourceDirectory).Select(s => Path.GetFileName(s));
            IEnumerable<string> targetDirectories = Directory.GetDirectories(targetDirectory).Select(s => Path.GetFileName(s));

            // targetDirectories is lazy and is enumerated again for each source name, so folders
            // created earlier in this loop count as present. Each source name is unique, so this
            // does not change the result.
            foreach (string version in sourceDirectories.Where(s => !targetDirectories.Contains(s)))
            {
                Console.WriteLine("Copying the developer disk images for " + version);

                string source = Path.Combine(sourceDirectory, version);
                string target = Path.Combine(targetDirectory, version);
                Directory.CreateDirectory(target);

                foreach (string file in Directory.GetFiles(source))
                {
                    // File.Copy without overwrite throws if a file already exists. This only
                    // happens if the target folder appeared between the listing and this copy.
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
                }
            }
        }

        /// <summary>
        /// Retrieves the developer disk image for a specified device.
        /// </summary>
        /// <param name="version">
        /// The version of iOS for which to retrieve the developer disk image
        /// </param>
        /// <param name="buildVersion">
        /// The build version of iOS for which to retrieve the developer disk image
        /// </param>
        /// <param name="developerDiskDir">
        /// The directory which contains the developer disk images for all iOS versions.
        /// </param>
        /// <returns>
        /// The the disk image for the version of iOS running on the device.
        /// </returns>
        public static DeveloperImage Get(Version version, AppleVersion buildVersion, string developerDiskDir)
        {
            // List is lazy, so the folder is only scanned when Get enumerates it.
            var developerImages = DeveloperImage.List(developerDiskDir);
            return Get(version, buildVersion, developerImages);
        }

        /// <summary>
        /// Retrieves the developer disk image for a specified device.
        /// </summary>
        /// <param name="version">
        /// The version of iOS for which to retrieve the developer disk image
        /// </param>
        /// <param name="buildVersion">
        /// The build version of iOS for which to retrieve the developer disk image
        /// </param>
        /// <param name="images">
        /// The list of developer images from which to choose.
        /// </param>
        /// <returns>
        /// The the disk image for the version of iOS running on the device.
        /// </returns>
        public static DeveloperImage Get(Version version, AppleVersion buildVersion, IEnumerable<DeveloperImage> images)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            // Matches on major and minor only, so 9.3.2 can pick the 9.3 image. Images without a
            // build identifier match any build. The first match in enumeration order wins, which
            // for List is directory order.
            DeveloperImage image = images.Where(image =>
                ((image.Version.Major == version.Major) && (image.Version.Minor == version.Minor))
                && (image.AppleVersion == null || AppleVersion.DifferByBuildNumberOnly(image.AppleVersion, buildVersion)))
                .FirstOrDefault();

            // A missing image is an exception here, unlike List, which only logs.
            if (image == null)
            {
                throw new DeveloperImageNotFoundException($"The developer image for iOS version {version} ({buildVersion}) could not be found.");
            }

            return image;
        }

        /// <summary>
        /// Parses an "Apple version", for instance "9.3.2 (13F69)" to a .NET <see cref="Version"/>
        /// and an <see cref="AppleVersion"/> object. Why is this desirable? Some iOS releases use the same
        /// version number, yet have different bugs. The idea is that you should choose the appropriate
        /// developer disk image version if you're going to connect to a any iOS version < 9.3.3:
        /// 
        /// Before filtering (list all development disk images)
        /// - 8.4.1 (12H321)
        /// - 9.3 (13E233)
        /// - 9.3.1 (13E238)
        /// - 9.3.2 (13F69)
        /// - 9.3.3 (14G60)
        /// - 9.3.4 (14G61)
        /// - 10.0 (14A345)
        /// - 10.1 (14B5062e)
        /// - 10.1 (14B100)
        /// - 10.1.1 (14B443)
        /// 
        /// After filtering, for a source version of 9.3.3 beta 1, we should only
        /// get the following one:
        /// - 9.3.3, build 14G60
        /// 
        /// We do the same for updates. For an iPhone running 9.3.3 beta 1, we should
        /// update it with the 9.3.3 beta 3, build 14G60
        /// </summary>
        public static DeveloperImage ParseVersion(string version)
        {
            // Returns null instead of throwing for anything unparseable, and List relies on that
            // to skip folders.
            if (version == null)
            {
                return null;
            }

            // Example versions
            // 11.2.6 (15D100)
            // 9.2b3(13B143)
            string[] parts = version.Split(new char[] { '(', ')' });
            Version productVersion = null;
            // For "9.2b3(13B143)" parts[0] is "9.2b3", which Version.TryParse rejects, so beta
            // names like that return null and are skipped. "11.2.6 (15D100)" gives 11.2.6.
            if (!Version.TryParse(parts[0].Trim(), out productVersion))
            {
                return null;
            }

            // Additional information might be available. An example for version 9.3.3 beta 1.
            // "14.3 beta 3 (14G60)"
            AppleVersion appleVersion = null;
            // Splitting on both parentheses makes parts[1] the text inside them; a name without
            // parentheses has one part and leaves the build identifier null.
            if (parts.Length > 1)
            {
                appleVersion = AppleVersion.Parse(parts[1].Trim());
            }

            return new DeveloperImage()
            {
                Version = productVersion,
                AppleVersion = appleVersion
            };
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="DeveloperImage"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Images without a build identifier print only the version, for example "9.3" instead
            // of "9.3 (13E233)".
            if (AppleVersion == null)
            {
                return string.Format("{0}", this.Version);
            }

            return string.Format("{0} ({1})", this.Version, this.AppleVersion);
        }
    }
}
