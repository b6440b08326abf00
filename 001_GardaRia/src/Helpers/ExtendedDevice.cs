/*
 * Picks a value or runs an action according to the Xamarin.Forms runtime platform or device idiom.
 * Platforms other than iOS and Android, and idioms other than phone and tablet, give default(T) or
 * do nothing.
 */
using System;
using Xamarin.Forms;

namespace GardaRia.Helpers
{
    public static class ExtendedDevice
    {
        public static T OnPlatform<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// On any other platform neither action runs.
        /// </summary>
        public static void OnPlatform(Action iOS, Action android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    iOS();
                    break;
                case Device.Android:
                    android();
                    break;
            }
        }

        /// <summary>
        /// Only the chosen delegate is invoked, so the other platform's factory never runs.
        /// </summary>
        public static T OnPlatform<T>(Func<T> iOS, Func<T> android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS();
                case Device.Android:
                    return android();
                default:
                    return default(T);
            }
        }

        public static T OnIdiom<T>(T phone, T tablet)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    return phone;
                case TargetIdiom.Tablet:
                    return tablet;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// The bound is inclusive: 812 counts as wide, 811.5 does not.
        /// </summary>
        public static bool IsWideScreen(this double width)
        {
            return width >= 812;
        }
    }
}
