/*
 * Implements the app-package factory for Android: it reports the ".apk" extension and the Android
 * system, and hands stream validation and opening to ApkPackage. Opening by file path is not
 * supported and throws NotSupportedException.
 */
using Dalrilor.Common.AppPackages;
using Dalrilor.Primitives;
using System;
using System.IO;

namespace Dalrilor.Common.Android
{
    public class ApkPackageFactory : IOsAppPackageFactory
    {
        public string Extension => ".apk";

        public MobileOperatingSystem OperatingSystem => MobileOperatingSystem.Android;

        public bool IsValid(Stream stream)
        {
            return ApkPackage.IsValid(stream);
        }

        public IAppPackage Open(Stream stream, bool readOnly)
        {
            return new ApkPackage(stream, readOnly);
        }

        public IAppPackage Open(string path, bool readOnly)
        {
            throw new NotSupportedException();
        }
    }
}
