// Stands in for the Android-only part of Xamarin.Essentials 1.8.1: Platform (the current activity, which the
// stand-in's activities set, and the hand-over of permission results) and the base of
// Permissions.BasePlatformPermission. Permissions itself is compiled as source into GardaRia.Droid
// (Essentials/Permissions.cs): a second assembly declaring it would clash with the real one (CS0433).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => AndroidStandIn.Phone.CurrentActivity;
        public static Context AppContext => Application.Context;

        /// <summary>Completes the permission request that used <paramref name="requestCode"/>.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => AndroidStandIn.PlatformPermission.Complete(requestCode, grantResults);
    }
}

namespace AndroidStandIn
{
    /// <summary>A permission is granted unless Phone.DeniedPermissions names one of its Android permissions or
    /// PermissionsImplementation.Denied names its class. A denied runtime permission is asked for through the
    /// current activity (Activity.RequestPermissions), whose OnRequestPermissionsResult must pass the answer to
    /// Platform.OnRequestPermissionsResult, as with the real Essentials.</summary>
    public class PlatformPermission : Permissions.BasePlatformPermission
    {
        private static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Pending = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        private static int _nextRequestCode = 24000;

        public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

        public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status());
        public override void EnsureDeclared() { }
        public override bool ShouldShowRationale() => false;

        public override Task<PermissionStatus> RequestAsync()
        {
            var runtime = RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray();

            if (Status() == PermissionStatus.Granted || runtime.Length == 0 || Phone.CurrentActivity == null || IsDeniedByName())
            {
                return Task.FromResult(Status());
            }

            var answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);

            lock (Pending)
            {
                Pending[++_nextRequestCode] = answer;
                Phone.CurrentActivity.RequestPermissions(runtime, _nextRequestCode);
            }

            return answer.Task;
        }

        internal static void Complete(int requestCode, Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> answer;

            lock (Pending)
            {
                Pending.Remove(requestCode, out answer);
            }

            answer?.TrySetResult(grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        private PermissionStatus Status() => IsDeniedByName() || RequiredPermissions.Any(p => Phone.IsDenied(p.androidPermission)) ? PermissionStatus.Denied : PermissionStatus.Granted;

        private bool IsDeniedByName()
        {
            lock (PermissionsImplementation.Denied)
            {
                return PermissionsImplementation.Denied.Contains(GetType().Name);
            }
        }
    }
}
