/*
 * Runs a screen that asks the user to turn on push notifications. InitAsync loads the current
 * permission status. The enable command requests permission and, if it is granted, subscribes the
 * device and registers with the server, then closes the screen and fetches posts. The
 * never-ask-again command shows a confirm dialog whose cancel button depends on the status.
 * Confirming records the opt-out and closes the screen; cancelling either opens system settings or
 * retries the enable flow.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GardaRia.Adapters;
using GardaRia.Networking;
using GardaRia.Services;
using MetroLog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GardaRia.Screens.Push
{
    public class PushNotificationsScreenViewModel : ViewModelBase
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<PushNotificationsScreenViewModel>();
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IPushNotificationAdapter _pushNotificationAdapter;
        private readonly IApiClient _apiClient;
        private readonly ISettingsAdapter _settingsAdapter;

        public ICommand EnablePushCommand { get; }
        public ICommand NeverAskAgainCommand { get; }
        public ICommand OpenSettingsCommand { get; }

        /// <summary>
        /// Stored through the base class's GetValue/SetValue. InitAsync and
        /// OnEnablePushCommandAsync write it, and OnNeverAskAgainCommandAsync reads it to choose
        /// its dialog wording and fallback.
        /// </summary>
        public PermissionStatus PermissionStatus
        {
            get => GetValue<PermissionStatus>();
            set => SetValue(value);
        }

        public PushNotificationsScreenViewModel(IScreenNavigatorService screenNavigatorService, IPushNotificationAdapter pushNotificationAdapter, IExtendedUserDialogsAdapter dialogsAdapter, ISettingsAdapter settingsAdapter, IApiClient apiClient)
            : base(dialogsAdapter)
        {
            _screenNavigatorService = screenNavigatorService;
            _pushNotificationAdapter = pushNotificationAdapter;
            _settingsAdapter = settingsAdapter;
            _apiClient = apiClient;

            // Command.Execute starts the async lambda and returns without waiting for it, so
            // callers such as OnNeverAskAgainCommandAsync continue before the enable flow
            // finishes.
            EnablePushCommand = new Command(async () => await OnEnablePushCommandAsync());
            NeverAskAgainCommand = new Command(async () => await OnNeverAskAgainCommandAsync());
            OpenSettingsCommand = new Command(OpenSettings);
        }

        public async Task InitAsync()
        {
            PermissionStatus = await _pushNotificationAdapter.GetPushPermissionStatusAsync();
        }

        private async Task OnEnablePushCommandAsync()
        {
            // The stored status is replaced by the request's result, so a denial here puts the
            // next never-ask-again dialog into warning mode.
            PermissionStatus = await _pushNotificationAdapter.AskForPushPermissionsAsync();

            if (PermissionStatus == PermissionStatus.Granted)
            {
                IsBusy = true;
                try
                {
                    await _pushNotificationAdapter.SubscribeAsync();
                    await _apiClient.RegisterPushAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error("Cannot enable push notifications", ex);
                    // Returning skips setting the flag, closing the screen and fetching posts; the
                    // finally block still clears IsBusy.
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
                // Set only after both subscription and server registration complete, so a throw
                // from either leaves it unset and the screen open.
                _settingsAdapter.UserAskedForPushPermissions = true;

                await _screenNavigatorService.CloseAsync(this);
                // This runs after the screen has closed and sits outside the try block, so its
                // exceptions are not logged by the handler above.
                await _apiClient.GetManualPostsAsync();
            }
        }

        private async Task OnNeverAskAgainCommandAsync()
        {
            // When the status is Denied, the cancel button leads to system settings instead of
            // another permission request.
            var isInWarningMode = PermissionStatus == PermissionStatus.Denied;

            if (await UserDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = "Are you sure?",
                Message = "If you don't enable notifications, we can't sent you reminders to post on Manual Networks nor send you important information about issues with your account. Are you sure you want to continue without enabling notifications?",
                OkText = "I'm Sure",
                CancelText = isInWarningMode ? "Open Settings" : "Enable Notifications",
            }))
            {
                // Only this confirm path sets the opt-out flag; both cancel paths leave it
                // unchanged.
                _settingsAdapter.DoNotAskForPushPermissions = true;
                await _screenNavigatorService.CloseAsync(this);
            }
            else if (isInWarningMode)
            {
                OpenSettingsCommand.Execute(null);
            }
            else
            {
                // Goes through the command, so it follows the same flow as the enable button.
                EnablePushCommand.Execute(null);
            }
        }

        private void OpenSettings()
        {
            _pushNotificationAdapter.OpenSystemPermissionSettings();
        }
    }
}
