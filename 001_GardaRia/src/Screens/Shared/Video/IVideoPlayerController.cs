/*
 * Holds a video's playback status and duration, both settable.
 */
using System;

namespace GardaRia.Screens.Shared.Video
{
    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }
        TimeSpan Duration { get; set; }
    }
}
