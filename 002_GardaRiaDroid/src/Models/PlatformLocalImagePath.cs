/*
 * Pairs a shared LocalImagePath with an Android gallery URI. Both values are stored as given,
 * without null checks, and cannot change afterwards.
 */
using System;
using Android.Net;
using GardaRia.Models.Sharing;
using Xamarin.Forms.Internals;
using Uri = Android.Net.Uri;

namespace GardaRia.Droid.Models
{
    [Preserve(AllMembers = true)]
    public class PlatformLocalImagePath
    {
        public PlatformLocalImagePath(LocalImagePath localImagePath, Uri galleryUri)
        {
            LocalImagePath = localImagePath;
            GalleryUri = galleryUri;
        }

        public LocalImagePath LocalImagePath { get; }

        public Uri GalleryUri { get; }
    }
}
