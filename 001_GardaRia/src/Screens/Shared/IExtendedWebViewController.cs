/*
 * Links a web view and its controller: events request script evaluation and back or forward moves,
 * settable flags hold whether each is possible, and Send methods report navigation stages.
 */
using System;
using Xamarin.Forms.Internals;

namespace GardaRia.Screens.Shared
{
    public interface IExtendedWebViewController
    {
        event EventHandler<EvalRequested> EvalRequested;
        
        event EventHandler GoBackRequested;
        event EventHandler GoForwardRequested;
        
        bool ExtendedCanGoBack{get; set; }        
        bool ExtendedCanGoForward{get; set; }        
        void SendNavigationFinished();
        void SendNavigationCommitted(ExtendedWebNavigatedEventArgs args);
        void SendNavigating(ExtendedWebNavigatingEventArgs args);
    }
}
