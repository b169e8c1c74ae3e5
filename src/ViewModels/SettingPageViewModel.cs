/*
 * Edits three stored settings, the update interval, the theme and night mode, through
 * Application.Current.Properties. OnNavigatedTo fills the picker lists and turns stored values
 * into picker indexes, writing defaults of 15 minutes and a ["normal"] theme list when keys are
 * missing. SaveProperties turns the indexes back into values and persists them. SaveCommand and
 * leaving the page both call SaveProperties, so changes are saved even without the command.
 * SaveProperties indexes Themes and minuteValues, so it relies on OnNavigatedTo having filled
 * them.
 */
using FollowerMonitor.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FollowerMonitor.ViewModels
{
    /// <summary>
    /// Settings screen; Minutes and minuteValues are parallel lists, so index i of the picker maps
    /// to minuteValues[i] (index 5 is "20 minutes" and 20).
    /// </summary>
    public class SettingPageViewModel : ViewModelBase
    {
        #region Properties

        List<string> themes;
        public List<string> Themes
        {
            get => themes;
            set => SetProperty(ref themes, value);
        }

        /// <summary>
        /// Set once in the constructor; values are in minutes, so the last entry, 60, pairs with "1
        /// hour".
        /// </summary>
        List<int> minuteValues;

        List<string> minutes;
        public List<string> Minutes
        {
            get => minutes;
            set => SetProperty(ref minutes, value);
        }

        /// <summary>
        /// An index into Themes, not a theme name; SaveProperties turns it back into the name.
        /// </summary>
        int selectedTheme;
        public int SelectedTheme
        {
            get => selectedTheme;
            set => SetProperty(ref selectedTheme, value);
        }

        int selectedMinute;
        public int SelectedMinute
        {
            get => selectedMinute;
            set => SetProperty(ref selectedMinute, value);
        }

        bool isNightMode;
        public bool IsNightMode
        {
            get => isNightMode;
            set => SetProperty(ref isNightMode, value);
        }

        #endregion

        #region Commands
        public Command SaveCommand { get; set; }
        #endregion

        #region Variables
        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;
        protected readonly IFirebaseService firebaseService;

        #endregion

        #region Constructor
        public SettingPageViewModel(INavigationService navigationService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            this.firebaseService = firebaseService;

            // The command and OnNavigatedFrom run the same save.
            SaveCommand = new Command(async () => await SaveProperties());

            minuteValues = new List<int> { 1, 3, 5, 10, 15, 20, 30, 60 };
        }


        #endregion

        /// <summary>
        /// async void because the override must return void; the save starts when navigation away
        /// from this page is reported.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            await SaveProperties();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            Title = "Setting";
            Minutes = new List<string>
            {
                "1 minute",
                "3 minutes",
                "5 minutes",
                "10 minutes",
                "15 minutes",
                "20 minutes",
                "30 minutes",
                "1 hour"
            };

            // Update Minute
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("UpdateInMinutes"))
            {
                // Stored as a boxed int by SaveProperties, so the cast to int matches what this
                // page writes.
                var updateInMinute = (int)Xamarin.Forms.Application.Current.Properties["UpdateInMinutes"];
                // A stored value outside minuteValues gives index -1, which SaveProperties would
                // then use as a list index.
                SelectedMinute = minuteValues.IndexOf(updateInMinute);
            }
            else
            {
                // The default 15 gives index 4; it is also written into Properties, but reaches
                // storage only on a later SavePropertiesAsync.
                SelectedMinute = minuteValues.IndexOf(15);
                Xamarin.Forms.Application.Current.Properties["UpdateInMinutes"] = 15;
            }

            // Themes
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Themes"))
            {
                var jsonThemes = Xamarin.Forms.Application.Current.Properties["Themes"] as string;
                // The list is stored as a JSON string, the same format the purchase and shop pages
                // write.
                Themes = JsonConvert.DeserializeObject<List<string>>(jsonThemes);
            }
            else
            {
                var themes = new List<string> { "normal" };
                Themes = themes;
                // Writes the default list back so other pages reading "Themes" find it.
                Xamarin.Forms.Application.Current.Properties["Themes"] = JsonConvert.SerializeObject(themes);
            }

            // Theme
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Theme"))
            {
                var theme = (string)Xamarin.Forms.Application.Current.Properties["Theme"];
                // The stored theme name is mapped to its position, e.g. "dark" in
                // ["normal","dark"] gives 1.
                SelectedTheme = Themes.IndexOf(theme);
            }
            else
            {
                // Without a stored theme the first entry is chosen, which is "normal" when the
                // default list was just created.
                SelectedTheme = 0;
            }

            // Night Mode
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("NightMode"))
            {
                var nightMode = Xamarin.Forms.Application.Current.Properties["NightMode"] as string;
                // Night mode is stored as text and compared with bool.TrueString ("True"),
                // matching the IsNightMode.ToString() written by SaveProperties.
                IsNightMode = nightMode == bool.TrueString;
            }
            else
            {
                IsNightMode = false;
            }
        }

        public async Task SaveProperties()
        {
            // Maps the picker index back to minutes, e.g. index 7 stores 60.
            Xamarin.Forms.Application.Current.Properties["UpdateInMinutes"] = minuteValues[SelectedMinute];
            // The name, not the index, is stored, and OnNavigatedTo looks it up again in whatever
            // Themes list is stored at that time.
            Xamarin.Forms.Application.Current.Properties["Theme"] = Themes[SelectedTheme];
            Xamarin.Forms.Application.Current.Properties["NightMode"] = IsNightMode.ToString();

            // Persists all three keys, plus any defaults written in OnNavigatedTo.
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
    }
}
