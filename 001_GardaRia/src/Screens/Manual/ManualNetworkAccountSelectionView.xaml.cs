/*
 * Swaps between a selected-account layer and a scrollable list of accounts, sliding each
 * horizontally within the view. Tapping the selected account slides it out to the right and the
 * list in from the left, but only when there are two or more accounts. Choosing an account through
 * NewAccountTapCommand sets SelectedAccount. Its change handler then fills in the name, logo and
 * badge, slides the list out and brings the selected layer back. Each layer's running LayoutTo is
 * aborted before a new one starts, so one layer never has two overlapping slides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MetroLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualNetworkAccountSelectionView : ContentView
    {
        /// <summary>
        /// One-way; its change handler passes the collection to the list and decides whether the
        /// dropdown arrow shows.
        /// </summary>
        public static readonly BindableProperty AccountsProperty = BindableProperty.Create(
                nameof(Accounts),
                typeof(IEnumerable<ManualNetworkAccountViewModel>),
                typeof(ManualNetworkAccountSelectionView),
                null,
                BindingMode.OneWay,
                propertyChanged: Handle_AccountsPropertyChanged);

        /// <summary>
        /// Two-way so a choice made inside the view reaches the bound source; every change runs
        /// Handle_SelectedAccountPropertyChanged.
        /// </summary>
        public static readonly BindableProperty SelectedAccountProperty = BindableProperty.Create(
                nameof(SelectedAccount),
                typeof(ManualNetworkAccountViewModel),
                typeof(ManualNetworkAccountSelectionView),
                null,
                BindingMode.TwoWay,
                propertyChanged: Handle_SelectedAccountPropertyChanged);

        /// <summary>
        /// Used only when a selection change carries no account.
        /// </summary>
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ManualNetworkAccountSelectionView>();
        private readonly double _accountViewHeight;

        public ManualNetworkAccountSelectionView()
        {
            InitializeComponent();

            // The resource is stored as OnPlatform<double>, so it is cast to that type, which
            // converts to double. This one height is used by all four animation
            // rectangles.
            _accountViewHeight = (OnPlatform<double>)Application.Current.Resources["heightRequestAccountSelectionView"];

            // Both layers start hidden; the first non-null SelectedAccount shows the selected
            // layer without sliding, because its old value is null.
            manualNetworksAccountsScrollView.IsVisible = false;
            stackLayoutSelectedAccount.IsVisible = false;
        }

        /// <summary>
        /// The list's off-screen position is one full view width to the left of the view's X; for
        /// example, X=0 and Width=320 give X=-320.
        /// </summary>
        private Rectangle AccountSelectionRectHide => new Rectangle
        {
            X = X - Width,
            Y = Y,
            Width = Width,
            Height = _accountViewHeight
        };

        private Rectangle AccountSelectionRectShow => new Rectangle
        {
            X = X,
            Y = Y,
            Width = Width,
            Height = _accountViewHeight
        };

        /// <summary>
        /// The selected layer hides to the right by its own width; for example, X=0 and a width of
        /// 300 give X=300.
        /// </summary>
        private Rectangle SelectedAccountRectHide => new Rectangle
        {
            X = X + stackLayoutSelectedAccount.Width,
            Y = Y,
            Width = stackLayoutSelectedAccount.Width,
            Height = _accountViewHeight
        };

        private Rectangle SelectedAccountRectShow => new Rectangle
        {
            X = X,
            Y = Y,
            Width = stackLayoutSelectedAccount.Width,
            Height = _accountViewHeight
        };

        /// <summary>
        /// Milliseconds, shared by every slide in both directions.
        /// </summary>
        private const int AnimationDuration = 125;

        private void Handle_SelectedAccountTapped(object sender, EventArgs e)
        {
            // With zero or one account there is nothing to switch to, so the tap is ignored,
            // matching the hidden dropdown arrow.
            if (Accounts == null || Accounts.Count() <= 1) return;

            if (stackLayoutSelectedAccount.IsVisible)
            {
                // hide the selected account view and trigger the list of accounts to be shown
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Stops a slide-in still running, so the slide-out starts from the layer's
                    // current position.
                    stackLayoutSelectedAccount.AbortAnimation("LayoutTo");
                    // The layer is hidden only after the slide-out finishes, so it stays visible
                    // while it moves; a slide-out stopped by a slide-in leaves it shown.
                    if (!await stackLayoutSelectedAccount.LayoutTo(SelectedAccountRectHide, AnimationDuration, Easing.Linear))
                        stackLayoutSelectedAccount.IsVisible = false;
                });
            }

            // A list still sliding out is visible, yet it is brought back too.
            if (!manualNetworksAccountsScrollView.IsVisible || manualNetworksAccountsScrollView.AnimationIsRunning("LayoutTo"))
            {
                // Aborting a slide-out makes its awaited LayoutTo report cancellation, so its
                // handler leaves the list visible instead of hiding it.
                manualNetworksAccountsScrollView.AbortAnimation("LayoutTo");
                // Snaps the list off-screen left before showing it, so it slides in rather than
                // appearing at its last position.
                manualNetworksAccountsScrollView.Layout(AccountSelectionRectHide);
                manualNetworksAccountsScrollView.IsVisible = true;
                manualNetworksAccountsScrollView.LayoutTo(AccountSelectionRectShow, AnimationDuration, Easing.Linear);
            }
        }

        private ICommand _newAccountTapCommand;
        /// <summary>
        /// Created once on first read; the command's parameter is the tapped account.
        /// </summary>
        public ICommand NewAccountTapCommand => _newAccountTapCommand ?? (_newAccountTapCommand = new Command<ManualNetworkAccountViewModel>(Handle_NewAccountTapped));

        public IEnumerable<ManualNetworkAccountViewModel> Accounts
        {
            get => (IEnumerable<ManualNetworkAccountViewModel>)GetValue(AccountsProperty);
            set => SetValue(AccountsProperty, value);
        }

        public ManualNetworkAccountViewModel SelectedAccount
        {
            get => (ManualNetworkAccountViewModel)GetValue(SelectedAccountProperty);
            set => SetValue(SelectedAccountProperty, value);
        }

        private static void Handle_AccountsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var manualNetworkAccountSelectionView = (ManualNetworkAccountSelectionView)bindable;
            var accounts = newValue as IEnumerable<ManualNetworkAccountViewModel>;
            // The list receives the same sequence, including null.
            manualNetworkAccountSelectionView.manualNetworksAccountsScrollView.Accounts = accounts;
            // Null or a single account hides the arrow; Count() enumerates the sequence to decide.
            manualNetworkAccountSelectionView.imageDropdownArrow.IsVisible = accounts != null && accounts.Count() > 1;
        }

        private void Handle_NewAccountTapped(ManualNetworkAccountViewModel newValue)
        {
            // The previous value is kept so that re-choosing the current account still closes the
            // list, through the manual handler call below.
            var previousAccount = SelectedAccount;
            SelectedAccount = newValue;
            if (SelectedAccount == previousAccount) // if the new account is the same as the old then the bindable property wont support the selection handler so we call the handler manually
                Handle_SelectedAccountPropertyChanged(this, previousAccount, SelectedAccount);
        }

        private static void Handle_SelectedAccountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ManualNetworkAccountSelectionView)bindable;

            if (newValue is ManualNetworkAccountViewModel selectedAccount)
            {
                view.labelSelectedAccountName.Text = selectedAccount.AccountName;
                view.cachedImageSelectedAccountLogo.Source = selectedAccount.LogoUrl;
                view.cachedImageNetworkBadge.Source = selectedAccount.GetNetworkTypeImage();
            }
            else
            {
                // A null or other-typed value leaves the name, logo and badge unchanged, yet the
                // slides below still run.
                view._logger.Error($"Handle_SelectedAccountPropertyChanged: newValue is not a non-null ManualNetworkAccountViewModel object; accounts count is {view.Accounts?.Count()}");
            }

            // Any visible list is closed once a selection is made, even if it is already sliding
            // out.
            if (view.manualNetworksAccountsScrollView.IsVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    view.manualNetworksAccountsScrollView.AbortAnimation("LayoutTo");
                    // As with the selected layer, the list is hidden only if its slide-out was not
                    // cut short by a slide-in.
                    if (!await view.manualNetworksAccountsScrollView.LayoutTo(view.AccountSelectionRectHide, AnimationDuration, Easing.Linear))
                        view.manualNetworksAccountsScrollView.IsVisible = false;
                });
            }

            // A selected account still sliding out is visible, yet it is brought back too.
            if (!view.stackLayoutSelectedAccount.IsVisible || view.stackLayoutSelectedAccount.AnimationIsRunning("LayoutTo"))
            {
                // if oldValue is null the selection is being restored from defaults and doesn't require animation.
                if (oldValue == null)
                {
                    // Shown in place at its current layout with no slide.
                    view.stackLayoutSelectedAccount.IsVisible = true;
                }
                else
                {
                    view.stackLayoutSelectedAccount.AbortAnimation("LayoutTo");
                    // Snapped off-screen right first, so the slide-in starts from the hidden
                    // position.
                    view.stackLayoutSelectedAccount.Layout(view.SelectedAccountRectHide);
                    view.stackLayoutSelectedAccount.IsVisible = true;
                    view.stackLayoutSelectedAccount.LayoutTo(view.SelectedAccountRectShow, AnimationDuration, Easing.Linear);
                }
            }
        }
    }
}
