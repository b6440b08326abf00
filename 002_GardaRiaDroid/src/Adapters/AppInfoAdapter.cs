/*
 * Reads the version data of the app's own package from the Android package manager.
 */
using System;
using Android.Content.PM;
using GardaRia.Adapters;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// The installed package's version name and version code.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppInfoAdapter : IAppInfoAdapter
    {
        /// <summary>
        /// Fetched anew on every property read with no flags, so nothing is cached.
        /// </summary>
        private PackageInfo PackageInfo => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);

        public string Version => PackageInfo.VersionName;

        public string VersionCode => PackageInfo.LongVersionCode.ToString();

        /// <summary>
        /// Version.Parse needs two to four numeric parts, as in "2.5.1"; a version name with other
        /// text makes it throw.
        /// </summary>
        public Version FullVersion => System.Version.Parse(Version);
    }
}
