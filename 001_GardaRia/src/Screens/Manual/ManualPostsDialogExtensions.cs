/*
 * Extension methods on the dialog adapter that show the manual-posting prompts: failure alerts
 * with Retry, Contact us and dismiss choices, a bulk cancel confirmation, store redirects when the
 * Facebook or Instagram app is missing, and one-time clipboard notices. The two failure alerts
 * build a message, add the session code as a support ID, and turn the pressed button into a bool,
 * where true means Retry. Choosing Contact us sends a support email before returning false. The
 * clipboard notices check and then set a settings flag, so each one is shown only until the user
 * has closed it once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.Dialogs;
using GardaRia.Screens.Manual.Cells;
using GardaRia.Services;

namespace GardaRia.Screens.Manual
{
    public static class ManualPostsDialogExtensions
    {
        /// <summary>
        /// Returns true only for Retry. Contact us awaits the support email and returns false.
        /// Cancel, or any other result, also returns false. A null or empty error is replaced by a
        /// generic connectivity message.
        /// </summary>
        public static async Task<bool> DisplayPostingErrorAlert(
            this IExtendedUserDialogsAdapter self,
            IAppFeedbackService appFeedbackService,
            ISettingsAdapter settingsAdapter,
            string error)
        {
            var message = new StringBuilder();
            if (string.IsNullOrEmpty(error))
            {
                const string commonMessage = "Oops! Manual posting failed. " +
                                             "Please ensure you are connected to the Internet and try again.";
                message.Append(commonMessage).Append(Environment.NewLine);
            }
            else
            {
                message.Append(error).Append(Environment.NewLine);
            }

            // The support ID follows the newline added above, so the message reads "<error or
            // generic text>", a line break, then "Support ID: <session code>".
            message.Append("Support ID: ").Append(settingsAdapter.SessionCode);

            const string contactUs = "Contact us";
            const string retry = "Retry";
            // This ConfirmAsync returns the text of the pressed button. The result is compared
            // against the same constants used as labels, so a label and its check stay in step
            // when one constant changes.
            var dialogResult = await self.ConfirmAsync(new ExtendedConfirmConfig {
                Title = "Manual posting failed",
                Message = message.ToString(),
                CancelText = "Cancel",
                NeutralButtonText = contactUs,
                OkText = retry
            });

            if (dialogResult == retry)
            {
                return true;
            }

            if (dialogResult == contactUs)
            {
                await appFeedbackService.SendSupportEmail();
            }

            return false;
        }

        /// <summary>
        /// Uses the same button mapping as the posting alert. The caption is quoted only when
        /// postVM is non-null and its caption is non-empty; otherwise the wording falls back to
        /// "the post". Dismiss returns false.
        /// </summary>
        public static async Task<bool> DisplayCancellingErrorAlert(
            this IExtendedUserDialogsAdapter self,
            IAppFeedbackService appFeedbackService,
            ISettingsAdapter settingsAdapter,
            ManualPostViewModel postVM)
        {
            var message = new StringBuilder();
            if (postVM != null && !string.IsNullOrEmpty(postVM.Caption))
            {
                message.Append("Oops! Failed to cancel post \"").Append(postVM.Caption).Append("\".");
            }
            else
            {
                message.Append("Oops! Failed to cancel the post.");
            }

            // The leading space joins this sentence to whichever opening sentence was chosen
            // above.
            message.Append(" Please ensure you are connected to the Internet and try again.").Append(Environment.NewLine);
            message.Append("Support ID: ").Append(settingsAdapter.SessionCode);

            const string contactUs = "Contact us";
            const string retry = "Retry";
            var dialogResult = await self.ConfirmAsync(new ExtendedConfirmConfig {
                Title = "Cancelling failed",
                Message = message.ToString(),
                CancelText = "Dismiss",
                NeutralButtonText = contactUs,
                OkText = retry
            });

            if (dialogResult == retry)
            {
                return true;
            }

            if (dialogResult == contactUs)
            {
                await appFeedbackService.SendSupportEmail();
            }

            return false;
        }

        /// <summary>
        /// toBeCancelled must not be null. With 0 or 1 items the dialog is skipped and the task
        /// resolves true at once. With 3 items the prompt reads "3 posts to be cancelled" under the
        /// heading "Do not post?".
        /// </summary>
        public static Task<bool> ConfirmBulkDoNotPost(
            this IExtendedUserDialogsAdapter self,
            IList<ManualPostViewModel> toBeCancelled)
        {
            return toBeCancelled.Count < 2 ? Task.FromResult(true) : self.ConfirmAsync(
                $"{toBeCancelled.Count} posts to be cancelled",
                "Do not post?",
                "Do not post",
                "Dismiss");
        }

        public static async Task AskForFacebookAppAsync(
            this IExtendedUserDialogsAdapter self,
            IAppStoreAdapter appStoreAdapter)
        {
            // The cast selects the Acr.UserDialogs ConfirmAsync that takes a ConfirmConfig and
            // yields a bool, rather than the extended overload that yields button text.
            var result = await ((IUserDialogs)self).ConfirmAsync(new ConfirmConfig {
                Title = "No Facebook app installed",
                Message = ExtendedDevice.OnPlatform("Please install Facebook app from the App Store",
                                                    "Please install Facebook app from the Play Store"),
                OkText = ExtendedDevice.OnPlatform("Go to App Store", "Go to Play Store"),
                CancelText = "Cancel"
            });

            if (result)
            {
                // The store listing opens only when the user confirms; Cancel leaves the screen
                // without any further action.
                await appStoreAdapter.OpenStoreListingAsync(IAppStoreAdapter.StoreApp.Facebook);
            }
        }

        /// <summary>
        /// Mirrors the Facebook prompt but opens the Instagram store listing.
        /// </summary>
        public static async Task AskForInstagramAppAsync(
            this IExtendedUserDialogsAdapter self,
            IAppStoreAdapter appStoreAdapter)
        {
            var result = await ((IUserDialogs)self).ConfirmAsync(new ConfirmConfig {
                Title = "No Instagram app installed",
                Message = ExtendedDevice.OnPlatform("Please install Instagram app from the App Store",
                                                    "Please install Instagram app from the Play Store"),
                OkText = ExtendedDevice.OnPlatform("Go to App Store", "Go to Play Store"),
                CancelText = "Cancel"
            });

            if (result)
            {
                await appStoreAdapter.OpenStoreListingAsync(IAppStoreAdapter.StoreApp.Instagram);
            }
        }

        public static async Task DisplayFacebookPostingAlert(
            this IExtendedUserDialogsAdapter self,
            ISettingsAdapter settingsAdapter,
            ManualPostViewModel targetPost)
        {
            // The flag is set only after the alert is awaited, so it records that the user
            // actually closed the notice.
            if (!settingsAdapter.UserNotifiedAboutFacebookClipboard)
            {
                await self.AlertAsync(new AlertConfig {
                    Title = "Information",
                    Message = "Text will be copied to clipboard. " +
                              "You should paste it into the caption section in the Facebook app.",
                    OkText = "OK"
                });
                settingsAdapter.UserNotifiedAboutFacebookClipboard = true;
            }
        }

        public static async Task DisplayInstagramPostingAlert(
            this IExtendedUserDialogsAdapter self,
            ISettingsAdapter settingsAdapter,
            ManualPostViewModel targetPost)
        {
            // Uses its own flag, separate from the Facebook one, so each platform's notice is
            // shown once on its own.
            if (!settingsAdapter.UserNotifiedAboutInstagramClipboard)
            {
                await self.AlertAsync(new AlertConfig {
                    Title = "Information",
                    Message = "Text will be copied to clipboard. " +
                              "You should paste it into the caption section in the Instagram app.",
                    OkText = "OK",
                });
                settingsAdapter.UserNotifiedAboutInstagramClipboard = true;
            }
        }
    }
}
