/*
 * Drives the feedback and settings pages through their controls as a user would, then checks the
 * dialogs, the stored application properties and what the home page shows afterwards. Send fills
 * the page's only Entry and Editor, runs the Send command and waits for a new dialog, so each
 * assertion reads the dialog that this send produced. The feedback test covers validation first,
 * then a post that succeeds and returns home. The settings test changes the theme, night mode and
 * update interval, leaves with the back button, then restarts the app to see the saved values
 * applied.
 */
using System;
using System.Linq;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using FollowerMonitor.Views;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J7: feedback; J8: settings.</summary>
    public class FeedbackAndSettingTests : AppTest
    {
        private void Send(string email, string feedback)
        {
            Find<Entry>(Current).Text = email;
            Find<Editor>(Current).Text = feedback;
            // The dialog count is taken before the command runs, so the wait ends only when this
            // send adds a dialog, even if an earlier dialog is already present.
            var shown = Phone.Dialogs.Count;
            Find<Button>(Current, b => b.Text == "Send").Command.Execute(null);
            Phone.WaitUntil(() => Phone.Dialogs.Count > shown);
        }

        [Fact]
        public void FeedbackIsCheckedSentAndThanked()
        {
            StartApp();
            TapToolbar("comment");
            Assert.IsType<FeedbackPage>(Current);

            // With both fields empty the comment error is the one shown, so the empty comment is
            // checked before the email format.
            Send("", "");
            Assert.Equal("Error: Comment is empty", LastDialog());
            Send("not-an-email", "Nice app");
            Assert.Equal("Error: Invalid Email Format", LastDialog());
            Assert.IsType<FeedbackPage>(Current);

            WaitForHomeAfter(() => Send("fan@mail.example", "Nice app"));

            Assert.Equal("Successful: Your feedback is sent. Thank you!", LastDialog());
            lock (Web.Feedback)
                Assert.Contains("FollowerCounter|fan@mail.example|Nice app", Web.Feedback);
            Assert.IsType<MainPage>(Current);
        }

        [Fact]
        public void AFailedSendKeepsThePageAndCloseGoesBack()
        {
            StartApp();
            TapToolbar("comment");
            // The reset sits in finally, so a throw inside Send cannot leave the web fake
            // unreachable for later assertions.
            Web.Unreachable = true;
            try
            {
                // The comment is non-empty, so the empty-comment error cannot apply; only the
                // "Error: " prefix of the resulting dialog is checked.
                Send("", "Nice app");
            }
            finally
            {
                Web.Unreachable = false;
            }

            Assert.StartsWith("Error: ", LastDialog());
            Assert.IsType<FeedbackPage>(Current);

            // Running the page's ImageButton command closes the feedback page without sending.
            Find<ImageButton>(Current).Command.Execute(null);
            Assert.IsType<MainPage>(Current);
        }

        [Fact]
        public void SettingsAreShownSavedOnLeavingAndUsedByHome()
        {
            StartApp();
            // Themes is written as a JSON array before settings opens, so the carousel offers a
            // second theme without a purchase.
            Application.Current.Properties["Themes"] = "[\"normal\",\"stone\"]";
            TapToolbar("settings");
            var settings = CurrentModel<SettingPageViewModel>();
            Assert.Equal("Setting", Current.Title);
            var carousel = Find<PanCardView.CarouselView>(Current);
            Assert.Equal(new[] { "normal", "stone" }, carousel.ItemsSource.Cast<string>());
            // The defaults are the first theme, night mode off and a 15 minute interval.
            Assert.Equal((0, false, "15 minutes"), (carousel.SelectedIndex, Find<CheckBox>(Current).IsChecked, Find<Picker>(Current).SelectedItem));

            ((TapGestureRecognizer)Find<PanCardView.Controls.RightArrowControl>(Current).GestureRecognizers[0]).Command.Execute(null);
            Find<CheckBox>(Current).IsChecked = true;
            // Picker index 2 is the choice saved below as 5 in UpdateInMinutes.
            Find<Picker>(Current).SelectedIndex = 2;
            // The right arrow moved the carousel from index 0 to 1, and the view model mirrors
            // that as SelectedTheme.
            Assert.Equal(1, settings.SelectedTheme);

            // The settings are saved only on leaving the page, so they are checked after back has
            // returned home.
            WaitForHomeAfter(() => Stack.SendBackButtonPressed());

            // UpdateInMinutes is stored as an int, Theme as the theme name and NightMode as the
            // string "True".
            Assert.Equal((5, "stone", "True"), ((int)Application.Current.Properties["UpdateInMinutes"], Application.Current.Properties["Theme"], Application.Current.Properties["NightMode"]));
            var row = (Grid)((ViewCell)Find<ListView>(Current).TemplatedItems[0]).View;
            // Digit image addresses now carry the chosen theme as the escaped "stone%2Fstone"
            // prefix.
            Assert.Contains("stone%2Fstone", ((UriImageSource)row.Children.OfType<Image>().First().Source).Uri.ToString());

            // Restarting reads the saved properties: the 5 minute interval shows up as a timer,
            // and night mode gives the landscape carousel white text on a #333333 background.
            StartApp();
            Assert.Contains(TimeSpan.FromMinutes(5), Phone.Timers);
            Current.Layout(new Rectangle(0, 0, 400, 800));
            Current.Layout(new Rectangle(0, 0, 800, 400));
            Assert.Equal(Color.White, Find<Label>(Find<CarouselViewControl>(Current)).TextColor);
            Assert.Equal(Color.FromHex("#333333"), ((ContentPage)Current).Content.BackgroundColor);
        }
    }
}
