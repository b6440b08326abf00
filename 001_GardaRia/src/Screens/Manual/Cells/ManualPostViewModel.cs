/*
 * Holds the state of one scheduled post cell in a manual posting list, along with a ContentView
 * base that passes image-load events on to it. The constructor copies a post model into bindable
 * properties through SetModel. SetModel picks a cell type (image, link-only or text-only, each
 * posted or pending) and builds the caption spans. The constructor then wires the menu and image
 * commands and calls Update to compute the labels. IsPostingEnabled combines the posting flag,
 * IsBusy and whether the thumbnail loaded. An image error starts a background loop that keeps
 * re-raising the ThumbnailUrl change until a success arrives. Download progress comes in through
 * SetImageDownloadingProgress and is shown as a fraction, a text and a per-image index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Networking;
using DryIoc;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static GardaRia.Screens.Manual.Cells.ManualPostCellType;

namespace GardaRia.Screens.Manual.Cells
{
    public class ManualPostViewModel : ViewModelBase, IManualPostCellViewModel
    {
        #region Commands

        /// <summary>
        /// MenuItems casts these ids to int, and MoreItemSelected casts them back, so the member
        /// order sets the numbers the UI passes back.
        /// </summary>
        private enum MenuId
        {
            PostNow,
            PostAgain,
            DoNotPost,
            Snooze
        }

        public ICommand MoreItemSelected { get; }
        public ICommand ImageErrorCommand { get; }
        public ICommand ImageSuccessCommand { get; }

        #endregion

        readonly MetroLog.ILogger _logger = MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<ManualPostViewModel>();
        /// <summary>
        /// -1 means no image index is shown; both ProgressIndex strings return null for it.
        /// </summary>
        int _progressIndex = -1;
        double _progress;
        string _progressStr;
        bool _isPostingInvoked;
        /// <summary>
        /// Written from continuations that may run off the UI thread after ConfigureAwait(false).
        /// </summary>
        volatile bool _isReloading;

        public Guid Id
        {
            get => GetValue<Guid>();
            set => SetValue(value);
        }

        public string Caption
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public FormattedString FormattedCaption
        {
            get => GetValue<FormattedString>();
            set => SetValue(value);
        }

        public string Url
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ManualPostCellType CellType
        {
            get => GetValue<ManualPostCellType>();
            set => SetValue(value);
        }

        public IReadOnlyList<ImageJsoModel> Images
        {
            get => GetValue<IReadOnlyList<ImageJsoModel>>();
            set
            {
                SetValue(value);
                // HasImages and IsMultiImagePost are computed from Images, so bindings must be
                // told they changed too.
                RaisePropertiesChanged(new[] {nameof(HasImages), nameof(IsMultiImagePost)});
            }
        }

        public string ThumbnailUrl
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public DateTime ScheduledDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value);
        }

        public string ActionText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string DateTimeText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string PostCommandText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string ProgressStr
        {
            get => _progressStr;
            set => SetProperty(ref _progressStr, value);
        }

        public int ProgressIndex
        {
            get => _progressIndex;
            set
            {
                SetProperty(ref _progressIndex, value);
                // Both index strings are derived from this value, so they are re-raised with it.
                RaisePropertiesChanged(new[] {nameof(ProgressIndexStr), nameof(ProgressIndexShortStr)});
            }
        }

        public string ProgressIndexShortStr
        {
            get
            {
                // For example, ProgressIndex 0 with 3 images gives "1 of 3"; posts with one image
                // or none show nothing.
                if (ProgressIndex == -1 || Images == null || Images.Count <= 1)
                    return null;

                return $"{ProgressIndex + 1} of {Images.Count}";
            }
        }

        public string ProgressIndexStr
        {
            get
            {
                if (ProgressIndex == -1 || Images == null || Images.Count <= 1)
                    return null;

                return $"Image {ProgressIndex + 1} of {Images.Count}";
            }
        }

        public bool IsPostingInvoked
        {
            get => _isPostingInvoked;
            set
            {
                // IsPostingEnabled depends on this flag and is raised only when the value really
                // changed.
                if (SetProperty(ref _isPostingInvoked, value))
                {
                    RaisePropertyChanged(nameof(IsPostingEnabled));
                }

                // Progress is reset on every set, even an unchanged one, so starting or ending a
                // post clears earlier progress.
                Progress = 0;

                if (value)
                {
                    ProgressStr = "Downloading 0B";
                    // The index starts at 0 only for multi-image posts, which matches the null
                    // rule in the index strings.
                    ProgressIndex = Images != null && Images.Count > 1 ? 0 : -1;
                }
                else
                {
                    ProgressStr = null;
                    ProgressIndex = -1;
                }

            }
        }

        public override bool IsBusy
        {
            get { return base.IsBusy; }
            set
            {
                // The early return avoids re-raising IsPostingEnabled when nothing changed.
                if (base.IsBusy == value)
                    return;

                base.IsBusy = value;
                RaisePropertyChanged(nameof(IsPostingEnabled));
            }
        }

        /// <summary>
        /// Null until the image reports, false after an error, and true after success or for posts
        /// with no image to wait for.
        /// </summary>
        private bool? ImageWasLoadedSuccessfully
        {
            get => GetValue<bool?>();
            set
            {
                SetValue(value);
                RaisePropertyChanged(nameof(IsPostingEnabled));
            }
        }

        /// <summary>
        /// Null also blocks posting, so an image post cannot be posted until its thumbnail reports
        /// success.
        /// </summary>
        public bool IsPostingEnabled => !IsPostingInvoked && !IsBusy && ImageWasLoadedSuccessfully == true;

        public bool IsPosted
        {
            get => GetValue<bool>();
            set
            {
                SetValue(value);
                // MenuItems switches between "Post again" and "Post Now"/"Do not Post" on this
                // flag, so its binding is refreshed.
                RaisePropertyChanged(nameof(MenuItems));
            }
        }

        public bool HasImages => Images != null && Images.Any();

        public bool IsMultiImagePost => Images?.Count > 1;

        public Guid NetworkId { get; set; }

        public ICommand PostCommand { get; set; }

        public ICommand DoNotPostCommand { get; set; }

        public ICommand SnoozeCommand { get; set; }

        public ICommand CancelDownloadingCommand { get; set; }

        /// <summary>
        /// The iterator runs again on each enumeration, so it reflects IsPosted at that moment.
        /// </summary>
        public IEnumerable<Tuple<int, string>> MenuItems
        {
            get
            {
                if (IsPosted)
                {
                    yield return Tuple.Create((int)MenuId.PostAgain, "Post again");
                }
                else
                {
                    yield return Tuple.Create((int)MenuId.PostNow, "Post Now");
                    yield return Tuple.Create((int)MenuId.DoNotPost, "Do not Post");
                }
            }
        }

        public ManualPostViewModel(PostJsoModel model, Guid networkId)
        {
            // SetModel runs before the commands are built, and Update runs last, once
            // ScheduledDate and IsPosted are set.
            SetModel(model, networkId);

            MoreItemSelected = new Command(arg =>
            {
                _logger.Debug($"SelectMoreCommand: {arg}");
                // Menu choices are ignored while busy. PostCommand, DoNotPostCommand and
                // SnoozeCommand are not assigned here and must be set before a menu item is
                // chosen.
                if (IsBusy)
                    return;

                switch ((MenuId) arg)
                {
                    case MenuId.PostNow:
                    case MenuId.PostAgain:
                        PostCommand.Execute(null);
                        break;
                    case MenuId.DoNotPost:
                        DoNotPostCommand.Execute(ManualPostCancellationType.Single);
                        break;
                    case MenuId.Snooze:
                        SnoozeCommand.Execute(null);
                        break;
                }
            });
            ImageErrorCommand = new Command(arg =>
            {
                ImageWasLoadedSuccessfully = false;
                // Uses the exception text when FFImageLoading passes its ErrorEventArgs, and
                // otherwise the argument's own string.
                var errorMsg = arg is FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs errorArgs ? errorArgs.Exception.ToString() : arg?.ToString();
                _logger.Warn($"FFImage failed to load an Post image: {errorMsg}");
                // The reload loop is fire-and-forget: its task is discarded and it logs its own
                // failures.
                ReloadImageInBackgroundAsync().DiscardTask();
            });
            ImageSuccessCommand = new Command(arg =>
            {
                ImageWasLoadedSuccessfully = true;
            });
            Update();
        }

        public bool HasImage(Guid imageId) => Images != null && Images.Any(next => next.Id == imageId);

        public void SetImageDownloadingProgress(ResourceDownloadingOperationArgs args)
        {
            if (Images == null)
                return;

            // The download args supply both the progress fraction and its description.
            Progress = args.CalculateProgress();
            ProgressStr = args.GenerateProgressDescription();

            if (Images.Count > 1)
            {
                // When the resource id is not among this post's images, the index is -1, which
                // hides the index text.
                ProgressIndex = Images.IndexOf(next => next.Id == args.ResourceGuid);
            }
        }

        void SetModel(PostJsoModel model, Guid networkId)
        {
            Id = model.Id;
            Caption = model.Caption;
            Url = model.Url;

            // The thumbnail comes from the first image. Posts without images leave ThumbnailUrl
            // null, which also stops the reload loop.
            if (model.HasImages)
            {
                ThumbnailUrl = model.Images.First().ThumbnailUrl;
                Images = GetCopyOfImages(model.Images);
            }

            // The model time is UTC; all display math compares local time against DateTime.Now.
            ScheduledDate = model.DateTimeUtc.ToLocalTime();
            NetworkId = networkId;
            IsPosted = model.IsPosted(networkId);

            FormattedCaption = new FormattedString();
            if (HasImages)
            {
                // Image posts leave ImageWasLoadedSuccessfully unset, so posting waits for
                // ImageSuccessCommand.
                CellType = IsPosted ? AlreadyPostedImage : PendingPostImage;
                FormattedCaption.Spans.Add(new Span { Text = Caption });
                return;
            }
            
            if (Url != null)
            {
                // Link posts have no image to load, so posting is enabled at once.
                ImageWasLoadedSuccessfully = true;

                CellType = IsPosted ? AlreadyPostedLinkOnly : PendingPostLinkOnly;
                // A 20-point icon glyph from the fontAwesomeSolid resource comes before the URL;
                // the cast expects that resource to be an OnPlatform<string>.
                FormattedCaption.Spans.Add(new Span { Text = "\uf0ac", FontFamily = (OnPlatform<string>)Application.Current.Resources["fontAwesomeSolid"], FontSize = 20 });
                FormattedCaption.Spans.Add(new Span { Text = " " });
                FormattedCaption.Spans.Add(new Span { Text = Url, ForegroundColor = Color.Blue });

                // The caption goes on its own line after the URL, and only when it is present.
                if (Caption != null)
                {
                    FormattedCaption.Spans.Add(new Span { Text = Environment.NewLine });
                    FormattedCaption.Spans.Add(new Span { Text = Caption });
                }
            }
            else
            {
                // Text-only posts likewise have nothing to load, so posting is enabled at once.
                ImageWasLoadedSuccessfully = true;

                CellType = IsPosted ? AlreadyPostedTextOnly : PendingPostTextOnly;
                FormattedCaption.Spans.Add(new Span { Text = "\uf031", FontFamily = (OnPlatform<string>)Application.Current.Resources["fontAwesomeSolid"], FontSize = 20 });
                FormattedCaption.Spans.Add(new Span { Text = " " });
                FormattedCaption.Spans.Add(new Span { Text = Caption });
            }
        }

        async Task ReloadImageInBackgroundAsync()
        {
            // A second call returns at once while a loop is already running.
            if (_isReloading)
                return;
            _logger.Debug("Entered logic to reload image in background");

            try
            {
                var delay = 500;
                _isReloading = true;
                await Task.Delay(delay).ConfigureAwait(false);
                // Re-raising ThumbnailUrl makes the bound image try again. The loop ends when
                // ImageSuccessCommand sets true or the thumbnail is null.
                while (ImageWasLoadedSuccessfully == false && ThumbnailUrl != null)
                {
                    _logger.Debug($"Attempting to reload the thumbnail {ThumbnailUrl}");
                    RaisePropertyChanged(nameof(ThumbnailUrl));
                    await Task.Delay(delay).ConfigureAwait(false);
                    // Math.Max lifts the delay to 3000 after the first retry. The waits are 500
                    // before the loop, then 500, 3000, 3050, 3100 ms and so on, growing by 50 each
                    // pass.
                    delay = Math.Max(3000, delay + 50);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error reloading image in background", e);
            }
            finally
            {
                // Cleared in finally so a later error can start a new loop.
                _isReloading = false;
            }
        }

        internal void SetIsPosted()
        {
            // Update recomputes the button and action text for the posted state.
            IsPosted = true;
            Update();
        }

        internal void SetNewDateTime(DateTime newDateTimeInUtc)
        {
            ScheduledDate = newDateTimeInUtc.ToLocalTime();
            Update();
        }

        internal void CopyTo(ManualPostViewModel item)
        {
            // FormattedCaption is shared by reference while Images are cloned. IsPosted and the
            // image load state are not copied, so the target keeps its own.
            item.Id = Id;
            item.Caption = Caption;
            item.FormattedCaption = FormattedCaption;
            item.Url = Url;
            item.Images = GetCopyOfImages(Images);
            item.ThumbnailUrl = ThumbnailUrl;
            item.ScheduledDate = ScheduledDate;
            item.NetworkId = NetworkId;
            item.CellType = CellType;
            // Recomputes the target's texts from the copied date and images.
            item.Update();
        }

        internal static IReadOnlyList<ImageJsoModel> GetCopyOfImages(IEnumerable<ImageJsoModel> images)
        {
            if (images == null)
                return null;

            // Each image goes through Clone into a new list, wrapped read-only; a null input gives
            // null.
            return images.Select(image => image.Clone()).ToList().AsReadOnly();
        }

        internal void Update()
        {
            DateTimeText = ToDisplayDate(ScheduledDate);

            // A positive difference means the post is scheduled in the future.
            var diff = ScheduledDate.Subtract(DateTime.Now);

            if (IsPosted)
            {
                PostCommandText = (IsMultiImagePost ? "Post Multi Again" : "Post Again").ToUpper();
                ActionText = "Already Posted";
            }
            else if (diff.TotalMinutes < -1)
            {
                PostCommandText = (IsMultiImagePost ? "Post Multi Now" : "Post Now").ToUpper();
                ActionText = "Post Late by " + ToDisplayTime(diff);
            }
            else if (diff.TotalMinutes > 1)
            {
                PostCommandText = (IsMultiImagePost ? "Post Multi Early" : "Post Early").ToUpper();
                ActionText = "Post in " + ToDisplayTime(diff);
            }
            else
            {
                PostCommandText = (IsMultiImagePost ? "Post Multi Now" : "Post Now").ToUpper();
                ActionText = IsMultiImagePost ? "Post Multi Now" : "Post Now";
            }

            // A failed image also restarts the reload loop whenever Update runs.
            if (ImageWasLoadedSuccessfully == false)
            {
                ReloadImageInBackgroundAsync().DiscardTask();
            }
        }

        static string ToDisplayDate(DateTime value)
        {
            var now = DateTime.Now;

            string qualifier = null;

            if (value.Date == now.Date)
            {
                qualifier = "Today";
            }
            else if (value.Date == now.Date.AddDays(1))
            {
                qualifier = "Tomorrow";
            }
            else if (value.Date == now.Date.AddDays(-1))
            {
                qualifier = "Yesterday";
            }
            else
            {
                // Other dates use the current culture here, unlike the invariant time part below.
                qualifier = value.ToString("yyyy MMMMM dd");
            }

            // For example, today at 3:05 PM gives "TODAY | 3:05 PM".
            return string.Format(CultureInfo.InvariantCulture, "{0} | {1:h:mm tt}", qualifier, value).ToUpper();
        }

        static string ToDisplayTime(TimeSpan value)
        {
            // The largest whole unit wins and is truncated: 1 day 23 hours gives "1 day", and 90
            // minutes gives "1 hour". Math.Abs lets late and early times share this code.
            var days = (int) Math.Abs(value.TotalDays);
            if (days != 0)
                return $"{days} day{(days > 1 ? "s" : string.Empty)}";

            var hours = (int) Math.Abs(value.TotalHours);
            if (hours != 0)
                return $"{hours} hour{(hours > 1 ? "s" : string.Empty)}";

            var mins = (int) Math.Abs(value.TotalMinutes);

            // Under one minute gives "Now", though Update only calls this when more than a minute
            // apart.
            if (mins == 0)
                return $"Now";

            return $"{mins} min{(mins > 1 ? "s" : string.Empty)}";
        }
    }

    public class ManualPostViewBase : ContentView
    {
        /// <summary>
        /// Resolved from App.Container on first access and cached afterwards.
        /// </summary>
        private Adapters.IDeviceInfoAdapter _deviceInfoAdapter;

        /// <summary>
        /// A null BindingContext gives null, so the handlers below do nothing.
        /// </summary>
        protected ManualPostViewModel ViewModel => (ManualPostViewModel) BindingContext;

        protected Adapters.IDeviceInfoAdapter DeviceInfoAdapter =>
            _deviceInfoAdapter ?? (_deviceInfoAdapter = App.Container.Resolve<Adapters.IDeviceInfoAdapter>());

        /// <summary>
        /// Forwards FFImageLoading results so the view model can enable posting or start retrying.
        /// </summary>
        protected void OnImageSuccess(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            ViewModel?.ImageSuccessCommand.Execute(e);
        }

        protected void OnImageError(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            ViewModel?.ImageErrorCommand.Execute(e);
        }
    }
}
