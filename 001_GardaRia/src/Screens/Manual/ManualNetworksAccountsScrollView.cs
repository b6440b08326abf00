/*
 * Builds a horizontally scrolling row of tappable account tiles from a bindable sequence of
 * account view models. Setting Accounts runs OnAccountsPropertyChanged, which empties the row and,
 * when there are at least two accounts, adds one tile per account made by CreateAccountView. Each
 * tile's tap forwards its own account to whatever TapCommand is bound at the moment of the tap.
 * Tiles read styles, a transformation list and a font from application resources, so those entries
 * must be present before Accounts is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Screens.Manual
{
    public class ManualNetworksAccountsScrollView : ContentView
    {
        /// <summary>
        /// Only assigning a value rebuilds the row; items added to or removed from an already
        /// assigned collection are not observed here.
        /// </summary>
        public static readonly BindableProperty AccountsProperty
            = BindableProperty.Create("Accounts", typeof(IEnumerable<ManualNetworkAccountViewModel>), typeof(ManualNetworksAccountsScrollView),
                propertyChanged: OnAccountsPropertyChanged);

        /// <summary>
        /// Tiles do not capture this command when they are built; they read it on every tap, so
        /// rebinding it later also affects existing tiles.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty
            = BindableProperty.Create("TapCommand", typeof(ICommand), typeof(ManualNetworksAccountsScrollView));

        public IEnumerable<ManualNetworkAccountViewModel> Accounts
        {
            get => (IEnumerable<ManualNetworkAccountViewModel>)GetValue(AccountsProperty);
            set => SetValue(AccountsProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        private readonly ScrollView _scrollViewAccountSelection;
        /// <summary>
        /// Holds the tiles; it is the scroll view's content, so a row wider than the control
        /// scrolls sideways.
        /// </summary>
        private readonly StackLayout _stackLayoutAccountSelection;
        
        public ManualNetworksAccountsScrollView()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;

            _stackLayoutAccountSelection = new StackLayout { Orientation = StackOrientation.Horizontal };
            _scrollViewAccountSelection = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _stackLayoutAccountSelection };
            Content = _scrollViewAccountSelection;
        }

        private static void OnAccountsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (ManualNetworksAccountsScrollView)bindable;
            var accounts = self.Accounts;
            // Clearing comes first so old tiles vanish even for null or single-account input;
            // going from three accounts to one leaves the row empty.
            self._stackLayoutAccountSelection.Children.Clear();
            // Count() walks the sequence and the loop walks it again, so a lazily computed
            // sequence runs twice.
            if (accounts != null && accounts.Count() > 1)
            {
                foreach (var account in accounts)
                {
                    // Each foreach iteration gets its own account variable, so every tile passes
                    // its own view model; the command's own parameter is ignored.
                    var cmd = new Command(obj => { self.TapCommand?.Execute(account); });
                    self._stackLayoutAccountSelection.Children.Add(CreateAccountView(account, cmd));
                }
            }
        }

        private static View CreateAccountView(ManualNetworkAccountViewModel vm, ICommand tapCommand)
        {
            // The cast assumes this resource entry is a List of transformations.
            var transformations = (List<FFImageLoading.Work.ITransformation>)Application.Current.Resources["ffTransformationImageManualNetworkAccount"];
            var imageView = new CachedImage
            {
                Style = (Style)Application.Current.Resources["styleImageManualNetworkAccount"],
                Source = vm.LogoUrl,
                Transformations = transformations
            };
            AbsoluteLayout.SetLayoutFlags(imageView, AbsoluteLayoutFlags.All);
            // Proportional bounds of 0, 0, 1, 1 make the logo fill the whole tile layout.
            AbsoluteLayout.SetLayoutBounds(imageView, new Rectangle(0, 0, 1, 1));

            //badge
            var badgeColor = vm.HasOverduePosts ? Color.Red : Color.Black;
            var badgeView = new Shared.Circle
            {
                HeightRequest = 20,
                WidthRequest = 20,
                FillColor = badgeColor,
                StrokeColor = badgeColor,
                StrokeThickness = 0,
                IsVisible = vm.HasBadge
            };

            // Only position is proportional; the size stays 20 by 20. X is 0.95 of the free width,
            // so in an 80-wide layout it lands at 0.95 × 60 = 57, near the top-right corner.
            AbsoluteLayout.SetLayoutBounds(badgeView, new Rectangle(0.95, 0.05, 20, 20));
            AbsoluteLayout.SetLayoutFlags(badgeView, AbsoluteLayoutFlags.PositionProportional);

            var badgeText = new Label
            {
                Text = vm.Badge,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["fontDefault"],
                IsVisible = vm.HasBadge
            };

            // Same bounds as the circle, so the centred text sits on top of it.
            AbsoluteLayout.SetLayoutBounds(badgeText, new Rectangle(0.95, 0.05, 20, 20));
            AbsoluteLayout.SetLayoutFlags(badgeText, AbsoluteLayoutFlags.PositionProportional);

            //network type image
            var networkTypeView = new CachedImage
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Source = vm.GetNetworkTypeImage(),
                Aspect = Aspect.AspectFill,
                IsOpaque = true
            };

            // Same scheme as the badge, but 0.95 down places this icon near the bottom-right
            // corner.
            AbsoluteLayout.SetLayoutBounds(networkTypeView, new Rectangle(0.95, 0.95, 20, 20));
            AbsoluteLayout.SetLayoutFlags(networkTypeView, AbsoluteLayoutFlags.PositionProportional);

            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = vm.AccountName,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Style = (Style)Application.Current.Resources["styleLabelToolbar"]
            };

            // The size copies the logo's requests, which only its style can set; without them they
            // stay at the default of -1.
            var absoluteLayout = new AbsoluteLayout
            {
                HeightRequest = imageView.HeightRequest,
                WidthRequest = imageView.WidthRequest,
                HorizontalOptions = LayoutOptions.Center
            };

            // Add order sets drawing order: later children draw above earlier ones, so the badge
            // text covers the circle, which covers the logo.
            absoluteLayout.Children.Add(imageView);
            absoluteLayout.Children.Add(badgeView);
            absoluteLayout.Children.Add(badgeText);
            absoluteLayout.Children.Add(networkTypeView);

            // The tap recognizer sits on the whole tile, so taps on the logo or the title both run
            // the per-account command.
            var stackLayoutAccount = new StackLayout
            {
                BindingContext = vm,
                Style = (Style)Application.Current.Resources["styleStackLayoutManualNetworkAccount"],
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    absoluteLayout,
                    titleLabel
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = tapCommand }
                }
            };

            return stackLayoutAccount;
        }
    }
}
