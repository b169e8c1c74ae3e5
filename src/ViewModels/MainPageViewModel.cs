/*
 * Drives the home page, which lists follower counts for each enabled linked channel and pages
 * through them. Refresh reads the "LinkSettings" JSON property, adding a default YouTube entry
 * when it is absent. It asks the social media service for each enabled channel's count in turn,
 * falls back to a cached count on failure, and publishes the results sorted by Position. Two
 * Device timers started in the constructor refresh every UpdateInMinutes minutes and advance
 * SelectedIndex every 5 seconds, until Destroy sets destroyed. OnNavigatedTo first drops outdated
 * Instagram entries and then refreshes; the refresh command adds a rate limit and an interstitial
 * ad for users without the "Purchased" Ads value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using Newtonsoft.Json;
using FollowerMonitor.Models;
using FollowerMonitor.Services;
using Prism.Services;
using MarcTron.Plugin;

namespace FollowerMonitor.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        private ObservableCollection<Subscription> subscriptions;
        private bool isRefreshing;
        private DateTime lastRefreshDateTime;
        private string errorMessage;

        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;
        protected readonly IFirebaseService firebaseService;

        private int selectedIndex;

        public ObservableCollection<Subscription> Subscriptions
        {
            get => subscriptions;
            set => SetProperty(ref subscriptions, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { SetProperty(ref isRefreshing, value); }
        }

        public DateTime LastRefreshDateTime
        {
            get => lastRefreshDateTime;
            set { SetProperty(ref lastRefreshDateTime, value); }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set { SetProperty(ref errorMessage, value); }
        }
        public Command SettingCommand { get; set; }

        public Command LinkSettingCommand { get; set; }
        public Command ShopCommand { get; set; }
        public Command RefreshCommand { get; set; }
        public Command CommentCommand { get; set; }
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { base.SetProperty(ref selectedIndex, value); }
        }

        /// <summary>
        /// refreshCount counts manual refreshes made within 300 seconds of the last completed one.
        /// hasOldInstagram keeps the Instagram warning across refreshes, because Refresh clears
        /// ErrorMessage. Both timers read destroyed.
        /// </summary>
        int refreshCount;
        bool hasOldInstagram;
        bool destroyed;

        public MainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, ISocialMediaService socialMediaService, IFirebaseService firebaseService)
                : base(navigationService)
        {
            Subscriptions = new ObservableCollection<Subscription>();
            this.socialMediaService = socialMediaService;
            this.pageDialogService = pageDialogService;
            this.firebaseService = firebaseService;
            SettingCommand = new Command(async () => await ExecuteSettingCommand());
            LinkSettingCommand = new Command(async () => await ExecuteLinkSettingCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            ShopCommand = new Command(async () => await ExecuteShopCommand());
            CommentCommand = new Command(async () => await ExecuteCommentCommand());

            ErrorMessage = string.Empty;
            SelectedIndex = 0;

            // The interval is read only once, here. The stored value must be a boxed int, and a
            // later change to UpdateInMinutes affects only a new instance.
            int updateTimer = 15; //set 15 mins when first time run

            if (Application.Current.Properties.ContainsKey("UpdateInMinutes"))
            {
                updateTimer = (int)Application.Current.Properties["UpdateInMinutes"];
            }

            //Timer to update subscriber count
            Device.StartTimer(new TimeSpan(0, updateTimer, 0), () =>
            {
                // Both timers end once the page is destroyed.
                if (destroyed)
                    return false;
                // The refresh is started on the main thread without awaiting; returning true keeps
                // the timer repeating.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Refresh();
                });
                return true;
            });

            //Timer to change page
            Device.StartTimer(new TimeSpan(0, 0, 5), () =>
            {
                if (destroyed)
                    return false;
                // SelectedIndex cycles through 0..Count-1 and wraps around, so with 3
                // subscriptions it goes 0, 1, 2, 0. An empty or null list leaves it unchanged.
                if (Subscriptions != null &&
                    Subscriptions.Count > 0)
                {
                    if (SelectedIndex < Subscriptions.Count - 1)
                    {
                        SelectedIndex++;
                    }
                    else
                    {
                        SelectedIndex = 0;
                    }
                }
                return true;
            });

        }

        public override void Destroy()
        {
            // Each timer sees this flag on its next tick and returns false, which stops it. A
            // refresh that has already started is not cancelled.
            destroyed = true;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            Title = "Home";

            // Setting this before the first Refresh also starts the 300-second window that
            // ExecuteRefreshCommand checks.
            LastRefreshDateTime = DateTime.Now;

            // This is awaited first so that Refresh reads a list with the outdated Instagram
            // entries already removed.
            await RemoveOldInstagramRecord();

            await Refresh();
        }
        


        /// <summary>
        /// check old Instagram setting & remove it and alert user
        /// </summary>
        /// <returns>The old instagram record.</returns>
        private async Task RemoveOldInstagramRecord()
        {
            if (Application.Current.Properties.ContainsKey("LinkSettings"))
            {
                //check flag to make sure no reloop every time onappear
                bool removed = false;
                // Once the stored RemovedInstagram flag exists, the scan below is skipped and
                // hasOldInstagram is cleared. The warning therefore lasts only until the next
                // OnNavigatedTo.
                if (Application.Current.Properties.ContainsKey("RemovedInstagram"))
                {
                    removed = (bool)Application.Current.Properties["RemovedInstagram"];
                    hasOldInstagram = false;
                }

                if (removed == false)
                {
                    List<LinkSetting> links = JsonConvert.DeserializeObject<List<LinkSetting>>(Application.Current.Properties["LinkSettings"] as string);

                    foreach (var link in links.ToList())
                    {
                        // An Instagram entry whose Id equals its Name is the kind removed here.
                        // Looping over a copy allows links to be edited inside the loop.
                        if (link.Item.SocialMediaIcon == "instagram.png" && link.Item.Id == link.Item.Name)
                        {
                            links.Remove(link);
                            hasOldInstagram = true;
                            ErrorMessage = "Existing Instagram linkage is no longer available.\nPlease add this linkage again";
                        }
                    }

                    //Only save when has old project to prevent reloop
                    if (hasOldInstagram)
                    {
                        string linkJson = JsonConvert.SerializeObject(links);
                        Application.Current.Properties["LinkSettings"] = linkJson;
                    }
                    // The flag is set even when nothing was removed, so the scan does not run
                    // again once properties are saved.
                    Application.Current.Properties["RemovedInstagram"] = true;
                    await Application.Current.SavePropertiesAsync();

                }
            }
        }

        public async Task ExecuteRefreshCommand()
        {

            // Each manual refresh within 300 seconds of the last completed one adds one, and a
            // longer gap resets the count to 0. Counts 1 to 5 pass, so the sixth rapid pull is
            // refused. A refused pull does not update LastRefreshDateTime, so the count resets
            // once 300 seconds have passed since the last completed refresh.
            if ((DateTime.Now - lastRefreshDateTime).TotalSeconds < 300)
            {
                refreshCount++;
            }
            else
            {
                refreshCount = 0;
            }

            if (refreshCount > 5)
            {
                await pageDialogService.DisplayAlertAsync("Error", "You're refreshing too frequently.\nPlease try again after 5 mins.", "Back");
                // Clears IsRefreshing so the view's refresh indicator stops even though Refresh
                // did not run.
                IsRefreshing = false;
                return;
            }

            bool purchased = false;

            // Ads are skipped only when the "Ads" property holds the exact string "Purchased".
            if (Application.Current.Properties.ContainsKey("Ads") && Application.Current.Properties["Ads"] as string == "Purchased")
            {
                purchased = true;
            }
            if (!purchased)
            {
                // The interstitial is requested before the refresh and shown only if it has loaded
                // by the time the refresh finishes; otherwise this pull shows no ad.
                CrossMTAdmob.Current.LoadInterstitial("ca-app-pub-0000000000000000/0000000000");
                await Refresh();

                if (CrossMTAdmob.Current.IsInterstitialLoaded())
                {
                    CrossMTAdmob.Current.ShowInterstitial();
                }
            }
            else
            {
                await Refresh();
            }
        }

        public async Task Refresh()
        {
            ErrorMessage = string.Empty;
            IsRefreshing = true;
            // The old list is cleared at once so stale counts disappear while new ones load. The
            // results are published later as a new collection.
            Subscriptions.Clear();

            if (hasOldInstagram)
            {
                ErrorMessage = "Existing Instagram linkage is no longer available.\nPlease add this linkage again";
            }

            var sub = new List<Subscription>(); //load empty List

            //add default youtube if linksettings null
            if (!Application.Current.Properties.ContainsKey("LinkSettings"))
            {
                List<LinkSetting> defaultLinks = new List<LinkSetting>();

                var defaultLink = new LinkSetting()
                {
                    Item = new SearchItem()
                    {
                        SocialMediaIcon = "youtube.png",
                        Name = "Google",
                        Description = "Experience the world of Google on our official YouTube channel. Watch videos about our products, technology, company happenings and more. Subscribe to ...",
                        Id = "UCK8sQmJBp8GCxrOtXWBpyEA",
                        PictureUrl = "https://yt3.ggpht.com/-v0soe-ievYE/AAAAAAAAAAI/AAAAAAAAAAA/OixOH_h84Po/s88-c-k-no-mo-rj-c0xffffff/photo.jpg"
                    },
                    Enabled = true,
                    Position = 0
                };


                defaultLinks.Add(defaultLink);

                Application.Current.Properties["LinkSettings"] = JsonConvert.SerializeObject(defaultLinks);
            }


            List<LinkSetting> links = JsonConvert.DeserializeObject<List<LinkSetting>>(Application.Current.Properties["LinkSettings"] as string);

            // count starts as the number of enabled entries and drops by one for each that fails
            // with no cached value. With none enabled, the cleared list stays and refreshing
            // stops.
            int count = links.Where(o => o.Enabled == true).Count();

            if (count == 0)
            {
                IsRefreshing = false;
                LastRefreshDateTime = DateTime.Now;
                return;
            }

            foreach (var l in links)
            {
                if (l.Enabled)
                {
                    int followers = -1;
                    // Channels are fetched one after another in saved order, and the icon file
                    // name selects the service call. An icon not listed here keeps -1 and takes
                    // the failure path below.
                    switch (l.Item.SocialMediaIcon)
                    {
                        case "facebook.png":
                            followers = await socialMediaService.GetFacebookLike(l.Item.Id);
                            break;
                        case "dailymotion.png":
                            followers = await socialMediaService.GetDailymotionSubscriptions(l.Item.Id);
                            break;
                        case "instagram.png":
                            followers = await socialMediaService.GetInstagramSubscriptions(l.Item.Id, l.Item.Name);
                            break;
                        case "youtube.png":
                            followers = await socialMediaService.GetYouTubeSubscriptions(l.Item.Id);
                            break;
                        case "twitter.png":
                            followers = await socialMediaService.GetTwitterSubscriptions(l.Item.Id);
                            break;
                        case "twitch.png":
                            followers = await socialMediaService.GetTwitchSubscriptions(l.Item.Id);
                            break;
                        case "yandexzen.png":
                            followers = await socialMediaService.GetYandexZenSubscribers(l.Item.Id);
                            break;
                        case "tiktok.png":
                            followers = await socialMediaService.GetTikTokFollowers(l.Item.Id);
                            break;
                    }

                    // A negative count means the fetch failed; the last cached value stored under
                    // the channel Id is used if present, else count is lowered because the channel
                    // is not added. The shown name drops the 4-character ".png" suffix, e.g.
                    // "twitch.png" gives "twitch".
                    if (followers < 0)
                    {
                        // Each failure overwrites ErrorMessage, so only the last failing channel
                        // is named.
                        ErrorMessage = "Error: Fail to load <" + l.Item.SocialMediaIcon.Substring(0, l.Item.SocialMediaIcon.Length - 4) + $"> {l.Item.Name}";

                        if (Application.Current.Properties.ContainsKey(l.Item.Id))
                        {
                            followers = (int)Application.Current.Properties[l.Item.Id];
                        }
                        else
                        {
                            count--;
                        }
                    }

                    if (followers >= 0)
                    {
                        sub.Add(new Subscription
                        {
                            Item = l.Item,
                            Position = l.Position,
                            Subscriptions = followers
                        });
                    }


                    // The list is published once every enabled channel is either added or counted
                    // out.
                    if (sub.Count == count)
                    {
                        // Equality is reached only after the last enabled entry, because each
                        // processed entry either raises sub.Count or lowers count. With 3 enabled
                        // and the second failing uncached, the pairs go 1/3, 1/2, 2/2, so the list
                        // is published once.
                        IsRefreshing = false;
                        sub = sub.OrderBy(o => o.Position).ToList();
                        Subscriptions = new ObservableCollection<Subscription>(sub);
                        LastRefreshDateTime = DateTime.Now;
                    }
                }
            }
        }
        /// <summary>
        /// These four commands only push the named page. Edits made on LinkSettingPage are saved
        /// when it is left, and the next OnNavigatedTo here refreshes from them.
        /// </summary>
        public async Task ExecuteSettingCommand()
        {
            await NavigationService.NavigateAsync("SettingPage");
        }

        public async Task ExecuteLinkSettingCommand()
        {
            await NavigationService.NavigateAsync("LinkSettingPage");
        }

        public async Task ExecuteShopCommand()
        {
            await NavigationService.NavigateAsync("ShopPage");
        }

        public async Task ExecuteCommentCommand()
        {
            await NavigationService.NavigateAsync("FeedbackPage");
        }

        public async Task DownloadNumberImage(string theme)
        {
           
            // Passes the theme name unchanged to the Firebase service.
            await firebaseService.DownloadNumberImage(theme);
        }
    }
}
