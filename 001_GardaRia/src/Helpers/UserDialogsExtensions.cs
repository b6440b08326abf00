/*
 * Shows a toast with fixed warning colours and returns its handle.
 */
using System;
using Acr.UserDialogs;

namespace GardaRia.Helpers
{
    public static class UserDialogsExtensions
    {
        public static IDisposable ToastWarning(this IUserDialogs userDialogs, string message)
        {
            // The three-argument FromArgb takes red, green and blue and makes the colour fully
            // opaque.
            return userDialogs.Toast(
                new ToastConfig(message)
                {
                    BackgroundColor = System.Drawing.Color.FromArgb(0xff, 0x55, 0x7F),
                    MessageTextColor = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff),
                }
            );
        }
    }
}
