/*
 * Backs the start screen: it offers commands to log in, sign up or email support, and exposes five
 * fixed intro slides plus a template selector for a carousel. Collaborators arrive through the
 * constructor. Each command, the slide list and the selector are built on first read and then
 * cached in their backing fields, so every later read returns the same instance. Sign-up chooses
 * its first screen from the reported operating system name. Init only clears the app badge count,
 * and no other member depends on it having run.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    public class IntroScreenViewModel : ViewModelBase
    {
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IBadgeAdapter _badgeAdapter;
        private readonly IAppFeedbackService _appFeedbackService;
        /// <summary>
        /// Backing fields for the commands; each stays null until its property is first read, then
        /// holds the one instance for the model's lifetime.
        /// </summary>
        private ICommand _loginCommand;
        private ICommand _signUpCommand;
        private ICommand _contactSupportCommand;
        /// <summary>
        /// Null until CarouselItems is first read.
        /// </summary>
        private ObservableCollection<IntroSlideViewModel> _carouselItems;
        private DataTemplate _carouselTemplateSelector;

        /// <summary>
        /// Exposed publicly, and also read by SignUpCommand to choose the sign-up route.
        /// </summary>
        public IDeviceInfoAdapter DeviceInfoAdapter { get; }

        /// <summary>
        /// Stores the dependencies as given, with no null checks; dialogsAdapter is passed only to
        /// the base class.
        /// </summary>
        public IntroScreenViewModel(
            IScreenNavigatorService screenNavigatorService,
            IBadgeAdapter badgeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogsAdapter dialogsAdapter,
            IAppFeedbackService appFeedbackService)
            : base(dialogsAdapter)
        {
            _screenNavigatorService = screenNavigatorService;
            _badgeAdapter = badgeAdapter;
            DeviceInfoAdapter = deviceInfoAdapter;
            _appFeedbackService = appFeedbackService;
        }

        /// <summary>
        /// The ?? assignment builds the Command once, so repeated reads give the same object.
        /// </summary>
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new Command(() =>
        {
            _screenNavigatorService.NavigateAsync<LoginScreen>();
        }));

        public ICommand SignUpCommand => _signUpCommand ?? (_signUpCommand = new Command(() =>
        {
            // Exact, case-sensitive comparison: any other name, or "iOS" in a different casing,
            // takes the PriceDisclosureScreen branch.
            if (DeviceInfoAdapter.OSInfo.Name == "iOS")
            {
                _screenNavigatorService.NavigateAsync<CreateAccountScreen>();
            }
            else
            {
                _screenNavigatorService.NavigateAsync<PriceDisclosureScreen>();
            }
        }));

        /// <summary>
        /// Sending the email is left entirely to the feedback service.
        /// </summary>
        public ICommand ContactSupportCommand => _contactSupportCommand ?? (_contactSupportCommand = new Command(() =>
        {
            _appFeedbackService.SendSupportEmail();
        }));

        /// <summary>
        /// The five slides are created once and cached. Environment.NewLine splits each caption
        /// into fixed lines, and each ImageDescription text gives that slide's position, such as
        /// "Page 2 of 5" for the second.
        /// </summary>
        public ObservableCollection<IntroSlideViewModel> CarouselItems => _carouselItems
                                     ?? (_carouselItems = new ObservableCollection<IntroSlideViewModel>
                                     {
                                         new IntroSlideViewModel
                                         {
                                             Label = "Social Media Marketing." + Environment.NewLine + "Simplified.",
                                             ImageSource = "icon_large.png",
                                             ImageDescription = "Page 1 of 5"
                                         },
                                         new IntroSlideViewModel
                                         {
                                             Label = "Unlimited posts to your" + Environment.NewLine + "Facebook parties, groups," + Environment.NewLine + "and business pages.",
                                             ImageSource = "img_intro_screen2.png",
                                             ImageDescription = "Page 2 of 5"
                                         },
                                         new IntroSlideViewModel
                                         {
                                             Label = "Capture and save images" + Environment.NewLine + "with ease for use" + Environment.NewLine + "with single or multi-" + Environment.NewLine + "photo posts.",
                                             ImageSource = "img_intro_screen3.png",
                                             ImageDescription = "Page 3 of 5"
                                         },
                                         new IntroSlideViewModel
                                         {
                                             Label = "Cross platform posting to" + Environment.NewLine + "Facebook, Twitter, Pinterest," + Environment.NewLine + "Instagram, and LinkedIn.",
                                             ImageSource = "img_intro_screen4.png",
                                             ImageDescription = "Page 4 of 5"
                                         },
                                         new IntroSlideViewModel
                                         {
                                             Label = "Create and post" + Environment.NewLine + "multiple Facebook parties" + Environment.NewLine + "in seconds with Batch Post.",
                                             ImageSource = "img_intro_screen5.png",
                                             ImageDescription = "Page 5 of 5"
                                         }
                                     });

        /// <summary>
        /// IntroTemplateSelector is a DataTemplateSelector, which derives from DataTemplate, so it
        /// fits this property type; it is cached like the commands.
        /// </summary>
        public DataTemplate CarouselTemplateSelector => _carouselTemplateSelector
                                                       ?? (_carouselTemplateSelector = new IntroTemplateSelector());

        public void Init()
        {
            // Sets the badge counter to zero each time Init runs.
            _badgeAdapter.Badge = 0;
        }
    }
}
