/*
 * Edits the ordered list of linked social media channels, which is stored as JSON under the
 * "LinkSettings" application property that the main page also reads. Each visit reloads the list
 * from that property and, when the search page returns a SelectedItem, appends it as enabled;
 * leaving the page writes the list back. The move-up and toggle commands keep enabled entries
 * ahead of disabled ones. Delete and toggle renumber Position to match list order, and move-up
 * swaps two Positions. Each command then assigns a new collection sorted by Position, so the bound
 * view redraws.
 */
using FollowerMonitor.Models;
using FollowerMonitor.Services;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FollowerMonitor.ViewModels
{
    public class LinkSettingPageViewModel : ViewModelBase
    {
        private ObservableCollection<LinkSetting> linkSettings;
        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;

        public ObservableCollection<LinkSetting> LinkSettings
        {
            get => linkSettings;
            set => SetProperty(ref linkSettings, value);
        }

        public Command SaveCommand { get; set; }
        public Command DeleteCommand { get; set; }
        public Command MoveUpCommand { get; set; }
        public Command ToggledCommand { get; set; }
        public Command AddCommand { get; set; }

        public LinkSettingPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, ISocialMediaService socialMediaService) : base(navigationService)
        {
            this.socialMediaService = socialMediaService;
            this.pageDialogService = pageDialogService;
            SaveCommand = new Command(async () => await SaveProperties());
            DeleteCommand = new Command<object>((o) =>
            {
                ExecuteDeleteCommand(o);
            });
            MoveUpCommand = new Command<object>((o) =>
            {
                ExecuteMoveUpCommand(o);
            });
            ToggledCommand = new Command<object>((o) =>
            {
                ExecuteToggledCommand(o);
            });

            AddCommand = new Command(async () => await ExecuteAddCommand());

            // Starts empty so the commands and the view have a collection before OnNavigatedTo
            // loads the saved one.
            LinkSettings = new ObservableCollection<LinkSetting>();
        }

        /// <summary>
        /// The override returns void, so the save runs as async void and navigation does not wait
        /// for it.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            await SaveProperties();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Title = "Social Media";

            // The saved list replaces whatever is in memory. Edits made before going to the search
            // page survive only because OnNavigatedFrom saved them on the way out.
            if (Application.Current.Properties.ContainsKey("LinkSettings"))
            {
                List<LinkSetting> links = JsonConvert.DeserializeObject<List<LinkSetting>>(Application.Current.Properties["LinkSettings"] as string);
                LinkSettings = new ObservableCollection<LinkSetting>(links);
            }

            // This is set when the user returns from the channel search. The new entry's Position
            // equals the current count, which is the next index after the loaded entries.
            var selectedItem = (SearchItem)parameters["SelectedItem"];
            if (selectedItem != null)
            {
                var link = new LinkSetting
                {
                    Item = selectedItem,
                    Enabled = true,
                    Position = LinkSettings.Count
                };
                LinkSettings.Add(link);

            }


        }

        public async Task SaveProperties()
        {
            // The whole collection is serialized into Properties, and SavePropertiesAsync then
            // writes the properties to storage.
            string linkJson = JsonConvert.SerializeObject(LinkSettings);
            Application.Current.Properties["LinkSettings"] = linkJson;
            await Application.Current.SavePropertiesAsync();
        }


        public async Task ExecuteAddCommand()
        {
            // The cancel button is "Back", so a null or "Back" result means nothing was picked.
            // The chosen label, e.g. "Yandex Zen", is passed unchanged as the Type parameter of
            // the search page.
            string result = await pageDialogService.DisplayActionSheetAsync("Social Media", "Back", null, "YouTube", "Facebook", "Instagram", "Twitter", "Twitch", "Dailymotion", "Yandex Zen", "TikTok");

            if (!string.IsNullOrEmpty(result) && result != "Back")
            {
                INavigationParameters parameters = new NavigationParameters();
                parameters.Add("Type", result);

                await NavigationService.NavigateAsync("SearchChannelPage", parameters);
            }
        }

        public void ExecuteDeleteCommand(object item)
        {
            LinkSetting ls = item as LinkSetting;
            if (ls != null)
            {
                LinkSettings.Remove(ls);
                // Positions are renumbered 0..Count-1 after the removal. Removing the entry at 1
                // from positions 0, 1, 2 leaves 0, 1. Reassigning the property makes the view pick
                // up the new order.
                for (int i = 0; i < LinkSettings.Count; i++)
                {
                    LinkSettings[i].Position = i;
                }
                LinkSettings = new ObservableCollection<LinkSetting>(LinkSettings.OrderBy(o => o.Position).ToList());
            }
        }

        public void ExecuteMoveUpCommand(object item)
        {
            LinkSetting ls = item as LinkSetting;
            if (ls != null)
            {
                // The entry above is found by Position rather than list index, so Positions must
                // stay unique. The swap happens only when both entries have the same Enabled
                // state, so the boundary between enabled and disabled entries never moves. The
                // entry at Position 0 has nothing above it and stays put.
                var above = LinkSettings.SingleOrDefault(o => o.Position == ls.Position - 1);
                if (above != null && ls.Enabled == above.Enabled) // just need to handle move item up
                {
                    above.Position = ls.Position;
                    ls.Position = ls.Position - 1;
                    LinkSettings = new ObservableCollection<LinkSetting>(LinkSettings.OrderBy(o => o.Position).ToList());
                }
            }
        }

        /// <summary>
        /// Returns true when the list is not a single run of enabled entries followed by a single
        /// run of disabled ones. For [on, off, on], the first off switches the expected state to
        /// off and the next on returns true. [on, on, off, off] returns false, and so does an empty
        /// list.
        /// </summary>
        private bool NeedArrange()
        {
            bool expectedCheck = true;

            foreach (var o in LinkSettings)
            {
                if (o.Enabled == expectedCheck)
                    continue;

                if (expectedCheck == true)
                    expectedCheck = false;
                else
                    return true;

            }
            return false;
        }

        public void ExecuteToggledCommand(object control)
        {

            // The toggled entry's Enabled value is read below as the state it now has. Nothing
            // moves while the on-then-off order still holds.
            if (NeedArrange())
            {
                StackLayout sl = control as StackLayout;

                if (sl != null)
                {
                    // The command parameter is the row's StackLayout, and the toggled entry is its
                    // BindingContext.
                    var ls = sl.BindingContext as LinkSetting;
                    if (ls != null)
                    {
                        // The entry is taken out first so it can be put back at the boundary: last
                        // among enabled entries if it was switched on, first among disabled ones
                        // if switched off. For example, [A on, B on, C off] with A switched off
                        // becomes [B, A, C] with Positions 0, 1, 2.
                        LinkSettings.Remove(ls);

                        List<LinkSetting> enabledLS = LinkSettings.Where(o => o.Enabled == true).ToList();
                        List<LinkSetting> disabledLS = LinkSettings.Where(o => o.Enabled == false).ToList();


                        // Add and Remove for Arrangement and Re-Arrangement
                        if (ls.Enabled)
                        {   // To Arrange
                            enabledLS.Add(ls);   // return LinkSetting back to the existing list of enabled LinkSetting
                        }
                        else
                        {   // To Re-Arrange
                            disabledLS.Insert(0, ls);
                        }

                        enabledLS.AddRange(disabledLS);


                        //re-position all LinkSettings to ensure sequence correct
                        for (int i = 0; i < enabledLS.Count; i++)
                        {
                            enabledLS[i].Position = i;
                        }


                        LinkSettings = new ObservableCollection<LinkSetting>(enabledLS.OrderBy(o => o.Position).ToList());



                    }
                }
            }
        }
    }
}
