/*
 * Describes the running OS and answers which sign-in options it offers.
 */
using System;
using Xamarin.Forms;

namespace GardaRia.Adapters
{
    public sealed class OSInfo
    {
        public string Name => Device.RuntimePlatform;

        public Version Version { get; }

        public string VersionName { get; }

        public OSInfo(Version version)
        {
            this.Version = version;
            // The one-argument form derives the display name from the version, so new Version(1,
            // 2) gives "1.2"; a null version throws here.
            this.VersionName = version.ToString();
        }

        public OSInfo(Version version, string versionName)
        {
            this.Version = version;
            this.VersionName = versionName;
        }
    }

    public static class OSInfoExtensions
    {
        public static bool IsAppleSignInAvailable(this OSInfo self)
        {
            // Fixed to false regardless of platform or version.
            return false;
        }

        public static bool IsFacebookLoginAvailable(this OSInfo self)
        {
            // True only when the runtime platform is Android.
            return self.Name == Device.Android;
        }
    }
}
