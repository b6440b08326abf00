/*
 * Receives the app's start, resume and sleep lifecycle callbacks.
 */
namespace GardaRia.Screens.Shared
{
    public interface IAppLifecycleObserver
    {
        void OnStart ();
        void OnResume ();
        void OnSleep ();
    }
}
