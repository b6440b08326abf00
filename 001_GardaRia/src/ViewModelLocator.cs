/*
 * Gives pages static properties that resolve their view models from the shared DryIoc container on
 * every read. Whether a read returns a new object depends on the reuse chosen at registration: in
 * MainApplication most view models are transient and ManualPostsScreenViewModel is a singleton.
 * App.Container must be filled before any page reads these properties.
 */
using DryIoc;
using GardaRia.Screens;
using GardaRia.Screens.Diagnostic;
using GardaRia.Screens.Errors;
using GardaRia.Screens.IAP;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Push;
using GardaRia.Screens.Start;

namespace GardaRia
{
    /// <summary>
    /// The view models the pages bind to, resolved from App.Container; whether a page gets a
    /// shared or a fresh instance is decided where they are registered.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// DryIoc throws when the type was never registered, so a missing registration fails at
        /// binding time.
        /// </summary>
        public static AppErrorScreenViewModel AppErrorScreenViewModel => App.Container.Resolve<AppErrorScreenViewModel>();

        public static CreateAccountScreenViewModel CreateAccountScreenViewModel => App.Container.Resolve<CreateAccountScreenViewModel>();

        public static DiagnosticScreenViewModel DiagnosticScreenViewModel => App.Container.Resolve<DiagnosticScreenViewModel>();

        public static GardaRiaViewModel GardaRiaViewModel => App.Container.Resolve<GardaRiaViewModel>();

        public static IntroScreenViewModel IntroScreenViewModel => App.Container.Resolve<IntroScreenViewModel>();

        public static LoginScreenViewModel LoginScreenViewModel => App.Container.Resolve<LoginScreenViewModel>();

        public static ManualPostsScreenViewModel ManualPostsScreenViewModel => App.Container.Resolve<ManualPostsScreenViewModel>();

        public static PriceDisclosureScreenViewModel PriceDisclosureScreenViewModel => App.Container.Resolve<PriceDisclosureScreenViewModel>();

        public static PushNotificationsScreenViewModel PushNotificationsScreenViewModel => App.Container.Resolve<PushNotificationsScreenViewModel>();

        public static SubscriptionPaymentViewModel SubscriptionPaymentViewModel => App.Container.Resolve<SubscriptionPaymentViewModel>();
    }
}
