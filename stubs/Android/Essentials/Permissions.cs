// Stands in for the Android-only part of Xamarin.Essentials.Permissions (BasePlatformPermission with
// RequiredPermissions). Not compiled into the Android stand-in: GardaRia.Droid compiles this file as source, so
// that its Permissions wins over the real portable one (warning CS0436) instead of clashing with it (CS0433).
// Inside GardaRia.Droid every use of Permissions binds to this class, so it also carries the members the app may
// use there: RequestAsync/CheckStatusAsync and the storage permissions. Each class here still derives from the
// real Permissions.BasePermission (through AndroidStandIn.PlatformPermission), so IPermissions takes them.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePlatformPermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new() => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePlatformPermission, new() => new TPermission().ShouldShowRationale();

        public class BasePlatformPermission : AndroidStandIn.PlatformPermission
        {
        }

        public class StorageRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (global::Android.Manifest.Permission.ReadExternalStorage, true) };
        }

        public class StorageWrite : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[] { (global::Android.Manifest.Permission.WriteExternalStorage, true) };
        }
    }
}
