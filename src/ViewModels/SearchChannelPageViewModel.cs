/*
 * Searches one social platform for channels or users and returns the chosen result to the previous
 * page. The platform name arrives as the "Type" navigation parameter in OnNavigatedTo, which
 * stores it in type, sets the title and picks a placeholder. ExecuteSearchCommand later switches
 * on the same string to call the matching ISocialMediaService search with SearchKey.
 * ExecuteSelectCommand goes back with the selection under "SelectedItem", and ExecuteHelpCommand
 * opens "PopupHelpPage" with the same type. The commands rely on OnNavigatedTo having set type
 * first.
 */
using FollowerMonitor.Models;
using FollowerMonitor.Services;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FollowerMonitor.ViewModels
{
    public class SearchChannelPageViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The platform name from navigation; both switches match it against the same eight literal
        /// strings, so a new platform has to be added to both.
        /// </summary>
        string type;

        string searchKey;
        /// <summary>
        /// Passed unchanged to whichever search method the current type selects.
        /// </summary>
        public string SearchKey
        {
            get => searchKey;
            set => SetProperty(ref searchKey, value);
        }

        string placeholder;
        public string Placeholder
        {
            get => placeholder;
            set => SetProperty(ref placeholder, value);
        }

        ObservableCollection<SearchItem> searchItems;
        public ObservableCollection<SearchItem> SearchItems
        {
            get => searchItems;
            set => SetProperty(ref searchItems, value);
        }

        SearchItem selectedSearchItem;
        /// <summary>
        /// Whatever item is selected when SelectCommand runs is what gets sent back.
        /// </summary>
        public SearchItem SelectedSearchItem
        {
            get => selectedSearchItem;
            set => SetProperty(ref selectedSearchItem, value);
        }

        bool loading;
        /// <summary>
        /// True from the start of a search until it finishes, whether it succeeds or fails.
        /// </summary>
        public bool Loading
        {
            get => loading;
            set => SetProperty(ref loading, value);
        }

        #endregion

        #region Commands

        public Command SearchCommand { get; set; }
        public Command SelectCommand { get; set; }
        public Command HelpCommand { get; set; }

        #endregion

        #region Variables

        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;

        #endregion

        #region Constructor

        public SearchChannelPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            ISocialMediaService socialMediaService)
            : base(navigationService)
        {
            this.socialMediaService = socialMediaService;
            this.pageDialogService = pageDialogService;

            // Each command wraps an async method as an Action, so Execute returns before the
            // awaited work ends.
            SearchCommand = new Command(async () => await ExecuteSearchCommand());
            SelectCommand = new Command(async () => await ExecuteSelectCommand());
            HelpCommand = new Command(async () => await ExecuteHelpCommand());

            // Starts empty so the view has a list to bind before any search; ExecuteSearchCommand
            // clears it and then replaces it.
            SearchItems = new ObservableCollection<SearchItem>();
        }


        #endregion

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Cast to string; the value names the platform, e.g. "Twitter".
            type = (string)parameters["Type"];

            // The title shows the platform name exactly as passed.
            Title = type;

            switch (type)
            {
                case "YouTube":
                    Placeholder = "Search YouTube Channel Name";
                    break;
                case "Facebook":
                    Placeholder = "Search Facebook Page Id";
                    break;
                case "Instagram":
                    Placeholder = "Search Instagram User Name";
                    break;
                case "Twitter":
                    Placeholder = "Search Twitter User Id (e.g. @twitter)";
                    break;
                case "Twitch":
                    Placeholder = "Search Twitch Channel Name";
                    break;
                case "Dailymotion":
                    Placeholder = "Search Dailymotion User Name";
                    break;
                case "Yandex Zen":
                    Placeholder = "Yandex Zen Channel ID";
                    break;
                case "TikTok":
                    Placeholder = "TikTok User ID";
                    break;
                // An unknown type leaves Placeholder unchanged.
                default:
                    break;
            }
        }

        public async Task ExecuteSearchCommand()
        {
            Loading = true;
            // Clearing first empties the visible results while the request runs, so a failed
            // search shows no earlier results.
            SearchItems.Clear();

            try
            {
                // Starts as an empty list so an unknown type yields an empty result rather than
                // null.
                var searchItems = new List<SearchItem>();

                switch (type)
                {
                    case "YouTube":
                        // Each case awaits a different service call; each returns a
                        // List<SearchItem> that replaces the local list.
                        searchItems = await socialMediaService.SearchYouTubeChannels(SearchKey);
                        break;
                    case "Facebook":
                        searchItems = await socialMediaService.SearchFacebookPages(SearchKey);
                        break;
                    case "Instagram":
                        searchItems = await socialMediaService.SearchInstagramUsers(SearchKey);
                        break;
                    case "Twitter":
                        searchItems = await socialMediaService.SearchTwitterUsers(SearchKey);
                        break;
                    case "Twitch":
                        searchItems = await socialMediaService.SearchTwitchChannels(SearchKey);
                        break;
                    case "Dailymotion":
                        searchItems = await socialMediaService.SearchDailymotionUsers(SearchKey);
                        break;
                    case "Yandex Zen":
                        searchItems = await socialMediaService.SearchYandexZenAuthor(SearchKey);
                        break;
                    case "TikTok":
                        searchItems = await socialMediaService.SearchTikTokUsers(SearchKey);
                        break;
                    default:
                        break;
                }

                // A new collection is assigned instead of adding items, so SetProperty raises one
                // change notification for the whole result.
                SearchItems = new ObservableCollection<SearchItem>(searchItems);
            }
            catch (Exception ex)
            {
                // Any exception from the service is shown as an alert with its message, and
                // SearchItems stays empty from the Clear above.
                await pageDialogService.DisplayAlertAsync("Error", ex.Message, "Back");
            }

            // Reached after both a successful search and the error alert, so the loading state
            // ends on both paths.
            Loading = false;
        }

        public async Task ExecuteSelectCommand()
        {
            var navigationParameters = new NavigationParameters();
            // GoBackAsync hands "SelectedItem" to the previous page's navigation handler.
            navigationParameters.Add("SelectedItem", SelectedSearchItem);
            await NavigationService.GoBackAsync(navigationParameters);
        }

        public async Task ExecuteHelpCommand()
        {
            var navigationParameters = new NavigationParameters();
            // The help page gets the same platform name under "Type" that this page received.
            navigationParameters.Add("Type", type);
            await NavigationService.NavigateAsync("PopupHelpPage",
                                                  navigationParameters);
        }
    }
}
