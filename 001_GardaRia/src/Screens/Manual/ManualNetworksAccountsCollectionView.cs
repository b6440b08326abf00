/*
 * Shows network accounts as a horizontally snapping row of tiles, each built by a template over
 * one ManualNetworkAccountViewModel. Setting Accounts feeds the inner list through a binding to
 * this view. TapCommand is bound into every tile's tap gesture and receives the tapped item as its
 * parameter. Each tile stacks the account logo, an overdue-coloured circle with the badge count,
 * and a network-type icon in an AbsoluteLayout above the account name. Styles, transformations and
 * the font are looked up in the application resources, so those keys must exist with matching
 * types before any tile is built.
 */
using GardaRia.Screens.Shared;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Windows.Input;
using FFImageLoading.Forms;
using GardaRia.ValueConverters;

namespace GardaRia.Screens.Manual
{
    public class ManualNetworksAccountsCollectionView : ContentView
    {
        /// <summary>
        /// The inner list that becomes this view's Content and does the scrolling and item
        /// recycling.
        /// </summary>
        readonly CollectionView _accountSelection;

        public static readonly BindableProperty AccountsProperty = BindableProperty.Create(nameof(Accounts),
                    typeof(IEnumerable<ManualNetworkAccountViewModel>), typeof(ManualNetworksAccountsScrollView));

        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand),
            typeof(ICommand), typeof(ManualNetworksAccountsScrollView));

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

        public ManualNetworksAccountsCollectionView()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;

             // With MandatorySingle snapping, a scroll always settles on one tile aligned to the
             // end edge. MeasureAllItems measures every tile instead of reusing the first tile's
             // size.
             _accountSelection = new CollectionView {
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    HorizontalItemSpacing = 2,
                    SnapPointsType= SnapPointsType.MandatorySingle,
                    SnapPointsAlignment = SnapPointsAlignment.End,
                },
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Called for each tile the list creates, so every tile gets its own controls
                    // and converters, and its BindingContext is the item.
                    return CreateAccountView();
                }),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            };

            // ItemsSource follows this view's own Accounts property.
            _accountSelection.SetBinding(CollectionView.ItemsSourceProperty, new Binding(nameof(Accounts), source: this));

            Grid.SetColumn(_accountSelection, 1);// Dirty way to center the gridview

            Content = _accountSelection;
        }

        View CreateAccountView()
        {
            // The value is cast to a list of FFImageLoading transformations below, so the resource
            // must hold that type.
            var transformations = Application.Current.Resources["ffTransformationImageManualNetworkAccount"];

            var logoImage = new CachedImage
            {
                Style = (Style)Application.Current.Resources["styleImageManualNetworkAccount"],
                Transformations = (List<FFImageLoading.Work.ITransformation>)transformations
            };

            logoImage.SetBinding(CachedImage.SourceProperty, nameof(ManualNetworkAccountViewModel.LogoUrl));
            AbsoluteLayout.SetLayoutFlags(logoImage, AbsoluteLayoutFlags.All);
            // With the All flag, the bounds (0, 0, 1, 1) are proportional and stretch the logo
            // over the whole overlay layout.
            AbsoluteLayout.SetLayoutBounds(logoImage, new Rectangle(0, 0, 1, 1));

            var overduePostsCircle = new Circle
            {
                HeightRequest = 20,
                WidthRequest = 20,
                StrokeThickness = 0
            };

            // One converter serves both fill and stroke, so the circle is solid red for an account
            // with overdue posts and black otherwise.
            var redWhenTrueElseBlack = new BooleanTemplatedConverter<Color>
            {
                True = Color.Red,
                False = Color.Black
            };

            overduePostsCircle.SetBinding(Circle.FillColorProperty, nameof(ManualNetworkAccountViewModel.HasOverduePosts),
                converter: redWhenTrueElseBlack);
            overduePostsCircle.SetBinding(Circle.StrokeColorProperty, nameof(ManualNetworkAccountViewModel.HasOverduePosts),
                converter: redWhenTrueElseBlack);
            // The circle and the label share visibility and bounds, so the count text is drawn
            // centred on the circle and both appear only when BadgeCount > 0.
            overduePostsCircle.SetBinding(IsVisibleProperty, nameof(ManualNetworkAccountViewModel.HasBadge));

            // With PositionProportional, .95 and .05 place the item near the top-right corner,
            // while 20×20 stays an absolute size.
            AbsoluteLayout.SetLayoutBounds(overduePostsCircle, new Rectangle(.95, .05, 20, 20));
            AbsoluteLayout.SetLayoutFlags(overduePostsCircle, AbsoluteLayoutFlags.PositionProportional);

            var badge = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["fontDefault"]
            };

            badge.SetBinding(Label.TextProperty, nameof(ManualNetworkAccountViewModel.Badge));
            badge.SetBinding(IsVisibleProperty, nameof(ManualNetworkAccountViewModel.HasBadge));

            AbsoluteLayout.SetLayoutBounds(badge, new Rectangle(.95, .05, 20, 20));
            AbsoluteLayout.SetLayoutFlags(badge, AbsoluteLayoutFlags.PositionProportional);

            var networkTypeLogo = new CachedImage
            {
                IsOpaque = true,
                HeightRequest = 20,
                WidthRequest = 20,
                Aspect = Aspect.AspectFill
            };

            var networkTypeSelector = new NetworkTypeTemplatedConverter<string>
            {
                Facebook = "img_facebook_logo_circle.png",
                Instagram = "img_instagram_logo_circle.png"
            };

            // The source is chosen from the account's Type through the converter's Facebook and
            // Instagram values.
            networkTypeLogo.SetBinding(CachedImage.SourceProperty, nameof(ManualNetworkAccountViewModel.Type), converter: networkTypeSelector);
            // Same sizing rule as the badge, placed near the bottom-right corner instead.
            AbsoluteLayout.SetLayoutBounds(networkTypeLogo, new Rectangle(.95, .95, 20, 20));
            AbsoluteLayout.SetLayoutFlags(networkTypeLogo, AbsoluteLayoutFlags.PositionProportional);

            var username = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["styleLabelToolbar"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            username.SetBinding(Label.TextProperty, nameof(ManualNetworkAccountViewModel.AccountName));

            var stackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["styleStackLayoutManualNetworkAccount"],
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new AbsoluteLayout
                    {
                        // Child order sets drawing order: the logo is at the bottom, with the
                        // circle, count and network icon on top of it.
                        Children =
                        {
                            logoImage,
                            overduePostsCircle,
                            badge,
                            networkTypeLogo
                        },
                        HeightRequest = logoImage.HeightRequest,
                        WidthRequest = logoImage.WidthRequest,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    username
                }
            };

            var tapGesture = new TapGestureRecognizer();
            // The Source is this view rather than the tile's item, because the command lives on
            // the collection view and not on the view model.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Source = this,
                Path = nameof(TapCommand)
            });
            // The "." path binds the parameter to the tile's BindingContext, so the command
            // receives the tapped ManualNetworkAccountViewModel.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            stackLayout.GestureRecognizers.Add(tapGesture);

            return stackLayout;
        }
    }
}
