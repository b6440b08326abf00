/*
 * Bridges the Facebook SDK's Java callback to C# events, casting a successful result to the Java
 * type the caller expects.
 */
using System;
using Java.Interop;
using Xamarin.Facebook;

namespace GardaRia.Droid.Helpers
{
    /// <summary>
    /// Turns the Facebook SDK's Java callback into .NET events.
    /// </summary>
    public class XamarinFacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        /// <summary>
        /// An event fires only if a handler is attached when the SDK calls back; nothing is kept
        /// for later subscribers.
        /// </summary>
        public event EventHandler<TResult> Success;

        public event EventHandler Cancel;

        public event EventHandler<FacebookException> Error;

        public void OnSuccess(Java.Lang.Object result)
        {
            // JavaCast converts the Java object to TResult, and a result of another Java type
            // makes it throw.
            Success?.Invoke(this, result.JavaCast<TResult>());
        }

        public void OnCancel()
        {
            Cancel?.Invoke(this, EventArgs.Empty);
        }

        public void OnError(FacebookException error)
        {
            Error?.Invoke(this, error);
        }
    }
}
