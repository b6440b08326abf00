/*
 * Login page that removes unavailable sign-in buttons and passes Enter presses from username to
 * password to the login button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Start
{
	public partial class LoginScreen : ContentPage
	{
		LoginScreenViewModel ViewModel => (LoginScreenViewModel)BindingContext;

		public LoginScreen()
		{
			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();

			// Runs after InitializeComponent, which creates the named buttons it removes.
			if (!ViewModel.IsAppleSignInAvailable)
				stackLayoutContent.Children.Remove(appleButton);

			if (!ViewModel.IsFacebookLoginAvailable)
				stackLayoutContent.Children.Remove(facebookButton);
		}

		void Handle_UsernameCompleted(object sender, EventArgs e)
		{
			entryPassword.Focus();
		}

		void Handle_PasswordCompleted(object sender, EventArgs e)
		{
			// Pressing Enter in the password field logs in just as tapping the button would.
			loginButton.SendClicked();
		}
	}
}
