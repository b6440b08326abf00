/*
 * Account-creation page that builds its form for one account kind, defaulting to email when no
 * kind is given. The constructor hides fields the kind leaves out, wires the view model's
 * keyboard-hide request, then initializes the view model. The Completed and Unfocused handlers
 * pass focus along a fixed chain: first name, last name, timezone picker, email, password, confirm
 * password, sign-up button.
 */
using System;
using GardaRia.Models.API;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Start
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountScreen : ContentPage
    {
        /// <summary>
        /// Casts the BindingContext on each access, so it fails if the context is missing or of
        /// another type.
        /// </summary>
        CreateAccountScreenViewModel ViewModel => (CreateAccountScreenViewModel)BindingContext;

        /// <summary>
        /// Without sign-up data the view model fetches it.
        /// </summary>
        public CreateAccountScreen() : this(null)
        {
        }

        public CreateAccountScreen(SignUpDataResponseModel signUpData) : this(signUpData, CreateAccountKind.Email)
        {
        }

        /// <summary>
        /// The Facebook and Apple screens hide the fields their kind does not send.
        /// </summary>
        protected CreateAccountScreen(SignUpDataResponseModel signUpData, CreateAccountKind kind)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // The named entries and picker are null until this runs, so every step below must
            // follow it.
            InitializeComponent();

            if (kind != CreateAccountKind.Email)
            {
                ((View)entryFirstName.Parent).IsVisible = false;
                // Only Facebook keeps the email entry visible.
                entryEmail.IsVisible = kind == CreateAccountKind.Facebook;
                entryPassword.IsVisible = false;
                entryConfirmPassword.IsVisible = false;
            }

            // Unfocusing the entries hides the soft keyboard.
            ViewModel.HideKeyboardRequested += (sender, e) =>
            {
                entryFirstName.Unfocus();
                entryLastName.Unfocus();
                entryEmail.Unfocus();
                entryPassword.Unfocus();
                entryConfirmPassword.Unfocus();
            };

            // Runs after the subscription so hide requests raised during Init still reach the
            // handler.
            ViewModel.Init(signUpData, kind);
        }

        void Handle_FirstNameCompleted(object sender, EventArgs e)
        {
            entryLastName.Focus();
        }

        void Handle_LastNameCompleted(object sender, EventArgs e)
        {
            pickerTimezone.Focus();
        }

        void Handle_EmailCompleted(object sender, EventArgs e)
        {
            entryPassword.Focus();
        }

        void Handle_PasswordCompleted(object sender, EventArgs e)
        {
            entryConfirmPassword.Focus();
        }

        void Handle_ConfirmPasswordCompleted(object sender, EventArgs e)
        {
            signUpButton.Focus();
        }

        void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.HideKeyboard();
        }

        void Handle_TimezoneUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.HideKeyboard();
            // Unfocusing the picker moves the chain on to email.
            entryEmail.Focus();
        }
    }
}
