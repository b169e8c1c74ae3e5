/*
 * Shows help for one social media type. OnNavigatedTo reads the "Type" parameter and sets Source
 * to one help image name and URL to a profile address template with an {id} placeholder. Closing
 * goes back with the same Type, so the page returned to knows which type the help was for.
 */
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FollowerMonitor.ViewModels
{
    public class PopupHelpPageViewModel : ViewModelBase
    {
        private ObservableCollection<string> source;
        private string url;
        private string type;

        public ObservableCollection<string> Source
        {
            get => source;
            set => SetProperty(ref source, value);
        }

        public string URL
        {
            get => url;
            set => SetProperty(ref url, value);
        }

        public Command CloseCommand { get; set; }

        public PopupHelpPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(async () => await ExecuteCloseCommand());
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // A Type that matches no case leaves Source and URL as they were, which is null on the
            // first visit.
            type = (string)parameters["Type"];

            // The case labels match the link setting page's action sheet labels, e.g. "Yandex Zen"
            // with its space. Each image name is the label in lower case without spaces, followed
            // by "_help_1".
            switch (type)
            {
                case "YouTube":
                    Source = new ObservableCollection<string> { "youtube_help_1" };
                    URL = "https://www.youtube.com/{id}";
                    break;
                case "Facebook":
                    Source = new ObservableCollection<string> { "facebook_help_1" };
                    URL = "https://www.facebook.com/{id}";
                    break;
                case "Instagram":
                    Source = new ObservableCollection<string> { "instagram_help_1" };
                    URL = "https://www.instagram.com/{id}";
                    break;
                case "Twitter":
                    Source = new ObservableCollection<string> { "twitter_help_1" };
                    URL = "https://www.twitter.com/{id}";
                    break;
                case "Twitch":
                    Source = new ObservableCollection<string> { "twitch_help_1" };
                    // Unlike the others, the Twitch template has "/profile" after the id.
                    URL = "https://www.twitch.com/{id}/profile";
                    break;
                case "Dailymotion":
                    Source = new ObservableCollection<string> { "dailymotion_help_1" };
                    URL = "https://www.dailymotion.com/{id}";
                    break;
                case "Yandex Zen":
                    Source = new ObservableCollection<string> { "yandexzen_help_1" };
                    URL = "https://zen.yandex.ru/{id}";
                    break;
                case "TikTok":
                    Source = new ObservableCollection<string> { "tiktok_help_1" };
                    // The TikTok template puts "@" directly before the id.
                    URL = "https://www.tiktok.com/@{id}";
                    break;
            }
        }

        public async Task ExecuteCloseCommand()
        {
            NavigationParameters parameters = new NavigationParameters();

            // type still holds the value read in OnNavigatedTo, so it is sent back unchanged.
            parameters.Add("Type", type);

            await NavigationService.GoBackAsync(parameters);
        }
    }
}
