/*
 * Backs an error screen whose message texts and two buttons are filled in when Mode is assigned.
 * Setting Mode runs the switch below. For an outdated app, it sets platform-specific wording and
 * an action that asks the store adapter for an update. It also sets an ignore action that flags
 * the outdated screen as unwanted on the navigator and closes this screen. Bindings see each
 * change through property-change notifications.
 */
using System;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Services;
using Xamarin.Forms;

namespace GardaRia.Screens.Errors
{
    public class AppErrorScreenViewModel : ViewModelBase
    {
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IAppStoreAdapter _appStoreAdapter;
        
        private string _errorText;
        private string _errorDescription;

        private string _actionCommandText;
        private ICommand _actionCommand;
        private string _ignoreCommandText;
        private ICommand _ignoreCommand;

        private ErrorScreenMode _mode;

        public AppErrorScreenViewModel(IScreenNavigatorService screenNavigatorService, IAppStoreAdapter appStoreAdapter)
        {
            _screenNavigatorService = screenNavigatorService;
            _appStoreAdapter = appStoreAdapter;
        }

        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorDescription
        {
            get => _errorDescription;
            set
            {
                _errorDescription = value;
                RaisePropertyChanged();
            }
        }

        public string ActionCommandText
        {
            get => _actionCommandText;
            set
            {
                _actionCommandText = value;
                RaisePropertyChanged();
            }
        }

        public ICommand ActionCommand
        {
            get => _actionCommand;
            set
            {
                _actionCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the public action pair, the ignore text and command have private setters and go
        /// through SetProperty.
        /// </summary>
        public string IgnoreCommandText
        {
            get => _ignoreCommandText;
            private set => SetProperty(ref _ignoreCommandText, value);
        }

        public ICommand IgnoreCommand
        {
            get => _ignoreCommand;
            private set => SetProperty(ref _ignoreCommand, value);
        }

        public ErrorScreenMode Mode
        {
            get => _mode;
            // Every assignment re-runs the switch, even for an unchanged value, and no change
            // notification is raised for Mode itself.
            set
            {
                _mode = value;
                Handle_ModeChanged();
            }
        }

        /// <summary>
        /// Only AppIsOutdated is handled. Any other mode leaves the texts and commands from the
        /// previous mode in place.
        /// </summary>
        private void Handle_ModeChanged()
        {
            switch (Mode)
            {
                case ErrorScreenMode.AppIsOutdated:
                    ErrorText = "The GardaRia App needs to be updated in order to continue to be used";
                    // The first action sets App Store wording and the second Play Store wording;
                    // ExtendedDevice.OnPlatform decides which one runs.
                    ExtendedDevice.OnPlatform(() =>
                    {
                        ErrorDescription = "Please open the App Store by pressing the button below and update the App";
                        ActionCommandText = " Open App Store ";
                    }, () =>
                    {
                        ErrorDescription = "Please open the Google Play Store by pressing the button below and update the App";
                        ActionCommandText = "Open Play Store";
                    });
                    // Each mode change builds a new Command that replaces the one the view is
                    // bound to; the update request runs asynchronously from the button press.
                    ActionCommand = new Command(async () => await _appStoreAdapter.RequestUpdateAsync());
                    IgnoreCommandText = "Remind me later";
                    IgnoreCommand = new Command(() =>
                    {
                        // Marks the outdated screen as unwanted on the shared navigator, then
                        // closes this view model's screen without awaiting the close.
                        _screenNavigatorService.AppOutdatedScreenUnwanted = true;
                        _screenNavigatorService.CloseAsync(this);
                    });
                    break;
            }
        }
    }
}
