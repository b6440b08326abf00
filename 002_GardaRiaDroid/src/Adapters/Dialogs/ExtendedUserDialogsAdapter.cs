/*
 * Wraps the Acr.UserDialogs implementation with a confirm dialog that has three buttons (OK,
 * cancel and neutral) and reports which one was chosen by passing that button's label to
 * OnExtendedAction. ConfirmAsync installs that callback itself and turns it into an awaitable
 * string. Confirm chooses how to show the dialog from the current activity. Activities based on
 * AppCompat go through ExtendedConfirmAppCompatDialogFragment, and other activities get the dialog
 * built directly by ExtendedConfirmBuilder. Both paths use the same builder, so the buttons behave
 * the same way on either path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidX.AppCompat.App;
using GardaRia.Adapters;
using GardaRia.Models.Dialogs;

namespace GardaRia.Droid.Adapters.Dialogs
{
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ExtendedUserDialogsAdapter : UserDialogsImpl, IExtendedUserDialogsAdapter
    {
        /// <summary>
        /// The base class receives a delegate, not an activity, so the top activity is looked up
        /// again each time a dialog is shown.
        /// </summary>
        public ExtendedUserDialogsAdapter() : base(GetTopActivityFunc)
        {
        }

        /// <summary>
        /// Uses the Essentials current activity only when it is a MainActivity. Any other activity,
        /// or none, falls back to the Forms context cast to an Activity.
        /// </summary>
        private static Android.App.Activity GetTopActivityFunc()
        {
            var topActivity = Xamarin.Essentials.Platform.CurrentActivity;
            if (topActivity is MainActivity)
            {
                return topActivity;
            }

            return (Android.App.Activity)Xamarin.Forms.Forms.Context;
        }

        /// <summary>
        /// Completes with the label of the pressed button, so two buttons with the same text cannot
        /// be told apart. Cancelling the token closes the dialog and cancels the task, and awaiting
        /// a cancelled task throws TaskCanceledException.
        /// </summary>
        public async Task<string> ConfirmAsync(ExtendedConfirmConfig config, CancellationToken? cancelToken = null)
        {
            // The callbacks must start unset because the next lines overwrite OnExtendedAction
            // with the completion source.
            if (config.OnAction != null)
                throw new ArgumentException("OnAction should not be set as async will not use it");

            if (config.OnExtendedAction != null)
                throw new ArgumentException("OnExtendedAction should not be set as async will not use it");

            var tcs = new TaskCompletionSource<string>();
            // TrySetResult ignores any call after the first, so a late second report (for example
            // a back press after a button) does nothing.
            config.OnExtendedAction = x => tcs.TrySetResult(x);

            var disp = this.Confirm(config);
            var registration = cancelToken?.Register(() => Cancel(disp, tcs));
            try
            {
                return await tcs.Task;
            }
            finally
            {
                // Removes the cancellation callback after completion, so cancelling the token
                // later does not dispose a dialog that has already finished.
                registration?.Dispose();
            }
        }

        public IDisposable Confirm(ExtendedConfirmConfig config)
        {
            var activity = TopActivityFunc();

            if (activity is AndroidX.AppCompat.App.AppCompatActivity appCompat)
            {
                return this.ShowDialog<ExtendedConfirmAppCompatDialogFragment, ExtendedConfirmConfig>
                (appCompat, config);
            }

            return Show(activity, () => new ExtendedConfirmBuilder().Build(activity, config)
            );
        }

        /// <summary>
        /// Disposes first so the dialog leaves the screen before awaiting callers resume with a
        /// cancellation.
        /// </summary>
        protected static void Cancel<TResult>(IDisposable disp, TaskCompletionSource<TResult> tcs)
        {
            disp.Dispose();
            tcs.TrySetCanceled();
        }
    }

    /// <summary>
    /// The two Build overloads set the same options for AppCompat and platform activities. The
    /// dialog cannot be cancelled, so closing it without a button goes only through the back-key
    /// handling in the fragment.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ExtendedConfirmBuilder : Acr.UserDialogs.Builders.IAlertDialogBuilder<ExtendedConfirmConfig>
    {
        public Android.App.Dialog Build(AppCompatActivity activity, ExtendedConfirmConfig config)
        {
            // A null AndroidStyleId becomes 0, which makes Android use the activity's default
            // alert dialog theme.
            return new AndroidX.AppCompat.App.AlertDialog.Builder(activity, config.AndroidStyleId ?? 0)
                          .SetCancelable(false)
                          .SetMessage(config.Message)
                          .SetTitle(config.Title)
                          .SetPositiveButton(
                              config.OkText,
                              (s, a) => config.OnExtendedAction.Invoke(config.OkText)
                          )
                          .SetNegativeButton(
                              config.CancelText,
                              (s, a) => config.OnExtendedAction.Invoke(config.CancelText)
                          )
                          .SetNeutralButton(
                              config.NeutralButtonText,
                              (s, a) => config.OnExtendedAction.Invoke(config.NeutralButtonText)
                          )
                          .Create();
        }

        public Android.App.Dialog Build(Android.App.Activity activity, ExtendedConfirmConfig config)
        {
            return new Android.App.AlertDialog.Builder(activity,
                                                               config.AndroidStyleId ?? 0)
                                      .SetCancelable(false)
                                      .SetMessage(config.Message)
                                      .SetTitle(config.Title)
                                      .SetPositiveButton(
                                          config.OkText,
                                          (s, a) => config.OnExtendedAction.Invoke(config.OkText)
                                      )
                                      .SetNegativeButton(
                                          config.CancelText,
                                          (s, a) =>
                                              config.OnExtendedAction.Invoke(config.CancelText)
                                      )
                                      .SetNeutralButton(
                                          config.NeutralButtonText,
                                          (s, a) => config.OnExtendedAction.Invoke
                                          (config.NeutralButtonText))
                                      .Create();
        }
    }

    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    public class ExtendedConfirmAppCompatDialogFragment : Acr.UserDialogs.Fragments.AbstractAppCompatDialogFragment<ExtendedConfirmConfig>
    {
        /// <summary>
        /// Treats the back key like a press of the cancel button: it reports CancelText and then
        /// dismisses the dialog. Other keys reach only the base handler.
        /// </summary>
        protected override void OnKeyPress(object sender, Android.Content.DialogKeyEventArgs args)
        {
            base.OnKeyPress(sender, args);
            if (args.KeyCode != Android.Views.Keycode.Back)
            {
                return;
            }
            args.Handled = true;
            this.Config?.OnExtendedAction?.Invoke(this.Config?.CancelText);            

            this.Dismiss();
        }

        protected override Android.App.Dialog CreateDialog(ExtendedConfirmConfig config)
        {
            var builder = new ExtendedConfirmBuilder();
            // Always uses the AppCompat overload, because this fragment appears only for AppCompat
            // activities.
            return builder.Build(this.AppCompatActivity, config);
        }
    }
}
