/*
 * A Xamarin.Forms page that builds its view model either from a target network id or from
 * already-loaded post data. It then fills itself with a list view or a sticky collection view,
 * depending on a configuration flag. Page appearance and app resume turn on the view model's
 * timers; disappearance and app sleep turn them off and cancel any running operation.
 */
using System;
using GardaRia.Models.API;
using MetroLog;
using GardaRia.Screens.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual
{
    public partial class ManualPostsScreen : Xamarin.Forms.ContentPage, IAppLifecycleObserver
    {
        /// <summary>
        /// Yields null if the binding context is anything other than this view model type; every
        /// member below uses it without a null check.
        /// </summary>
        public ManualPostsScreenViewModel ViewModel =>
            BindingContext as ManualPostsScreenViewModel;

        readonly ILogger _logger = LogManagerFactory.DefaultLogManager
                                                    .GetLogger<ManualPostsScreen>();

        public ManualPostsScreen(Guid targetNetworkId)
        {
            // The binding context must be set before InitFormsPage, which reads
            // ViewModel.ConfigurationProvider.
            BindingContext = ManualPostsScreenViewModel.Initialize(targetNetworkId);
            InitFormsPage();
        }

        public ManualPostsScreen(PostsResponseSectionModel manualPostData)
        {
            // Fails fast here, before any view model is created.
            if (manualPostData == null) { throw new ArgumentNullException(nameof(manualPostData)); }

            BindingContext = ManualPostsScreenViewModel.Initialize(manualPostData);
            InitFormsPage();
        }

        private void InitFormsPage()
        {
            InitializeComponent();

            View view;

            // When UseCollectionView is false, the list view is used; when it is true, the sticky
            // collection view is used.
            if (!this.ViewModel.ConfigurationProvider.UseCollectionView)
            {
                view = new ManualPostsListView();
            }
            else
            {
                view = new ManualPostsStickyCollectionView();
            }

            Content = view;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _logger.Debug(nameof(OnAppearing));

            ViewModel.Handle_OnAppearing();

            ViewModel.EnableTimers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _logger.Debug(nameof(OnDisappearing));

            ViewModel.Handle_OnDisappearing();

            ViewModel.CancelCurrentOperation();

            ViewModel.DisableTimers();
        }

        /// <summary>
        /// Only logs; timers start from OnAppearing or OnResume instead.
        /// </summary>
        public void OnStart()
        {
            _logger.Debug(nameof(OnStart));
        }

        public void OnResume()
        {
            _logger.Debug(nameof(OnResume));

            ViewModel.EnableTimers();
        }

        /// <summary>
        /// Mirrors OnDisappearing's cleanup, but stops timers before cancelling the operation.
        /// </summary>
        public void OnSleep()
        {
            _logger.Debug(nameof(OnSleep));

            ViewModel.DisableTimers();

            ViewModel.CancelCurrentOperation();
        }

        /// <summary>
        /// Passes the id straight to the view model's account selection.
        /// </summary>
        public void OpenNetworkId(Guid networkId)
        {
            ViewModel.SelectAccount(networkId);
        }
    }
}
