// Stand-in for Xamarin.Essentials.Interfaces, which no package registry serves here. The real
// implementations call Xamarin.Essentials, whose portable build throws; these do the work
// themselves: preferences are kept in a JSON file, and the device and its permission answers are
// the ones the phone stand-in (stubs/AndroidHost) sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials.Interfaces
{
    public interface IPreferences
    {
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        string Get(string key, string defaultValue);
        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, string value);
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
        Version Version { get; }
    }

    public interface IPermissions
    {
        Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : Permissions.BasePermission, new();
    }

    public class PreferencesImplementation : IPreferences
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// The file that holds the preferences; the phone stand-in points it at its data folder.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "GardaRia", "preferences.json");

        public bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public int Get(string key, int defaultValue) => Read(key, defaultValue);
        public string Get(string key, string defaultValue) => Read(key, defaultValue);
        public void Set(string key, bool value) => Write(key, value);
        public void Set(string key, int value) => Write(key, value);
        public void Set(string key, string value) => Write(key, value);

        private static T Read<T>(string key, T defaultValue)
        {
            lock (Sync)
            {
                return Load().TryGetValue(key, out var value) && value != null
                    ? (T)Convert.ChangeType(value, typeof(T))
                    : defaultValue;
            }
        }

        /// <summary>
        /// Like the platform preferences, setting null removes the key.
        /// </summary>
        private static void Write(string key, object value)
        {
            lock (Sync)
            {
                var values = Load();

                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        private static Dictionary<string, object> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        /// <summary>
        /// The Android release the phone stand-in plays.
        /// </summary>
        public static string VersionString { get; set; } = "14";

        public DevicePlatform Platform => DevicePlatform.Android;

        public Version Version => Version.TryParse(VersionString.Contains(".") ? VersionString : VersionString + ".0", out var version) ? version : new Version(0, 0);
    }

    public class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// Names of the permission classes (e.g. "StorageWrite") that the user refuses; the phone
        /// stand-in fills it. Every other permission is granted.
        /// </summary>
        public static ICollection<string> Denied { get; } = new HashSet<string>();

        public Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : Permissions.BasePermission, new()
        {
            lock (Denied)
            {
                return Task.FromResult(Denied.Contains(typeof(TPermission).Name) ? PermissionStatus.Denied : PermissionStatus.Granted);
            }
        }
    }
}
