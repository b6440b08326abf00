/*
 * Hosts a web view whose loading is driven by a view model. The view model's LoadRequested and
 * JavaScriptRequested events become Website.Source assignments and Eval calls, and the web view's
 * navigation and loading events are routed back into the view model's handlers. The public
 * constructors and OpenUri pass an optional starting URI to StartInitialLoading after the shared
 * private constructor has wired those events. On each real size change the page recomputes margins
 * and layout bounds from platform, orientation and device insets, and the home button slides in or
 * out as the view model's IsHomeButtonVisible changes.
 */
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Screens.Shared;
using System;
using System.ComponentModel;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GardaRiaPage : WebViewContainerPage
    {
        readonly MetroLog.ILogger _logger = MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<GardaRiaPage>();

        /// <summary>
        /// Last allocated size. OnSizeAllocated compares against it to skip relayout, and the
        /// layout methods read it; they do nothing while it is still zero.
        /// </summary>
        double _lastWidth;
        double _lastHeight;

        /// <summary>
        /// Initial count of 1 lets only one InvalidateHomeButton body run at a time, so a hide
        /// cannot start while a show animation is still in progress.
        /// </summary>
        readonly SemaphoreSlim _homeButtonContainerAnimationSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Duration in milliseconds of each LayoutTo slide.
        /// </summary>
        const int AnimationDuration = 125;

        /// <summary>
        /// Yields null when BindingContext is not a GardaRiaViewModel; every member below
        /// dereferences it, so the binding context must be set once InitializeComponent has run.
        /// </summary>
        public GardaRiaViewModel ViewModel => BindingContext as GardaRiaViewModel;

        // constructor for when app is launched on iOS / Android
        public GardaRiaPage() : this(allowInitialLoadingView: true)
        {
            // Runs after the chained constructor has subscribed LoadRequested, so a load raised
            // synchronously here still reaches the web view.
            ViewModel.StartInitialLoading();
        }

        // constructor for when app is launched via Universal Link / AppLink
        public GardaRiaPage(Uri initialUri) : this(allowInitialLoadingView: true)
        {
            ViewModel.StartInitialLoading(initialUri);
        }

		/// <summary>
		/// Reuses the initial loading path for a URI that arrives while this page already exists.
		/// </summary>
		public void OpenUri(Uri uri)
        {
            ViewModel.StartInitialLoading(uri);
        }

		/// <summary>
		/// Shared by both public constructors; the flag only sets whether the initial loading view
		/// is visible.
		/// </summary>
		GardaRiaPage(bool allowInitialLoadingView)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // View-model requests flow out to the web view here, and the web view's events flow
            // back to the view model below.
            ViewModel.LoadRequested += Handle_ViewModel_LoadRequested;
            ViewModel.JavaScriptRequested += Handle_ViewModel_JavaScriptRequested;

            Website.Navigating += ViewModel.Handle_WebviewNavigating;
            Website.NavigationCommitted += ViewModel.Handle_WebviewNavigationCommitted;
            Website.NavigationFinished += ViewModel.Handle_WebviewNavigationFinished;
            Website.Loading += ViewModel.Handle_WebviewLoading;
            Website.Loaded += ViewModel.Handle_WebviewLoaded;
            Website.WebContentProcessTerminated += ViewModel.Handle_WebContentProcessTerminated;
            ViewModel.IsInitialLoadingVisible = allowInitialLoadingView;
        }

        void Handle_ViewModel_LoadRequested(object sender, ExtendedWebViewSource e)
        {
            _logger.Debug($"Handle_ViewModel_LoadRequested: {e}");

            // Assigning Source makes the web view navigate to it.
            Website.Source = e;
        }

        void Handle_ViewModel_JavaScriptRequested(object sender, string arg)
        {
            _logger.Debug("Handle_ViewModel_JavaScriptRequested");

            // Runs the script in the current web page; no result comes back to the view model.
            Website.Eval(arg);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _logger.Debug("OnAppearing");

            // Syncs the button without animation, because changes made while the page was hidden
            // were not observed.
            InvalidateHomeButton(animationAllowed: false);

            // Subscribed here and removed in OnDisappearing, so repeated appearances never stack
            // duplicate handlers.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _logger.Debug("OnDisappearing");

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Exact comparison: an unchanged size skips all four layout methods but still lets the
            // base class lay out.
            if (width == _lastWidth && height == _lastHeight)
            {
                // We're mainly trying to get rid of the unnecessary layouting
                // when keyboard appears

                base.OnSizeAllocated(width, height);
                return;
            }

            // Stored before the layout calls because each of them reads these fields.
            _lastWidth = width;
            _lastHeight = height;

            LayoutWebView();
            LayoutErrorView();
            LayoutHomeButton();
            LayoutLoadingIndicatorView();

            base.OnSizeAllocated(width, height);
        }

        void Handle_LoadingIndicatorSizeChanged(object sender, EventArgs e)
        {
            // The indicator image's size is known only after it is measured, and
            // LayoutLoadingIndicatorView skips while that size is zero, so it reruns here.
            LayoutLoadingIndicatorView();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.IsHomeButtonVisible))
            {
                InvalidateHomeButton(animationAllowed: true);
            }
        }

        /// <summary>
        /// The body is posted to the main thread and the method returns at once, so callers cannot
        /// await the animation.
        /// </summary>
        async void InvalidateHomeButton(bool animationAllowed)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _homeButtonContainerAnimationSemaphore.WaitAsync();

                if (ViewModel.IsHomeButtonVisible)
                {
                    if (!viewHomeButtonContainer.IsVisible)
                    {
                        if (animationAllowed)
                        {
                            // Shows the outer container, snaps the inner one to the hidden rect
                            // below, then slides it up into place.
                            viewHomeButtonExternalContainer.IsVisible = true;

                            viewHomeButtonContainer.AbortAnimation("LayoutTo");
                            viewHomeButtonContainer.Layout(HomeButtonContainerRectHide);
                            viewHomeButtonContainer.IsVisible = true;

                            await viewHomeButtonContainer.LayoutTo(HomeButtonContainerRectShow, AnimationDuration, Easing.Linear);
                        }
                        else
                        {
                            viewHomeButtonContainer.AbortAnimation("LayoutTo");
                            viewHomeButtonContainer.Layout(HomeButtonContainerRectShow);

                            viewHomeButtonExternalContainer.IsVisible = true;
                            viewHomeButtonContainer.IsVisible = true;
                        }
                    }
                }
                else
                {
                    if (viewHomeButtonContainer.IsVisible)
                    {
                        if (animationAllowed)
                        {
                            viewHomeButtonContainer.AbortAnimation("LayoutTo");
                            // Slides down by one container height before hiding. In both hide
                            // branches the outer container is hidden afterwards.
                            await viewHomeButtonContainer.LayoutTo(HomeButtonContainerRectHide, AnimationDuration, Easing.Linear);
                            viewHomeButtonContainer.IsVisible = false;
                        }
                        else
                        {
                            viewHomeButtonContainer.AbortAnimation("LayoutTo");
                            viewHomeButtonContainer.Layout(HomeButtonContainerRectHide);
                            viewHomeButtonContainer.IsVisible = false;
                        }

                        viewHomeButtonExternalContainer.IsVisible = false;
                    }
                }

                _homeButtonContainerAnimationSemaphore.Release();
            });
        }

        void LayoutWebView()
        {
            if (_lastWidth > 0 && _lastHeight > 0)
            {
                // iOS only. In portrait, the top margin clears the status bar and the left inset
                // is kept. In landscape, both side insets are kept and there is no top margin.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var safe_area_insets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;

                    if (ViewModel.DeviceInfoAdapter.Orientation == DeviceOrientation.Portrait)
                    {
                        Website.Margin = new Thickness(
                            safe_area_insets.Left,
                            ViewModel.DeviceInfoAdapter.StatusBarHeightInPoints,
                            0,
                            0);
                    }
                    else
                    {
                        Website.Margin = new Thickness(
                            safe_area_insets.Left,
                            0,
                            safe_area_insets.Right,
                            0);
                    }
                }
            }
        }

        void LayoutErrorView()
        {
            if (_lastWidth > 0)
            {
                if (
                    Device.RuntimePlatform == Device.iOS &&
                    Device.Idiom == TargetIdiom.Phone
                )
                {
                    // Applies only to iOS phones; IsWideScreen on the last width picks between the
                    // two bounds.
                    if (ExtendedDevice.IsWideScreen(_lastWidth))
                    {
                        // X and Y of 0.5 center the frame. Width is proportional, 0.8 on wide
                        // screens, and an AutoSize height sizes to content.
                        AbsoluteLayout.SetLayoutBounds(frameErrorInfo, new Rectangle(0.5, 0.5, 0.8, AbsoluteLayout.AutoSize));
                    }
                    else
                    {
                        // Narrow screens get the full proportional width.
                        AbsoluteLayout.SetLayoutBounds(frameErrorInfo, new Rectangle(0.5, 0.5, 1, AbsoluteLayout.AutoSize));
                    }
                }
            }
        }

        void LayoutHomeButton()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var safe_area_insets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;

                // The bar's height is 42 plus the bottom safe-area inset; for example, an inset of
                // 34 gives 76.
                AbsoluteLayout.SetLayoutBounds(
                    viewHomeButtonExternalContainer,
                    new Rectangle(
                        0,
                        1,
                        1,
                        42 + safe_area_insets.Bottom)
                );
            }
        }

        void LayoutLoadingIndicatorView()
        {
            // Requires both a page size and a measured image, since the position is computed from
            // the image's size.
            if (_lastWidth > 0 && _lastHeight > 0 && imageLoadingIndicator.Width > 0 && imageLoadingIndicator.Height > 0)
            {
                Rectangle bounds;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Center horizontally and vertically
                    bounds = new Rectangle(
                       (_lastWidth - imageLoadingIndicator.Width) / 2,
                       (_lastHeight - imageLoadingIndicator.Height) / 2,
                        AbsoluteLayout.AutoSize,
                        AbsoluteLayout.AutoSize
                    );
                }
                else
                {
                    var softButtonsBarHeight = ViewModel.DeviceInfoAdapter.SoftButtonsBarHeightInPoints;
                    var softButtonsBarWidth = ViewModel.DeviceInfoAdapter.SoftButtonsBarWidthInPoints;
                    var statusBarHeight = ViewModel.DeviceInfoAdapter.StatusBarHeightInPoints;

                    if (ViewModel.DeviceInfoAdapter.Orientation == DeviceOrientation.Portrait)
                    {
                        // Center horizontally and vertically within (visible height - soft buttons bar height)
                        bounds = new Rectangle(
                           (_lastWidth - imageLoadingIndicator.Width) / 2,
                           (_lastHeight - statusBarHeight + softButtonsBarHeight - imageLoadingIndicator.Height) / 2,
                            AbsoluteLayout.AutoSize,
                            AbsoluteLayout.AutoSize
                        );
                    }
                    else
                    {
                        // In landscape the soft buttons bar's width is added to the horizontal
                        // centring, and the status bar height is subtracted from the vertical.
                        bounds = new Rectangle(
                           (_lastWidth + softButtonsBarWidth - imageLoadingIndicator.Width) / 2,
                           (_lastHeight - statusBarHeight) / 2 - imageLoadingIndicator.Height / 2,
                            AbsoluteLayout.AutoSize,
                            AbsoluteLayout.AutoSize
                        );
                    }
                }

                AbsoluteLayout.SetLayoutBounds(imageLoadingIndicator, bounds);
                // The 32 by 32 activity indicator is centred horizontally under the image, 8
                // points below its bottom edge.
                AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(bounds.X + imageLoadingIndicator.Width / 2 - activityIndicator.Width / 2, bounds.Y + imageLoadingIndicator.Height + 8, 32, 32));
            }
        }

        /// <summary>
        /// Same size as the shown rect, shifted down by the container's own height, so the LayoutTo
        /// slide between the two moves it exactly one height. Both rects use the page's X and Y.
        /// </summary>
        Rectangle HomeButtonContainerRectHide =>
            new Rectangle(X, Y + viewHomeButtonContainer.Height, viewHomeButtonContainer.Width, viewHomeButtonContainer.Height);

        Rectangle HomeButtonContainerRectShow =>
            new Rectangle(X, Y, viewHomeButtonContainer.Width, viewHomeButtonContainer.Height);
    }
}
