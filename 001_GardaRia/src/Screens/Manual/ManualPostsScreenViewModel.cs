/*
 * Shows the scheduled posts for one selected network account at a time, lets the user post, skip
 * or snooze each one, and keeps the list in step with the server. Data either comes in as a
 * section from the caller or is fetched in full through the API client. In both cases it is cached
 * and fed into a refresh that builds post and account view models off the UI thread. That refresh
 * then hands them to a main-thread step that merges them into the observable list. Three
 * semaphores keep these steps apart: one for server fetches, one for refreshes and one for list
 * edits. Two repeating timers, switched on and off by the page, tick the posts and refetch from
 * the server. Post, cancel and snooze actions are attached to each post as commands; they go
 * through the sharing service and then adjust the list and the cached section in place.
 */
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Models.Sharing;
using GardaRia.Networking;
using GardaRia.Screens.Manual.Cells;
using GardaRia.Services;
using GardaRia.Services.Analytics;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using GardaRia.Services.Sharing;
using MetroLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GardaRia.Screens.Manual
{
    /// <summary>
    /// Both Initialize overloads take their instance from ViewModelLocator rather than constructing
    /// one. Each call therefore overwrites the cached section on that instance, while the selected
    /// account and timer flag keep whatever they held before.
    /// </summary>
    public class ManualPostsScreenViewModel : ViewModelBase
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ManualPostsScreenViewModel>();

        private readonly IApiClient _apiClient;
        private readonly INetworkSharingService _sharingService;
        private readonly IUserAuthService _userAuthService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAppStoreAdapter _appStoreAdapter;
        private readonly IAppFeedbackService _appFeedbackService;
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IErrorMessageFactory _errorMessageFactory;
        private readonly ISystemSettingsAdapter _systemSettingsAdapter;
        /// <summary>
        /// Serialises UpdateUIAsync so only one merge into ItemsSource runs at a time. It is
        /// awaited without a timeout.
        /// </summary>
        private readonly SemaphoreSlim _listSourceSemaphore;
        /// <summary>
        /// Serialises RefreshDataAsync. A caller waits up to 10 seconds for it and then gives up,
        /// returning false.
        /// </summary>
        private readonly SemaphoreSlim _reloadSourceSemaphore;
        /// <summary>
        /// Taken with a zero timeout in GetFullStateResponseAsync. A fetch that overlaps another
        /// one therefore returns null at once instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim _serverSyncSemaphore = new SemaphoreSlim(1);
        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Only Facebook and Instagram have entries. Indexing with any other network type throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly IReadOnlyDictionary<NetworkType, Func<Task>> AskForNativeApp;
        /// <summary>
        /// Same keys as AskForNativeApp. PostAsync indexes it by the selected account's type, so
        /// any other type throws there.
        /// </summary>
        private readonly IReadOnlyDictionary<NetworkType, Func<ManualPostViewModel, Task>> DisplayPostingAlert;
        /// <summary>
        /// The section most recently used for a refresh. It is replaced on every server fetch and
        /// set to null by the Guid overload of Initialize. It is also edited in place when a post
        /// is marked posted or removed, so later refreshes from the cache reflect those local
        /// changes.
        /// </summary>
        private PostsResponseSectionModel _cachedManualPostsData;
        /// <summary>
        /// Read by both timer callbacks on every tick. Clearing it stops the timers at their next
        /// tick, not immediately.
        /// </summary>
        private volatile bool _isTimerEnabled;
        private readonly ISettingsAdapter _settingsAdapter;

        public IConfigurationProvider ConfigurationProvider => _configurationProvider;

        /// <summary>
        /// Filters out non-post cells such as the history label, so code that walks Posts only ever
        /// sees real posts.
        /// </summary>
        private IEnumerable<ManualPostViewModel> Posts => ItemsSource.OfType<ManualPostViewModel>();

        public override bool IsBusy
        {
            get
            {
                return base.IsBusy;
            }
            set
            {
                // ErrorText reads IsBusy, so both derived properties are re-raised whenever the
                // busy state changes.
                base.IsBusy = value;
                RaisePropertiesChanged(nameof(ErrorText), nameof(HasError));
            }
        }

        /// <summary>
        /// Checks run in priority order. An unauthenticated user gets that message even while
        /// loading or with items present. An empty list shows the loading text while busy and the
        /// pull-to-refresh hint otherwise. Any cell at all, including the history label, yields the
        /// empty string.
        /// </summary>
        public string ErrorText
        {
            get
            {
                if (!_userAuthService.IsAuthenticated)
                {
                    return $"You are not authenticated{Environment.NewLine}";
                }

                if (
                    IsBusy &&
                    (ItemsSource == null || !ItemsSource.Any()))
                {
                    return $"Loading...{Environment.NewLine}";
                }
                else if (ItemsSource == null || !ItemsSource.Any())
                {
                    return $"There are no items ready{Environment.NewLine}" +
                        $"to post.{Environment.NewLine}" +
                        $"{Environment.NewLine}" +
                        $"If you believe this to be incorrect,{Environment.NewLine}" +
                        $"pull down to refresh.";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True whenever ErrorText is non-empty, so an unauthenticated user always has an error
        /// shown.
        /// </summary>
        public bool HasError =>
            !string.IsNullOrEmpty(ErrorText);

        public ObservableCollection<IManualPostCellViewModel> ItemsSource
        {
            get { return GetValue<ObservableCollection<IManualPostCellViewModel>>(); }
            set
            {
                // Only replacing the collection raises the two derived properties here. Adding or
                // removing items does not, which is why UpdateUIAsync and CancelAsync raise them
                // explicitly.
                SetValue(value);
                RaisePropertyChanged(nameof(ErrorText));
                RaisePropertyChanged(nameof(HasError));
            }
        }

        public ICommand RefreshCommand { get; }

        public IList<ManualNetworkAccountViewModel> Accounts
        {
            get { return GetValue<IList<ManualNetworkAccountViewModel>>(); }
            set { SetValue(value); }
        }

        private ManualNetworkAccountViewModel _selectedAccount;
        public ManualNetworkAccountViewModel SelectedAccount
        {
            get => _selectedAccount;
            // Change notifications fire only when either side is null or the network differs. A
            // refresh of the cached section, with deletion allowed, starts only when both sides
            // are non-null and the network differs. For example, A to B raises and refreshes; null
            // to A only raises; and a new view model for the same network A does neither.
            set
            {
                var previousAccount = _selectedAccount;
                _selectedAccount = value;
                if (previousAccount == null ||
                    value == null ||
                    previousAccount.NetworkId != value.NetworkId)
                {
                    RaisePropertyChanged(nameof(SelectedAccount));
                    RaisePropertiesChanged(nameof(SelectedAccount), nameof(Title));
                }
                // Skipping the refresh when the previous account was null means the first
                // selection, made during a refresh, does not trigger another refresh.
                if (
                    previousAccount != null &&
                    value != null &&
                    previousAccount.NetworkId != value.NetworkId)
                {
                    RefreshData(_cachedManualPostsData, true);
                }
            }
        }

        /// <summary>
        /// A null selection, or any type other than Instagram or Facebook, falls through to the
        /// generic title.
        /// </summary>
        public string Title
        {
            get
            {
                switch (SelectedAccount?.Type)
                {
                    case NetworkType.Instagram:
                        return "Scheduled Instagram Posts";
                    case NetworkType.Facebook:
                        return "Scheduled Facebook Posts";
                }
                return "Scheduled Manual Posts";
            }
        }

        /// <summary>
        /// Only stores dependencies and builds lookup tables. No data is loaded until one of the
        /// Initialize overloads runs.
        /// </summary>
        public ManualPostsScreenViewModel(
            IApiClient apiClient,
            INetworkSharingService networkSharingService,
            IUserAuthService userAuthService,
            IAnalyticsService analyticsService,
            IAppStoreAdapter appStoreAdapter,
            IAppFeedbackService appFeedbackService,
            IScreenNavigatorService screenNavigatorService,
            ISystemSettingsAdapter systemSettingsAdapter,
            IConfigurationProvider configurationProvider,
            IErrorMessageFactory errorMessageFactory,
            IExtendedUserDialogsAdapter dialogsAdapter,
            ISettingsAdapter settingsAdapter
            )
            : base(dialogsAdapter)
        {
            _apiClient = apiClient;
            _sharingService = networkSharingService;
            _userAuthService = userAuthService;
            _analyticsService = analyticsService;
            _appStoreAdapter = appStoreAdapter;
            _appFeedbackService = appFeedbackService;
            _screenNavigatorService = screenNavigatorService;
            _systemSettingsAdapter = systemSettingsAdapter;
            _configurationProvider = configurationProvider;
            _errorMessageFactory = errorMessageFactory;
            _settingsAdapter = settingsAdapter;
            _listSourceSemaphore = new SemaphoreSlim(1);
            _reloadSourceSemaphore = new SemaphoreSlim(1);

            RefreshCommand = new Command(OnRefreshCommand);

            // Created once here and afterwards only mutated, so bound views keep observing the
            // same collection.
            ItemsSource = new ObservableCollection<IManualPostCellViewModel>();

            // The lambdas capture this instance, so the dialogs always use the adapters that were
            // injected here.
            AskForNativeApp = new Dictionary<NetworkType, Func<Task>>
            {
                { NetworkType.Facebook, () => UserDialogs.AskForFacebookAppAsync(_appStoreAdapter) },
                { NetworkType.Instagram, () => UserDialogs.AskForInstagramAppAsync(_appStoreAdapter) },
            };

            DisplayPostingAlert = new Dictionary<NetworkType, Func<ManualPostViewModel, Task>>
            {
                {
                    NetworkType.Facebook,
                    post => UserDialogs.DisplayFacebookPostingAlert(_settingsAdapter, post)
                },
                {
                    NetworkType.Instagram,
                    post => UserDialogs.DisplayInstagramPostingAlert(_settingsAdapter, post)
                },
            };
        }

        /// <summary>
        /// Stores the given section and starts a background refresh with deletion allowed. It
        /// returns before that refresh finishes, so ItemsSource may still hold the old list when
        /// the caller gets the instance.
        /// </summary>
        public static ManualPostsScreenViewModel Initialize(
            PostsResponseSectionModel manualPostData)
        {
            // Singleton instance is used because there are cases when we need to refresh data
            // later on and having the dependencies handy is easier
            var instance = ViewModelLocator.ManualPostsScreenViewModel;
            instance._cachedManualPostsData = manualPostData;
            instance.RefreshData(instance._cachedManualPostsData, true);

            return instance;
        }

        /// <summary>
        /// Clears the cache so nothing uses a stale section, then starts a full fetch without
        /// awaiting it. Until the fetch completes, SelectAccount refreshes against a null cache and
        /// changes nothing.
        /// </summary>
        public static ManualPostsScreenViewModel Initialize(
            Guid startingNetworkId)
        {
            var instance = ViewModelLocator.ManualPostsScreenViewModel;
            instance._cachedManualPostsData = null;
            instance.StartInitialRefreshAsync(startingNetworkId).DiscardTask();
            return instance;
        }

        /// <summary>
        /// Shows the busy state while the full response is fetched on a background thread. If the
        /// fetch returns data, the method refreshes toward the requested network with deletion
        /// allowed. Only the Instagram section of the full response is cached and displayed, both
        /// here and in RefreshDataAsync.
        /// </summary>
        private async Task StartInitialRefreshAsync(
            Guid startingNetworkId)
        {
            IsBusy = true;

            await Task.Run(async () =>
            {
                _logger.Debug("StartInitialRefreshAsync started");
                var fullManualResponse = await GetFullStateResponseAsync();
                if (fullManualResponse != null)
                {
                    _cachedManualPostsData = fullManualResponse.Instagram;
                    await RefreshDataAsync(_cachedManualPostsData, true, startingNetworkId);
                }
                else
                {
                    _logger.Warn("StartInitialRefreshAsync failed for an initial NetworkId, response is null");
                }

                _logger.Debug("StartInitialRefreshAsync completed");
            });

            IsBusy = false;
        }

        public void Handle_OnAppearing()
        {
            _logger.Debug("Handle_OnAppearing");

            _analyticsService.OpenManualPostsScreen();
        }

        public void Handle_OnDisappearing()
        {
            _logger.Debug("Handle_OnDisappearing");
        }

        /// <summary>
        /// Guarded by the flag so repeated calls do not stack extra timers. The first timer updates
        /// every post every 61 seconds; the second refetches from the server every 131 seconds.
        /// </summary>
        public void EnableTimers()
        {
            _logger.Debug("EnableTimers");
            if (_isTimerEnabled)
            {
                _logger.Debug("Timers Already Enabled");
                return;
            }

            _isTimerEnabled = true;

            // Returning the flag keeps the timer repeating while it is enabled. The first false
            // return ends that timer for good.
            Device.StartTimer(TimeSpan.FromSeconds(61), () =>
            {
                if (_isTimerEnabled)
                {
                    foreach (var next in Posts)
                    {
                        next?.Update();
                    }
                }

                return _isTimerEnabled;
            });

            Device.StartTimer(TimeSpan.FromSeconds(131), () =>
            {
                if (_isTimerEnabled)
                {
                    // The refetch runs in the background so the tick returns at once. If a fetch
                    // is already running, the server semaphore makes this one return null and no
                    // refresh follows.
                    Task.Run(async () =>
                    {
                        await RefreshDataAsync();
                    });
                }

                return _isTimerEnabled;
            });
            _logger.Debug("Timers Enabled");

        }

        /// <summary>
        /// Only clears the flag. Running timers notice it at their next tick and stop repeating.
        /// </summary>
        public void DisableTimers()
        {
            _logger.Debug("DisableTimers");
            if (!_isTimerEnabled)
            {
                _logger.Debug("Timers Already Disabled");
                return;
            }

            _isTimerEnabled = false;
            _logger.Debug("Timers Disabled");
        }

        #region Refresh

        /// <summary>
        /// Pull-to-refresh handler. IsBusy is set and cleared around the full refetch, from inside
        /// the background task.
        /// </summary>
        private void OnRefreshCommand()
        {
            _logger.Debug("OnRefreshCommand was invoked");
            Task.Run(async () =>
            {
                IsBusy = true;
                await RefreshDataAsync();
                IsBusy = false;
            });
        }

        /// <summary>
        /// Fetches the full state and caches its Instagram section. It then refreshes without
        /// deletion, so posts the server no longer returns stay in the list. A null fetch, whether
        /// the semaphore was busy or the response was not OK, leaves both the cache and the list
        /// untouched.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            var fullManualResponse = await GetFullStateResponseAsync();
            if (fullManualResponse != null)
            {
                _cachedManualPostsData = fullManualResponse.Instagram;
                await RefreshDataAsync(_cachedManualPostsData, false);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper: the refresh's success flag is discarded.
        /// </summary>
        private void RefreshData(
            PostsResponseSectionModel manualPostsData,
            bool allowDeletion)
        {
            Task.Run(async () =>
            {
                return await RefreshDataAsync(manualPostsData, allowDeletion);
            });
        }

        /// <summary>
        /// Same as the overload above, but steers the refresh toward a preferred network.
        /// </summary>
        private void RefreshData(
            PostsResponseSectionModel manualPostsData,
            bool allowDeletion,
            Guid preferableStartingNetworkId)
        {
            Task.Run(async () =>
            {
                return await RefreshDataAsync(manualPostsData, allowDeletion, preferableStartingNetworkId);
            });
        }

        /// <summary>
        /// Builds post and account view models for one network and schedules the UI merge. The
        /// network is chosen in this order: the preferred id if the section contains it, then the
        /// current selection, then FindNetworkIdToDisplay. With allowDeletion true, existing posts
        /// that the server no longer returns are removed and obsolete images are deleted. It
        /// returns whether the target network had any posts.
        /// </summary>
        private async Task<bool> RefreshDataAsync(PostsResponseSectionModel manualPostsData, bool allowDeletion, Guid preferableManualNetworkId = default(Guid))
        {
            _logger.Debug("RefreshDataAsync was invoked");

            var reloadSemaphoreLockObtained = false;
            try
            {
                reloadSemaphoreLockObtained = await _reloadSourceSemaphore.WaitAsync(10000);

                // Timed out after 10 seconds while another refresh held the lock; nothing is
                // changed.
                if (!reloadSemaphoreLockObtained)
                {
                    _logger.Debug("Data is already being refreshed. Terminating early.");
                    return false;
                }

                _logger.Debug("Obtained ReloadSourceSemaphore lock");

                // Both collections are required, because the later steps read posts and networks
                // without further null checks.
                if (manualPostsData?.Posts == null ||
                    manualPostsData?.Networks == null)
                {
                    _logger.Warn("manualPostsData is null, can't continue");
                    return false;
                }
                // Deletion is allowed from Initialize, account switches and SelectAccount. It is
                // not allowed from the timers, pull-to-refresh or after a successful post.
                if (allowDeletion)
                {
                    await _sharingService.DeleteObsoleteImagesAsync(manualPostsData, OperationToken);
                }

                Guid targetNetworkId;
                if (preferableManualNetworkId != Guid.Empty &&
                    manualPostsData.Networks.Any(next => next.Id == preferableManualNetworkId))
                {
                    targetNetworkId = preferableManualNetworkId;
                    _logger.Debug($"Account with preferable network ID will be used: {targetNetworkId}");
                }
                else if (SelectedAccount?.NetworkId != null)
                {
                    targetNetworkId = SelectedAccount.NetworkId;
                    _logger.Debug($"Previously selected account will be used: {targetNetworkId}");
                }
                else
                {
                    targetNetworkId = FindNetworkIdToDisplay(manualPostsData);
                }

                // An empty id means no network could be chosen, so there is nothing to display.
                if (targetNetworkId == Guid.Empty)
                {
                    _logger.Warn("RefreshDataAsync: \"targetNetworkId\" still is default (unknown) (no data received?), won't continue");
                    return false;
                }

                var postsFromServer = CreatePostsViewModels(manualPostsData.Posts, targetNetworkId);
                var accounts = CreateAccountViewModels(manualPostsData, preferableManualNetworkId);

                // Existing view models that the server still returns get its data copied in now.
                // Without allowDeletion, ones it no longer returns are left untouched and stay
                // listed.
                var existingPosts = Posts.ToList();
                var existingPostsToRemove = new List<ManualPostViewModel>();
                foreach (var post in existingPosts)
                {
                    var stillAvailablePost = postsFromServer.FirstOrDefault(p => p.Id == post.Id);
                    if (allowDeletion && stillAvailablePost == null)
                    {
                        existingPostsToRemove.Add(post);
                    }
                    else if (stillAvailablePost != null)
                    {
                        stillAvailablePost.CopyTo(post);
                    }
                }

                // Reflects only whether the target network had posts, not the outcome of the UI
                // merge, which runs later.
                var dataWasObtained = postsFromServer.Any();

                // The merge is queued on the main thread and not awaited. The refresh lock is
                // released before the merge runs, so overlapping merges are kept apart by the list
                // semaphore instead.
                Device.BeginInvokeOnMainThread(() => 
                    UpdateUIAsync(accounts, postsFromServer, existingPostsToRemove, targetNetworkId).DiscardTask());
                _logger.Debug($"RefreshDataAsync finished. Result={dataWasObtained}");
                return dataWasObtained;
            }
            catch (Exception ex)
            {
                // Any failure, including one from image deletion, is logged and reported as false.
                // The finally block still releases the lock.
                _logger.Warn("Exception in RefreshDataAsync", ex);
                return false;
            }
            finally
            {
                if (reloadSemaphoreLockObtained)
                {
                    _reloadSourceSemaphore.Release();
                    _logger.Debug("Released ReloadSourceSemaphore lock");
                }
            }
        }

        /// <summary>
        /// Keeps only posts that include the target network and wraps each one in a view model.
        /// Each command closes over its own view model and calls back into this instance. The
        /// cancel-downloading command acts on the screen-wide operation token, not on a single
        /// post.
        /// </summary>
        public IList<ManualPostViewModel> CreatePostsViewModels(
            IEnumerable<PostJsoModel> posts,
            Guid targetNetworkId)
        {
            return posts
                .Where(p => p.HasNetworkId(targetNetworkId))
                .Select(p =>
                {
                    var vm = new ManualPostViewModel(p, targetNetworkId);
                    vm.PostCommand = new Command(async () =>
                    {
                        await PostAsync(vm);
                    });
                    vm.DoNotPostCommand = new Command<ManualPostCancellationType>(async param =>
                    {
                        await CancelAsync(vm, param);
                    });
                    vm.SnoozeCommand = new Command(async () =>
                    {
                        await SnoozeAsync(vm);
                    });
                    vm.CancelDownloadingCommand = new Command(() =>
                    {
                        CancelCurrentOperation();
                    });
                    return vm;
                })
                .ToList();
        }

        /// <summary>
        /// The highest non-empty tier wins: overdue unposted posts, then future unposted posts,
        /// then fully posted ones. Within a tier, the post whose time is closest to now is chosen.
        /// Its first unposted network is used, or its first network for a historic post. For
        /// example, at 12:00 with overdue posts at 11:50 and 09:00, the 11:50 post wins (10 minutes
        /// versus 180). It returns Guid.Empty when nothing qualifies.
        /// </summary>
        public Guid FindNetworkIdToDisplay(PostsResponseSectionModel manualPostsData)
        {
            Guid? targetNetworkId = null;
            var utcNow = DateTime.UtcNow;

            _logger.Debug("Looking for a NetworkId to display..");
            // 1st - find account with not-posted *overdue* post
            // 2nd - find account with not-posted scheduled *future* posts
            // 3rd - find at least an account and show posted
            if (manualPostsData.HasOverduePosts)
            {
                targetNetworkId = manualPostsData.Posts
                    .Where(p => !p.IsAllNetworksPosted)
                    .Where(p => p.DateTimeUtc < utcNow)
                    .OrderBy(p => Math.Abs((p.DateTimeUtc - utcNow).TotalMinutes))
                    .FirstOrDefault()?.Networks
                    ?.FirstOrDefault(n => !n.IsPosted)?.NetworkId;

                _logger.Debug($"Account with overdue post(s) will be used: {targetNetworkId}");
            }
            else if (manualPostsData.HasFuturePosts)
            {
                targetNetworkId = manualPostsData.Posts
                    .Where(p => !p.IsAllNetworksPosted)
                    .Where(p => p.DateTimeUtc >= utcNow)
                    .OrderBy(p => Math.Abs((p.DateTimeUtc - utcNow).TotalMinutes))
                    .FirstOrDefault()?.Networks
                    ?.FirstOrDefault(n => !n.IsPosted)?.NetworkId;

                _logger.Debug($"Account with future post(s) will be used: {targetNetworkId}");
            }
            else if (manualPostsData.HasHistoricPosts)
            {
                targetNetworkId = manualPostsData.Posts
                    .Where(p => p.IsAllNetworksPosted)
                    .OrderBy(p => Math.Abs((p.DateTimeUtc - utcNow).TotalMinutes))
                    .FirstOrDefault()?.Networks
                    ?.FirstOrDefault()?.NetworkId;

                _logger.Debug($"Account with historic post(s) will be used: {targetNetworkId}");
            }
            else
            {
                _logger.Warn("Cannot found appropriate NetworkId (no posts?)");
            }

            // A null id from any branch, such as a chosen post with no qualifying network, becomes
            // Guid.Empty.
            return targetNetworkId.GetValueOrDefault();
        }

        /// <summary>
        /// Lists valid networks that are the requested id, the current selection, or referenced by
        /// at least one post, sorted by account name. It returns an empty list when the data or its
        /// networks are null. Posts is read without a null check, which RefreshDataAsync already
        /// guarantees.
        /// </summary>
        private IList<ManualNetworkAccountViewModel> CreateAccountViewModels(
            PostsResponseSectionModel data,
            Guid manualNetworkId)
        {
            if (data != null && data.Networks != null)
            {
                return data.Networks
                    .Where(n => n.IsValid)
                    .Where(n =>
                        n.Id == manualNetworkId
                        || n.Id == SelectedAccount?.NetworkId
                        || data.Posts.Any(p => p.HasNetworkId(n.Id)))
                    .Select(n => ManualNetworkAccountViewModel.From(n, data.Posts))
                    .OrderBy(vm => vm.AccountName)
                    .ToList();
            }
            else
            {
                return new List<ManualNetworkAccountViewModel>(0);
            }
        }

        /// <summary>
        /// Runs on the main thread. It replaces the account list and selection, removes posts
        /// queued for deletion and merges the server posts into their sorted positions. Finally it
        /// adds or removes the history label. A post whose posted state is unchanged is updated in
        /// place; one whose state changed is removed and reinserted, because posted and unposted
        /// posts sort into different sections.
        /// </summary>
        private async Task UpdateUIAsync(
            IList<ManualNetworkAccountViewModel> accounts,
            IEnumerable<ManualPostViewModel> postsFromServer,
            IEnumerable<ManualPostViewModel> existingPostsToRemove,
            Guid? targetNetworkId)
        {
            var hasLock = false;
            try
            {
                await _listSourceSemaphore.WaitAsync();
                _logger.Debug("Update UI listSourceSemaphore Lock Obtained");
                hasLock = true;

                var shouldAddLabelHistory = false;

                Accounts = accounts;
                // If no account matches the target network, the selection becomes null.
                SetSelectedAccount(Accounts.FirstOrDefault(acc =>
                {
                    if (targetNetworkId == null)
                    {
                        return false;
                    }
                    return acc.NetworkId == targetNetworkId;
                }));

                foreach (var removeItem in existingPostsToRemove ?? Enumerable.Empty<ManualPostViewModel>())
                {
                    ItemsSource.Remove(removeItem);
                }

                // Recorded before any inserts, so an existing history label is never duplicated.
                shouldAddLabelHistory = !ItemsSource.Any(item => item.CellType == ManualPostCellType.LabelHistory);

                foreach (var postToInsert in postsFromServer ?? Enumerable.Empty<ManualPostViewModel>())
                {
                    var existingVM = Posts.FirstOrDefault(pvm => pvm.Id == postToInsert.Id);
                    if (existingVM != null)
                    {
                        if (existingVM.IsPosted == postToInsert.IsPosted)
                        {
                            postToInsert.CopyTo(existingVM);
                            continue;
                        }
                        else
                        {
                            ItemsSource.Remove(existingVM);
                        }
                    }
                    // See FindAppropriatePositionForNewItem: unposted posts are sorted by
                    // ascending date, posted ones by descending date below them.
                    var position = FindAppropriatePositionForNewItem(postToInsert);
                    ItemsSource.Insert(position, postToInsert);
                }

                var hasPosted = Posts.Any(p => p.IsPosted);

                // The label goes directly above the first posted post. Since posted posts are
                // inserted after unposted ones, it separates the two sections.
                if (shouldAddLabelHistory && hasPosted)
                {
                    var labelHistory = new ManualPostSimpleViewModel(ManualPostCellType.LabelHistory);

                    var firstPosted = Posts.FirstOrDefault(p => p.IsPosted);
                    var position = ItemsSource.IndexOf(firstPosted);
                    if (position != -1)
                    {
                        ItemsSource.Insert(position, labelHistory);
                    }
                    else
                    {
                        ItemsSource.Add(labelHistory);
                    }
                }
                else if (!hasPosted)
                {
                    var labelHistoryToRemove = ItemsSource.FirstOrDefault(item => item.CellType == ManualPostCellType.LabelHistory);
                    if (labelHistoryToRemove != null)
                        ItemsSource.Remove(labelHistoryToRemove);
                }
                _logger.Debug("Update UI Logic Completed");

                // Inserts and removals do not raise these derived properties, so they are raised
                // here once the merge is complete.
                RaisePropertyChanged(nameof(ErrorText));
                RaisePropertyChanged(nameof(HasError));
                _logger.Debug("Update UI Logic Property Changed Events Raised");
            }
            finally
            {
                if (hasLock)
                {
                    _listSourceSemaphore.Release();
                    _logger.Debug("Update UI listSourceSemaphore Lock Released");
                }
            }
        }

        /// <summary>
        /// Returns an index into ItemsSource, where the history label also counts. An unposted post
        /// goes before the first unposted post scheduled at or after it. For example, with 10:00
        /// and 12:00 listed, 11:00 lands before 12:00. If none is later, it goes just after the
        /// last unposted post, or at index 0 when there are none, since IndexOf(null) is -1. A
        /// posted post goes before the first posted post scheduled at or before it, otherwise at
        /// the end.
        /// </summary>
        private int FindAppropriatePositionForNewItem(
            ManualPostViewModel newPost)
        {
            int? position = null;

            if (newPost.IsPosted)
            {
                foreach (var item in Posts)
                {
                    if (item.IsPosted && newPost.ScheduledDate >= item.ScheduledDate)
                    {
                        position = ItemsSource.IndexOf(item);
                        break;
                    }
                }
                if (!position.HasValue)
                {
                    position = ItemsSource.Count;
                }
            }
            else
            {
                foreach (var item in Posts)
                {
                    if (!item.IsPosted && newPost.ScheduledDate <= item.ScheduledDate)
                    {
                        position = ItemsSource.IndexOf(item);
                        break;
                    }
                }
                if (!position.HasValue)
                {
                    var lastNotPosted = Posts.LastOrDefault(p => !p.IsPosted);
                    position = ItemsSource.IndexOf(lastNotPosted) + 1;
                }
            }

            return position.Value;
        }

        /// <summary>
        /// Changes nothing when the id is empty, when no account is selected, or when the id
        /// already matches. Otherwise it goes through the property setter, which starts a refresh.
        /// If no account has that id, the selection becomes null.
        /// </summary>
        private void SetSelectedAccount(Guid networkId)
        {
            if (networkId != Guid.Empty &&
                SelectedAccount != null &&
                SelectedAccount.NetworkId != networkId)
            {
                SelectedAccount = Accounts.FirstOrDefault(account => account.NetworkId == networkId);
            }
        }

        /// <summary>
        /// With no current selection it uses the setter, which raises notifications but does not
        /// refresh. Otherwise it writes the field directly and raises by hand. This way a selection
        /// set during a refresh does not start another refresh.
        /// </summary>
        private void SetSelectedAccount(ManualNetworkAccountViewModel value)
        {
            if (SelectedAccount == null)
            {
                SelectedAccount = value;
            }
            else
            {
                _selectedAccount = value;
                RaisePropertiesChanged(nameof(SelectedAccount), nameof(Title));
            }
        }

        #endregion

        /// <summary>
        /// Returns null without waiting when another fetch holds the lock, or when the response is
        /// not OK. An exception from the API client propagates after the lock is released. The
        /// request is made with no cancellation token.
        /// </summary>
        private async Task<ManualPostsResponseModel> GetFullStateResponseAsync()
        {
            ManualPostsResponseModel result;
            if (!_serverSyncSemaphore.Wait(0))
            {
                _logger.Debug("Did not obtain ServerSyncSemaphore Lock as it was already obtained.");
                result = null;
            }
            else
            {
                _logger.Debug("Obtained ServerSyncSempahore Lock.");

                try
                {
                    _logger.Debug("Perform a sync operation with server");
                    var response = await _apiClient.GetManualPostsAsync(default(CancellationToken));
                    if (response.IsOk)
                    {
                        result = response.Data;
                    }
                    else
                    {
                        result = null;
                    }
                }
                finally
                {
                    _serverSyncSemaphore.Release();
                }
            }

            return result;
        }

        /// <summary>
        /// Entry point for other screens. An empty id is ignored. Otherwise the cached section is
        /// refreshed with deletion allowed, preferring that network if the section contains it.
        /// </summary>
        public void SelectAccount(Guid networkId)
        {
            _logger.Debug($"NetworkId {networkId} was requested from outside");
            if (networkId != Guid.Empty)
            {
                RefreshData(_cachedManualPostsData, true, networkId);
            }
        }

        /// <summary>
        /// Routes download progress to the post that owns the resource. Progress for resources that
        /// no listed post owns is dropped.
        /// </summary>
        public void OnImageDownloading(ResourceDownloadingOperationArgs args)
        {
            var postVM = Posts.FirstOrDefault(next => next.HasImage(args.ResourceGuid));
            if (postVM == null)
            {
                return;
            }

            postVM.SetImageDownloadingProgress(args);
        }

        /// <summary>
        /// The network type comes from the selected account rather than the post, so every caller
        /// first checks that SelectedAccount is non-null.
        /// </summary>
        private ManualNetworkSharingData GetSharingData(ManualPostViewModel postVM) =>
            new ManualNetworkSharingData(postVM.Id, postVM.NetworkId, SelectedAccount.Type, postVM.Caption, postVM.Url, postVM.Images);

        /// <summary>
        /// Checks permissions, shows the network's posting alert, then shares in a loop that the
        /// error dialogs can repeat. Missing permission, or a post with an empty id, stops the
        /// method before anything is shared.
        /// </summary>
        private async Task PostAsync(
            ManualPostViewModel postVM)
        {
            _logger.Debug($"PostAsync was invoked; Id = {postVM.Id}");

            if (SelectedAccount == null)
            {
                _logger.Error($"PostAsync was invoked, but {nameof(SelectedAccount)} is null");
                return;
            }

            var sharingData = GetSharingData(postVM);

            if (!(await AskForPostingPermissionsAsync(sharingData)))
            {
                _logger.Warn($"No permission, cannot continue");
                return;
            }


            await DisplayPostingAlert[sharingData.NetworkType].Invoke(postVM);

            if (postVM.Id == default(Guid))
            {
                _logger.Error("PostAsync; id is the default Guid value");
                return;
            }

            bool needRetry = false;
            
            // The busy flags are raised while the share call runs. A successful share always takes
            // at least one second in total; for example, a 300 ms share waits a further 700 ms. If
            // the post was not yet posted, its network entry in the cache is marked posted. The
            // cached section is then refreshed without deletion, which moves the post into the
            // posted section.
            async Task<NetworkSharingResult> SharePostAsync()
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                postVM.IsBusy = postVM.IsPostingInvoked = true;
                var result = await _sharingService.SharePostAsync(sharingData, OperationToken);
                postVM.IsBusy = postVM.IsPostingInvoked = false;
                stopWatch.Stop();

                if (result.Shared)
                {
                    if (stopWatch.ElapsedMilliseconds < 1000)
                    {
                        // wait for 1 second to make sure image replacement is complete
                        await Task.Delay(TimeSpan.FromMilliseconds(1000 - stopWatch.ElapsedMilliseconds));
                    }
                    _logger.Info("Manual post was made successfully");
                    if (!postVM.IsPosted)
                    {
                        var post = _cachedManualPostsData?.Posts?.FirstOrDefault(p => p.Id == postVM.Id);
                        var acc = post?.Networks?.FirstOrDefault(nt => nt.NetworkId == postVM.NetworkId);
                        if (post != null && acc != null)
                        {
                            acc.IsPosted = true;
                        }
                        RefreshData(_cachedManualPostsData, false);
                    }
                }
                return result;
            }
            // Retries only when an error dialog returns true. A missing native app offers the
            // store and stops. A cancellation that LastOperationCancelled confirms stops silently.
            // Any other failure shows the error alert.
            do
            {
                try
                {
                    var shareResult = await SharePostAsync();

                    if (!shareResult.HasTargetApp)
                    {
                        _logger.Warn("INetworkShargingService could not post the image: native app is not installed");

                        await AskForNativeApp[SelectedAccount.Type]();
                        needRetry = false;

                    }
                    else if (shareResult.Error != null)
                    {
                        _logger.Warn("INetworkShargingService could not post the image");

                        needRetry = await UserDialogs.DisplayPostingErrorAlert(_appFeedbackService, _settingsAdapter, shareResult.Error);
                    }
                    else
                    {
                        needRetry = false;
                    }
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && LastOperationCancelled)
                    {
                        _logger.Debug("Sharing a Manual Post was cancelled", ex);
                        needRetry = false; // don't repeat
                    }
                    else
                    {
                        _logger.Error("Cannot share a Manual Post", ex);
                        needRetry = await UserDialogs.DisplayPostingErrorAlert(_appFeedbackService, _settingsAdapter, _errorMessageFactory.GetErrorMessage(ex));
                    }
                }
                finally
                {
                    // Reset here as well, because an exception from the share call skips the reset
                    // inside SharePostAsync.
                    postVM.IsBusy = postVM.IsPostingInvoked = false;
                }
            }
            while (needRetry == true);

            _logger.Debug("PostAsync finished");
        }

        /// <summary>
        /// Builds the set to cancel from the mode and asks for confirmation first. The index
        /// advances only on success, or past a post with an empty id. After a failure the error
        /// dialog decides: true retries the same post, false abandons the rest. Afterwards it
        /// switches account or closes the screen if the list is empty.
        /// </summary>
        private async Task CancelAsync(
            ManualPostViewModel postVM,
            ManualPostCancellationType mode)
        {
            _logger.Debug($"CancelAsync was invoked; Id = {postVM.Id}; mode = {mode}");

            if (SelectedAccount == null)
            {
                _logger.Error($"CancelAsync was invoked, but {nameof(SelectedAccount)} is null");
                return;
            }

            IList<ManualPostViewModel> toBeCancelled;
            switch (mode)
            {
                case ManualPostCancellationType.Single:
                    toBeCancelled = new[] { postVM };
                    break;
                case ManualPostCancellationType.AllAbove:
                    // The bulk modes take their posts from ItemsSource relative to postVM.
                    toBeCancelled = ItemsSource.GetAllAbove(postVM);
                    break;
                case ManualPostCancellationType.AllBelow:
                    toBeCancelled = ItemsSource.GetAllBelow(postVM);
                    break;
                default:
                    // An unknown mode throws out of the command handler.
                    throw new NotSupportedException($"{mode} is not supported");
            }

            if (!toBeCancelled.Any())
            {
                _logger.Error($"CancelAsync was invoked, but there are not items to be cancelled");
                return;
            }

            _logger.Debug($"Cancelling {toBeCancelled.Count} item(s)...");
            if (!(await UserDialogs.ConfirmBulkDoNotPost(toBeCancelled)))
            {
                return;
            }

            for (int i = 0; i < toBeCancelled.Count;)
            {
                var next = toBeCancelled[i];

                if (next.Id == default(Guid))
                {
                    _logger.Error("CancelAsync; id is the default Guid value");
                    i++;
                    continue;
                }

                bool cancelResult = false;

                try
                {
                    next.IsBusy = true;
                    cancelResult = await _sharingService.CancelPostAsync(GetSharingData(next), OperationToken);
                }
                catch (OperationCanceledException ex)
                {
                    _logger.Debug("Cancelling a Manual Post was cancelled", ex);
                }
                catch (Exception ex)
                {
                    _logger.Error("Cannot cancel a Manual Post", ex);
                }
                finally
                {
                    next.IsBusy = false;
                }

                // A cancelled operation or an exception leaves cancelResult false, so it also
                // reaches the error dialog.
                if (cancelResult)
                {
                    SetPostRemoved(next);
                    i++;
                }
                else if(!await UserDialogs.DisplayCancellingErrorAlert(_appFeedbackService, _settingsAdapter, next))
                {
                    break;
                }
            }

            // SetPostRemoved edits ItemsSource directly, which does not raise these properties.
            RaisePropertyChanged(nameof(Accounts));
            RaisePropertyChanged(nameof(HasError));
            RaisePropertyChanged(nameof(ErrorText));

            SwitchAccountOrCloseIfNeeded();

            _logger.Debug($"CancelAsync finished");
        }

        /// <summary>
        /// Asks the sharing service for a new time. A null result leaves the post as it is.
        /// Cancellation and other failures are logged and swallowed.
        /// </summary>
        private async Task SnoozeAsync(
            ManualPostViewModel postVM)
        {
            _logger.Debug($"SnoozeAsync was invoked; Id = {postVM.Id}");

            if (SelectedAccount == null)
            {
                _logger.Error($"SnoozeAsync was invoked, but {nameof(SelectedAccount)} is null");
                return;
            }

            try
            {

                if (postVM.Id == default(Guid))
                {
                    _logger.Error("SnoozeAsync; id is the default Guid value");
                    return;
                }

                var result = await _sharingService.SnoozePostAsync(GetSharingData(postVM), OperationToken);
                if (result.HasValue)
                {
                    postVM.SetNewDateTime(result.Value);

                    // Removed before searching for its new position, so the post cannot match its
                    // own old entry.
                    ItemsSource.Remove(postVM);

                    var position = FindAppropriatePositionForNewItem(postVM);
                    ItemsSource.Insert(position, postVM);
                }
            }
            catch (OperationCanceledException ex)
            {
                _logger.Debug("Snoozing a Manual Post was cancelled", ex);
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot snooze a Manual Post", ex);
            }

            _logger.Debug($"SnoozeAsync finished");
        }

        /// <summary>
        /// Removes the post from both the list and the cached section, so later refreshes from the
        /// cache do not bring it back.
        /// </summary>
        private void SetPostRemoved(ManualPostViewModel postVM)
        {
            ItemsSource.Remove(postVM);

            var cachedData = _cachedManualPostsData;
            if(cachedData.Posts == null)
            {
                return;
            }
            var post = cachedData.Posts.FirstOrDefault(next => next.Id == postVM.Id);
            if (post != null)
            {
                cachedData.Posts.Remove(post);
            }
        }

        /// <summary>
        /// Any remaining cell, the history label included, keeps the current account shown.
        /// Otherwise it picks another network from the cache; if none is found, it closes the
        /// screen without awaiting the navigation.
        /// </summary>
        private void SwitchAccountOrCloseIfNeeded()
        {
            _logger.Debug("SwitchAccountOrCloseIfNeeded");
            if (ItemsSource.Any())
            {
                _logger.Debug("SwitchAccountOrCloseIfNeeded: there are more posts in the current network, ignoring");
                return;
            }

            var toBeSelectedNetworkId = FindNetworkIdToDisplay(_cachedManualPostsData);
            if (toBeSelectedNetworkId != default(Guid))
            {
                _logger.Debug("SwitchAccountOrCloseIfNeeded: found another network with posts, switching to it");
                SetSelectedAccount(toBeSelectedNetworkId);
            }
            else
            {
                _logger.Debug("SwitchAccountOrCloseIfNeeded: no more accounts with posts were found, closing the screen");
                _screenNavigatorService.CloseAsync(this);
            }
        }

        /// <summary>
        /// Returns false whenever permission was not obtained. On Android the alert is queued on
        /// the main thread without being awaited, so this method returns before the user answers.
        /// On other platforms the alert is awaited first.
        /// </summary>
        private async Task<bool> AskForPostingPermissionsAsync(
            ManualNetworkSharingData sharingData)
        {
            var canShare = await _sharingService.AskForSharingPermissionsAsync(sharingData);
            if (!canShare.Obtained)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAskForPermissionAlertAsync(canShare);
                    });
                }
                else
                {
                    await DisplayAskForPermissionAlertAsync(canShare);   
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// The returned answer is compared with the OK button's text. Only that answer opens the
        /// app's system settings.
        /// </summary>
        private async Task DisplayAskForPermissionAlertAsync(SharingPermissionResult result)
        {
            var message = string.Join(Environment.NewLine, new[] { result.ErrorMessage, "Please allow these permissions in the Permission Settings" });
            var answer = await UserDialogs.ConfirmAsync(new Models.Dialogs.ExtendedConfirmConfig
            {
                Title = "No permissions",
                Message = message,
                OkText = "Open Permission Settings",
                CancelText = "Cancel"
            });
            if (answer == "Open Permission Settings")
            {
                _systemSettingsAdapter.OpenAppSettings();
            }
        }
    }
}
