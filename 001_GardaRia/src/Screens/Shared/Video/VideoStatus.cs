/*
 * Playback states, with NotReady as the default zero value.
 */
namespace GardaRia.Screens.Shared.Video
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }
}
