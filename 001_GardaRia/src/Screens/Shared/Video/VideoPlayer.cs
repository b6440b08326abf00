/*
 * Declares a video player view whose settings and state are bindable properties, while a platform
 * player does the playing. The view raises PlayRequested and StopRequested from Play and Stop, and
 * raises UpdateStatus from StatusProperty's change callback. Transport controls and auto play are
 * on by default, Status starts as NotReady and Position at zero.
 */
using System;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared.Video
{
    /// <summary>
    /// Plays a video file shipped with the app (Source is its file name). The platform player
    /// reports Status and Duration; UpdateStatus is raised whenever Status changes.
    /// </summary>
    public class VideoPlayer : View, IVideoPlayerController
    {
        public static readonly BindableProperty AreTransportControlsEnabledProperty = BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer));

        /// <summary>
        /// The callback raises UpdateStatus with the player itself as sender and empty arguments;
        /// the old and new values are not passed on.
        /// </summary>
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer), VideoStatus.NotReady,
            propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).UpdateStatus?.Invoke(bindable, EventArgs.Empty));

        /// <summary>
        /// Setting it asks the platform player to seek there.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.Zero);

        public event EventHandler UpdateStatus;
        public event EventHandler PlayRequested;
        public event EventHandler StopRequested;

        public bool AreTransportControlsEnabled
        {
            get => (bool)GetValue(AreTransportControlsEnabledProperty);
            set => SetValue(AreTransportControlsEnabledProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public VideoStatus Status
        {
            get => (VideoStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public TimeSpan Position
        {
            get => (TimeSpan)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// A plain property with no change notification, unlike Position and Status.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Play and Stop only raise events; without a subscribed player they do nothing.
        /// </summary>
        public void Play() => PlayRequested?.Invoke(this, EventArgs.Empty);

        public void Stop() => StopRequested?.Invoke(this, EventArgs.Empty);
    }
}
