/*
 * Shows one store item passed in by navigation and buys it, keeping the app's Properties store in
 * step. OnNavigatedTo reads the item from the "SelectedItem" parameter and loads the JSON lists
 * stored under "PurchaseItems" and "Themes". It enables buying only if neither list already holds
 * the item's name, and it fetches number images when the key ProductId+"9" is missing.
 * ExecuteBuyCommand asks firebaseService to make the purchase, merges the item's themes into
 * "Themes", appends the item to the purchaseItems list loaded in OnNavigatedTo and saves both as
 * JSON. Buying therefore relies on OnNavigatedTo having run first.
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
    public class PurchasePageViewModel : ViewModelBase
    {
        #region Properties
        ObservableCollection<string> themes;
        public ObservableCollection<string> Themes
        {
            get => themes;
            set => SetProperty(ref themes, value);
        }

        /// <summary>
        /// Set only from the navigation parameter in OnNavigatedTo; both methods read its Name,
        /// ProductId and Items.
        /// </summary>
        PurchaseItem selectedPurchaseItem;
        public PurchaseItem SelectedPurchaseItem
        {
            get => selectedPurchaseItem;
            set => SetProperty(ref selectedPurchaseItem, value);
        }

        bool isRefreshing;
        /// <summary>
        /// Recomputed on each navigation to this page and set to false after a successful buy.
        /// </summary>
        public bool CanPurchase
        {
            get => canPurchase;
            set => SetProperty(ref canPurchase, value);
        }

        bool canPurchase;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        #endregion

        #region Command

        public Command BuyCommand { get; set; }

        #endregion

        #region Variables
        /// <summary>
        /// Items already bought, as loaded from the "PurchaseItems" property; ExecuteBuyCommand
        /// appends to this list and writes the whole list back.
        /// </summary>
        List<PurchaseItem> purchaseItems;

        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;
        protected readonly IFirebaseService firebaseService;

        #endregion

        #region Constructor
        public PurchasePageViewModel(INavigationService navigationService,
            ISocialMediaService socialMediaService,
            IPageDialogService pageDialogService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            this.socialMediaService = socialMediaService;
            this.pageDialogService = pageDialogService;
            this.firebaseService = firebaseService;

            // The async lambda is passed as an Action, so the command's Execute returns before the
            // purchase finishes.
            BuyCommand = new Command(async () => await ExecuteBuyCommand());
        }


        #endregion

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            Title = "Purchase";
            // The cast expects a PurchaseItem under "SelectedItem", as ShopPageViewModel passes
            // when it navigates here.
            SelectedPurchaseItem = (PurchaseItem)parameters["SelectedItem"];

            // Lists the theme names this item unlocks, taken from its Items.
            Themes = new ObservableCollection<string>(SelectedPurchaseItem.Items);

            // Get Purchase Items
            purchaseItems = new List<PurchaseItem>();
            // With no stored key the list stays empty, so CanPurchase then depends only on the
            // themes check.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PurchaseItems"))
            {
                var jsonPurchaseItems = Xamarin.Forms.Application.Current.Properties["PurchaseItems"] as string;
                purchaseItems = JsonConvert.DeserializeObject<List<PurchaseItem>>(jsonPurchaseItems);
            }

            // Get Current Themes
            var themes = new List<string>();
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Themes"))
            {
                var jsonThemes = Xamarin.Forms.Application.Current.Properties["Themes"] as string;
                themes = JsonConvert.DeserializeObject<List<string>>(jsonThemes);
            }

            // Example: if "Themes" holds ["normal","dark"] and the item is named "dark",
            // CanPurchase is false even when "PurchaseItems" lacks it.
            CanPurchase = (!purchaseItems.Any(o => o.Name == SelectedPurchaseItem.Name) &&
				           !themes.Any(o => o == SelectedPurchaseItem.Name));

			// Downloading images
            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey($"{SelectedPurchaseItem.ProductId}9"))
            {
                // Downloads only when no property named ProductId followed by "9" exists, e.g.
                // product "blue" checks for the key "blue9".
                await firebaseService.DownloadNumberImage(SelectedPurchaseItem.ProductId);
            }
        }

        public async Task ExecuteBuyCommand()
        {
            // IsRefreshing stays true for the whole purchase and is reset on both the failure
            // return and the success path.
            IsRefreshing = true;

            var purchaseJson = JsonConvert.SerializeObject(SelectedPurchaseItem);
            // The item is sent as JSON along with its ProductId; a false result stops here with
            // nothing stored locally.
            var result = await firebaseService.PurchaseItem(SelectedPurchaseItem.ProductId, purchaseJson);

            if (!result)
            {
                IsRefreshing = false;
                return;
            }

            // Themes
            var themes = new List<string>();
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Themes"))
            {
                var jsonThemes = Xamarin.Forms.Application.Current.Properties["Themes"] as string;
                themes = JsonConvert.DeserializeObject<List<string>>(jsonThemes);
            }
            else
            {
                // With no stored list, "normal" is added first, so a first purchase saves "normal"
                // alongside the bought themes.
                themes.Add("normal");
            }

            // Only new names are appended, e.g. stored ["normal","dark"] plus Items
            // ["dark","neon"] gives ["normal","dark","neon"].
            foreach (var item in SelectedPurchaseItem.Items)
                if (!themes.Contains(item))
                    themes.Add(item);

            var json = JsonConvert.SerializeObject(themes);
            Xamarin.Forms.Application.Current.Properties["Themes"] = json;

            // Purchase Items
            purchaseItems.Add(SelectedPurchaseItem);
            // The item is appended to the list loaded in OnNavigatedTo, and the whole list
            // replaces the stored JSON.
            var purchaseItemsJson = JsonConvert.SerializeObject(purchaseItems);
            Xamarin.Forms.Application.Current.Properties["PurchaseItems"] = purchaseItemsJson;
            // One save persists both "Themes" and "PurchaseItems" written above.
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();

            // Download number images
            await firebaseService.DownloadNumberImage(SelectedPurchaseItem.ProductId);


            // CanPurchase and IsRefreshing are reset only after the alert task completes.
            await pageDialogService.DisplayAlertAsync("Thank You!", "You can change the theme in <Setting> Now.\nThank you for supporting us.", "Back");
            CanPurchase = false;
            IsRefreshing = false;
        }
    }
}
