/*
 * Builds the ordered list of diagnostic inspectors the app runs, each paired with a display label.
 * The constructor resolves every inspector from the app-wide container and configures the
 * host-based ones from the configuration provider. It then stores them in a fixed sequence, and
 * Examiners yields them in that order.
 */
using System.Collections.Generic;
using GardaRia.Services.Configurations;
using DryIoc;

namespace GardaRia.Adapters.Diagnostic
{
    public class DiagnosticAdapterLocator: IDiagnosticAdapterLocator
    {
        public DiagnosticAdapterLocator(IConfigurationProvider configProvider)
        {
            // This resolves from the static App.Container instead of constructor parameters, so
            // the container must be built before this constructor runs.
            var resolver = App.Container;

            var pushPermission = resolver.Resolve<IPushPermissionsDiagnosticInspector>();
            var pushFCM = resolver.Resolve<IPushFCMDiagnosticInspector>();
            var connectivity = resolver.Resolve<IConnectivityDiagnosticInspector>();

            var dnsInspector = resolver.Resolve<IDnsDiagnosticInspector>();
            // The DNS check covers the app's own web domain plus three public hosts.
            dnsInspector.Hosts = new []{configProvider.WebDomain, "www.google.com", "www.apple.com", "fcm.googleapis.com" };
            
            var webInspector = resolver.Resolve<ITCPingDiagnosticInspector>();
            webInspector.Host = configProvider.WebDomain;

            // The same interface is resolved twice. The web and API hosts stay separate only if
            // the container returns a new instance on each resolve; with a shared instance, the
            // API domain replaces the web domain on both entries.
            var apiInspector = resolver.Resolve<ITCPingDiagnosticInspector>();
            apiInspector.Host = configProvider.ApiDomain;

            var storageFiles = resolver.Resolve<IStorageFilesDiagnosticInspector>();

            var pushRegistrationInspector = resolver.Resolve<IPushRegistrationDiagnosticInspector>();

            var manualInspector = resolver.Resolve<IManualPushInspector>();

            var launchSchemeInspector = resolver.Resolve<IExternalAppsDiagnosticInspector>();

            var appVersionInspector = resolver.Resolve<IAppVersionInspector>();

            Examiners = new List<(IDiagnosticInspectorBase diagnostic, string name)>
                        {
                            (pushPermission, "Push notifications: permissions")
                            , (pushFCM, "Push notifications: registered with FCM")
                            , (connectivity, "Internet access: connected to WiFi/Cell Data")
                            , (dnsInspector, "Internet access: DNS resolves")
                            , (webInspector, "Internet access: connect to GardaRia Web")
                            , (apiInspector, "Internet access: Connect to GardaRia API")
                            , (storageFiles, "Storage Files")
                            , (pushRegistrationInspector, "Push notifications: registered with server")
                            , (manualInspector, "Send a push notification")
                            , (launchSchemeInspector, "3rd Party Apps Installed")
                            , (appVersionInspector, "GardaRia App")
                        };
        }

        public IEnumerable<(IDiagnosticInspectorBase Examiner, string Name)> Examiners { get; }
    }
}
