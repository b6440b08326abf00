/*
 * Keeps a page in step with the view model set as its binding context. The page shows a video and
 * a grid and label layout for the Denied permission state. Setting the binding context starts the
 * view model's initialization without awaiting it, and resuming the app repeats this while
 * permission stays Denied. Taps, player status updates and permission changes seen while the page
 * is shown all try to start the video. Playback happens only on iOS, with permission Denied and
 * the player paused. Each new page size adjusts spacing, row heights and font sizes by platform
 * and screen size.
 */
using GardaRia.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.ComponentModel;
using GardaRia.Screens.Shared;

namespace GardaRia.Screens.Push
{
    public partial class PushNotificationsScreen : ContentPage, IAppLifecycleObserver
    {
        #region Private

        /// <summary>
        /// Set when StartVideo first plays and never cleared here, so only the first Paused status
        /// report starts playback automatically.
        /// </summary>
        bool _playRequested;
        /// <summary>
        /// Last size handled; both start at 0, which a processed size never matches because only
        /// positive sizes reach the comparison.
        /// </summary>
        double _lastWidth;
        double _lastHeight;

        /// <summary>
        /// Casts on every access, so a BindingContext of another type throws, and a null one makes
        /// the callers below throw.
        /// </summary>
        PushNotificationsScreenViewModel ViewModel => (PushNotificationsScreenViewModel)BindingContext;

        #endregion

        #region Constructors

        public PushNotificationsScreen()
        {
            InitializeComponent();
        }

        #endregion

        #region Overriden methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Not awaited, so the page goes on before initialization finishes; this runs again on
            // every binding context change.
            ViewModel.InitAsync().DiscardTask();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes skip the tweaks but still reach the base call at the end.
            if (width > 0 && height > 0) {
                // Layout passes repeat with the same size; skipping them applies the tweaks below
                // only once per size, while the page is still laid out.
                if (width == _lastWidth && height == _lastHeight) {
                    base.OnSizeAllocated(width, height);
                    return;
                }

                _lastWidth = width;
                _lastHeight = height;

                // The smaller side picks the tier, so both orientations land in the same one: 390
                // x 844 gives 390, the 376–414 tier, and row 2 becomes Math.Min(400, 390 - 60) =
                // 330.
                double minSize = Math.Min(width, height);

                // Android uses one set regardless of size; width 360 gives row 2 Math.Min(300,
                // 300) = 300.
                if (Device.RuntimePlatform == Device.Android) {
                    gridRejectedMode.RowSpacing = 6;
                    gridRejectedMode.RowDefinitions[0].Height = 0;
                    gridRejectedMode.RowDefinitions[2].Height = Math.Min(300, width - 60);
                }
                else if (minSize <= 414) {
                    if (minSize > 375) {
                        // Assumes the label has at least four spans and the grid at least three
                        // rows; otherwise indexing throws.
                        labelRejectedMode.FormattedText.Spans[2].FontSize = 6;
                        labelRejectedMode.FormattedText.Spans[3].FontSize = 14;
                        gridRejectedMode.RowSpacing = 6;
                        gridRejectedMode.RowDefinitions[2].Height = Math.Min(400, width - 60);
                    }
                    else if (minSize > 320) {
                        labelRejectedMode.FormattedText.Spans[2].FontSize = 6;
                        labelRejectedMode.FormattedText.Spans[3].FontSize = 14;
                        gridRejectedMode.RowSpacing = 6;
                        gridRejectedMode.RowDefinitions[0].Height = 0;
                        gridRejectedMode.RowDefinitions[2].Height = Math.Min(400, width - 60);
                    }
                    else {
                        labelRejectedMode.FormattedText.Spans[0].FontSize = labelRejectedMode.FormattedText.Spans[1].FontSize = 22;
                        labelRejectedMode.FormattedText.Spans[2].FontSize = 6;
                        labelRejectedMode.FormattedText.Spans[3].FontSize = 14;
                        gridRejectedMode.RowSpacing = 6;
                        gridRejectedMode.RowDefinitions[0].Height = 0;
                        gridRejectedMode.RowDefinitions[2].Height = Math.Min(400, width - 60);
                    }
                }
            }

            base.OnSizeAllocated(width, height);
        }

        #endregion

        #region IAppLifecycleObserver implementation

        public void OnStart()
        {

        }

        public void OnResume()
        {
            // Other permission statuses leave the view model as it is on resume.
            if (ViewModel.PermissionStatus == PermissionStatus.Denied) {
                ViewModel.InitAsync().DiscardTask();
            }
        }

        public void OnSleep()
        {
            // Only has an effect on iOS, matching StartVideo.
            StopVideo();
        }

        #endregion

        #region Overriden Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removed again in OnDisappearing, so permission changes start the video only while
            // the page is shown.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        #endregion

        #region View model events

        void ViewModel_PopAsyncRequested(object sender, EventArgs e)
        {
            // The returned navigation task is not awaited.
            Navigation.PopAsync();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any PermissionStatus change tries to play; StartVideo itself checks that the status
            // is Denied.
            if (e.PropertyName == nameof(ViewModel.PermissionStatus))
                StartVideo();
        }

        #endregion

        #region Private methods

        void Handle_VideoTapped(object sender, System.EventArgs e)
        {
            StartVideo();
        }

        void Handle_VideoStatusUpdated(object sender, System.EventArgs e)
        {
            // After the first play, a later pause stays paused until a tap or a permission change.
            if (!_playRequested && videoPlayer.Status == Screens.Shared.Video.VideoStatus.Paused) {
                StartVideo();
            }
        }

        void StartVideo()
        {
            if (Device.RuntimePlatform == Device.iOS) {
                // Rewinds to zero before playing, so each start replays from the beginning.
                if (ViewModel.PermissionStatus == PermissionStatus.Denied && videoPlayer.Status == Screens.Shared.Video.VideoStatus.Paused) {
                    _playRequested = true;
                    videoPlayer.Position = TimeSpan.Zero;
                    videoPlayer.Play();
                }
            }
        }

        void StopVideo()
        {
            if (Device.RuntimePlatform == Device.iOS) {
                videoPlayer.Stop();
            }
        }

        #endregion
    }
}
