/*
 * Covers the linked-channel editor, the channel search that adds links and the network help popup.
 * OpenLinks starts the app, optionally writes LinkSettings as JSON with positions in argument
 * order, and opens the editor from the add toolbar item. Menu and ToggleCheckBox act on a row
 * through its context action or its checkbox's tap gesture, and Order prints the list as position,
 * name and "-" for a disabled link, so each step is checked in one string. Search queues the
 * network answer for the next prompt, opens the search page, submits the text and waits until
 * loading ends.
 */
using System.Collections.Generic;
using System.Linq;
using FollowerMonitor.Models;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using FollowerMonitor.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J4: linked channels; J5: search a channel; J6: help.</summary>
    public class LinkSettingTests : AppTest
    {
        private LinkSettingPageViewModel OpenLinks(params (string Icon, string Id, string Name, bool Enabled)[] links)
        {
            StartApp();
            // With no links given, LinkSettings is left as the start produced it.
            if (links.Length > 0)
            {
                Application.Current.Properties["LinkSettings"] = JsonConvert.SerializeObject(links.Select((l, i) => new LinkSetting
                {
                    Item = new SearchItem { SocialMediaIcon = l.Icon, Id = l.Id, Name = l.Name },
                    Enabled = l.Enabled,
                    Position = i
                }));
            }
            // The same "add.png" item opens the editor from home; on the editor it asks which
            // network to search.
            TapToolbar("add.png");
            return CurrentModel<LinkSettingPageViewModel>();
        }

        private Cell Row(int index) => Find<ListView>(Current).TemplatedItems[index];

        private void Menu(int index, string text)
        {
            var item = Row(index).ContextActions.Single(m => m.Text == text);
            // Running the command with the item's own CommandParameter tells it which row was
            // chosen, as a real tap would.
            item.Command.Execute(item.CommandParameter);
        }

        private void ToggleCheckBox(int index)
        {
            // This checkbox is the app's own control and toggles through its first tap gesture.
            var checkBox = Find<Controls.CheckBox>(((ViewCell)Row(index)).View);
            ((TapGestureRecognizer)checkBox.GestureRecognizers[0]).Command.Execute(null);
        }

        private static string Order(LinkSettingPageViewModel links) =>
            string.Join(",", links.LinkSettings.Select(l => $"{l.Position}{l.Item.Name}{(l.Enabled ? "" : "-")}"));

        private SearchChannelPageViewModel Search(string network, string text)
        {
            OpenLinks();
            // The answer is queued before the tap, so the network prompt raised by the tap takes
            // it as the choice.
            Phone.Answers.Enqueue(network);
            TapToolbar("add.png");
            var search = CurrentModel<SearchChannelPageViewModel>();
            var entry = Find<Entry>(Current);
            entry.Text = text;
            entry.SendCompleted();
            Phone.WaitUntil(() => !search.Loading);
            return search;
        }

        [Fact]
        public void LinkedChannelsAreEditedAndSavedOnLeavingAndHomeShowsTheNewSet()
        {
            var links = OpenLinks(("youtube.png", "UCK8sQmJBp8GCxrOtXWBpyEA", "Google", true), ("twitch.png", "12826", "Twitch", true), ("tiktok.png", "tiktok", "TikTok", true));
            Assert.Equal("Social Media", Current.Title);
            Assert.Equal("0Google,1Twitch,2TikTok", Order(links));

            // Move Up on row 1 swaps it with row 0 and renumbers both positions.
            Menu(1, "Move Up");
            Assert.Equal("0Twitch,1Google,2TikTok", Order(links));
            // Delete removes the row and closes the gap in positions.
            Menu(1, "Delete");
            Assert.Equal("0Twitch,1TikTok", Order(links));
            // Unchecking Twitch moves it behind the still-enabled TikTok and marks it disabled.
            ToggleCheckBox(0);
            Assert.Equal("0TikTok,1Twitch-", Order(links));

            WaitForHomeAfter(() => Stack.SendBackButtonPressed());

            // The saved list keeps both links, but home shows only the enabled TikTok.
            var saved = JsonConvert.DeserializeObject<List<LinkSetting>>((string)Application.Current.Properties["LinkSettings"]);
            Assert.Equal(new[] { "TikTok", "Twitch" }, saved.Select(l => l.Item.Name));
            Assert.Equal("TikTok", Assert.Single(Home.Subscriptions).Item.Name);
        }

        [Fact]
        public void MovingAndCheckingKeepEnabledLinksAheadOfDisabledOnes()
        {
            var links = OpenLinks(("youtube.png", "a", "A", true), ("youtube.png", "b", "B", true), ("youtube.png", "c", "C", false), ("youtube.png", "d", "D", false));

            // Move Up on the first disabled row does nothing, since it would pass an enabled link;
            // between two disabled rows it swaps them.
            Menu(2, "Move Up");
            Assert.Equal("0A,1B,2C-,3D-", Order(links));
            Menu(3, "Move Up");
            Assert.Equal("0A,1B,2D-,3C-", Order(links));
            // Unchecking A puts it first among the disabled rows, ahead of D and C.
            ToggleCheckBox(0);
            Assert.Equal("0B,1A-,2D-,3C-", Order(links));
            // Checking C moves it to the end of the enabled block, right after B, and A follows as
            // the first disabled row.
            ToggleCheckBox(3);
            Assert.Equal("0B,1C,2A-,3D-", Order(links));
            // Move Up on row 0 has no row above it and leaves the order unchanged.
            Menu(0, "Move Up");
            Assert.Equal("0B,1C,2A-,3D-", Order(links));
        }

        [Fact]
        public void AddOpensTheSearchOfTheChosenNetworkAndBackChoosesNone()
        {
            OpenLinks();

            // No answer is queued, so the prompt chooses nothing and the editor stays open; its
            // last dialog lists the eight networks.
            TapToolbar("add.png");
            Assert.IsType<LinkSettingPage>(Current);
            Assert.Equal("Social Media: YouTube, Facebook, Instagram, Twitter, Twitch, Dailymotion, Yandex Zen, TikTok", LastDialog());

            Phone.Answers.Enqueue("Twitch");
            TapToolbar("add.png");
            Assert.IsType<SearchChannelPage>(Current);
            // The search page title is the network name, and the placeholder names it as well.
            Assert.Equal(("Twitch", "Search Twitch Channel Name"), (Current.Title, CurrentModel<SearchChannelPageViewModel>().Placeholder));
        }

        [Fact]
        public void ATappedSearchResultIsAppendedEnabledAtTheEnd()
        {
            var search = Search("YouTube", "goo");
            Assert.Equal("Google", Assert.Single(search.SearchItems).Name);

            var list = Find<ListView>(Current);
            // Tapping the result appends it enabled at the end, even though the same channel is
            // already linked.
            list.NotifyRowTapped(0, list.TemplatedItems[0]);

            var links = CurrentModel<LinkSettingPageViewModel>();
            Assert.Equal("0Google,1Google", Order(links));
            Assert.Equal("UCK8sQmJBp8GCxrOtXWBpyEA", links.LinkSettings[1].Item.Id);
        }

        [Fact]
        public void AFailedSearchShowsTheServicesMessage()
        {
            var search = Search("Facebook", "nobody");
            // The service's message is shown with an "Error: " prefix and no results are listed.
            Assert.Equal("Error: Invalid Facebook Id", LastDialog());
            Assert.Empty(search.SearchItems);

            // Null search text still reaches the service and gives the TikTok error.
            Search("TikTok", null);
            Assert.Equal("Error: Invalid TikTok Id", LastDialog());
        }

        [Fact]
        public void HelpShowsTheNetworksImageAndAddressAndCloseGoesBackToTheSearch()
        {
            Search("Yandex Zen", "media/zen");
            // The search page's ImageButton opens the help for the chosen network.
            Find<ImageButton>(Current).Command.Execute(null);

            var help = CurrentModel<PopupHelpPageViewModel>();
            // The help shows the network's address pattern with an {id} placeholder.
            Assert.Equal("https://zen.yandex.ru/{id}", help.URL);
            var image = Find<Image>(Find<PanCardView.CarouselView>(Current).CurrentView);
            Assert.Equal("yandexzen_help_1", ((FileImageSource)image.Source).File);

            // The close button is picked by its command, as the popup can hold more than one
            // ImageButton.
            Find<ImageButton>(Current, b => b.Command == help.CloseCommand).Command.Execute(null);

            Assert.IsType<SearchChannelPage>(Current);
            // After closing, the Yandex Zen search asks for a channel ID rather than a name.
            Assert.Equal("Yandex Zen Channel ID", CurrentModel<SearchChannelPageViewModel>().Placeholder);
        }
    }
}
