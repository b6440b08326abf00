/*
 * Wraps an Android WebKit value callback as a .NET event: each value delivered through
 * OnReceiveValue is raised through ValueReceived, with this callback as the sender.
 */
using System;
using Android.Webkit;
using Java.Lang;
using Xamarin.Forms.Internals;
using Object = Java.Lang.Object;

namespace GardaRia.Droid.Renderers.Web
{
    [Preserve(AllMembers = true)]
    public class WebKitValueCallback : Object, IValueCallback
    {
        /// <summary>
        /// The handle constructor lets the Android runtime recreate the managed wrapper.
        /// </summary>
        public WebKitValueCallback(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public WebKitValueCallback()
        {
        }

        public event EventHandler<Object> ValueReceived;

        public void OnReceiveValue(Object value)
        {
            ValueReceived?.Invoke(this, value);
        }
    }
}
