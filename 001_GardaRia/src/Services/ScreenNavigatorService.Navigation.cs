/*
 * Routes a typed navigation request to the Show method registered for that page type and parameter
 * type, and runs it on the main thread. The parameter travels as object, and each entry casts it
 * back to the type its Show method takes. A registered pair therefore always gets the right type,
 * and an unregistered pair is logged and answered with false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models;
using GardaRia.Models.API;
using GardaRia.Screens;
using GardaRia.Screens.Diagnostic;
using GardaRia.Screens.Errors;
using GardaRia.Screens.IAP;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Push;
using GardaRia.Screens.Start;
using Xamarin.Forms;

namespace GardaRia.Services
{
    public partial class ScreenNavigatorService
    {
        /// <summary>
        /// Built on first use by Screens, because a field initializer cannot refer to the instance
        /// methods these lambdas call.
        /// </summary>
        private Dictionary<(Type Page, Type Param), Func<object, bool>> _screens;

        /// <summary>
        /// The Show method of each page type and parameter type; Unit stands for no parameter.
        /// </summary>
        private Dictionary<(Type Page, Type Param), Func<object, bool>> Screens => _screens ?? (_screens = new Dictionary<(Type Page, Type Param), Func<object, bool>>
        {
            // Some pages accept more than one parameter type, such as CreateAccountScreen with or
            // without sign-up data and GardaRiaPage with or without a Uri. The Unit entries pass
            // null to their Show method.
            [(typeof(IntroScreen), typeof(Unit))] = _ => ShowIntroScreen(),
            [(typeof(LoginScreen), typeof(Unit))] = _ => ShowLoginScreen(),
            [(typeof(PriceDisclosureScreen), typeof(Unit))] = _ => ShowPriceDisclosureScreen(),
            [(typeof(CreateAccountScreen), typeof(Unit))] = _ => ShowCreateAccountScreen(null),
            [(typeof(CreateAccountScreen), typeof(SignUpDataResponseModel))] = p => ShowCreateAccountScreen((SignUpDataResponseModel)p),
            [(typeof(CreateAccountFacebookScreen), typeof(SignUpDataResponseModel))] = p => ShowCreateAccountFacebookScreen((SignUpDataResponseModel)p),
            [(typeof(CreateAccountAppleScreen), typeof(SignUpDataResponseModel))] = p => ShowCreateAccountAppleScreen((SignUpDataResponseModel)p),
            [(typeof(NotSignedUpPageScreen), typeof(Unit))] = _ => ShowNotSignedUpScreen(),
            [(typeof(GardaRiaPage), typeof(Unit))] = _ => ShowMainScreen(null),
            [(typeof(GardaRiaPage), typeof(Uri))] = p => ShowMainScreen((Uri)p),
            [(typeof(ManualPostsScreen), typeof(Guid))] = p => ShowManualPostsScreen((Guid)p),
            [(typeof(ManualPostsScreen), typeof(PostsResponseSectionModel))] = p => ShowManualPostsScreen((PostsResponseSectionModel)p),
            [(typeof(AppErrorScreen), typeof(ErrorScreenMode))] = p => ShowErrorScreen((ErrorScreenMode)p),
            [(typeof(PushNotificationsScreen), typeof(Unit))] = _ => ShowPushPermissionsScreen(false),
            [(typeof(SubscriptionPaymentPage), typeof(string))] = p => ShowIAPScreen((string)p),
            [(typeof(DiagnosticScreen), typeof(Unit))] = _ => ShowDiagnosticScreen()
        });

        /// <summary>
        /// Shows the page on the UI thread; the result tells whether it was shown. A page and
        /// parameter pair with no Show method gives false.
        /// </summary>
        public Task<bool> NavigateAsync<TPage, TParam>(TParam param) where TPage : Page
        {
            // The key uses the compile-time TParam, not the runtime type of param:
            // NavigateAsync<GardaRiaPage, Uri>(uri) finds ShowMainScreen(uri), but the same Uri
            // typed as object finds nothing.
            if (!Screens.TryGetValue((typeof(TPage), typeof(TParam)), out var show))
            {
                _logger.Error("Cannot navigate to {0} with a {1} parameter", typeof(TPage).Name, typeof(TParam).Name);
                // Returns before switching to the main thread, so an unknown pair never touches
                // the UI.
                return Task.FromResult(false);
            }

            return InvokeOnMainThreadAsync(() => show(param));
        }
    }
}
