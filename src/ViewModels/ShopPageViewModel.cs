/*
 * Lists store items from firebaseService, handles the no-ads product apart from theme products,
 * and restores earlier purchases. OnNavigatedTo splits the fetched list into NoAdsPurchaseItem
 * (ProductId "no_ads") and PurchaseItems. It then downloads preview images for products that have
 * no stored property with that id. Both ExecuteRemoveAdCommand and
 * ExecuteSelectPurchaseItemCommand record the no-ads purchase locally as "Ads" = "Purchased", and
 * other items navigate to "PurchasePage". ExecuteRestorePurchasedCommand merges restored product
 * ids into the "Themes" JSON list and rewrites "PurchaseItems" from the PurchaseItems loaded on
 * navigation, so it relies on OnNavigatedTo having run.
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
using Xamarin.Forms.Xaml;

namespace FollowerMonitor.ViewModels
{
    public class ShopPageViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Null when the fetched list has no "no_ads" entry, since it comes from FirstOrDefault.
        /// </summary>
        PurchaseItem noAdsPurchaseItem;
        public PurchaseItem NoAdsPurchaseItem
        {
            get => noAdsPurchaseItem;
            set => SetProperty(ref noAdsPurchaseItem, value);
        }

        /// <summary>
        /// Holds every fetched item except "no_ads"; the restore command reads it to rebuild the
        /// stored purchase list.
        /// </summary>
        ObservableCollection<PurchaseItem> purchaseItems;
        public ObservableCollection<PurchaseItem> PurchaseItems
        {
            get => purchaseItems;
            set => SetProperty(ref purchaseItems, value);
        }

        bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        #endregion

        #region Commands
        public Command SelectPurchaseItemCommand { get; set; }
        public Command RemoveAdCommand { get; set; }
        public Command RestorePurchasedCommand { get; set; }
        #endregion

        #region Variables
        protected readonly ISocialMediaService socialMediaService;
        protected readonly IPageDialogService pageDialogService;
        protected readonly IFirebaseService firebaseService;

        #endregion

        #region Constructor
        public ShopPageViewModel(INavigationService navigationService,
            ISocialMediaService socialMediaService,
            IPageDialogService pageDialogService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            // Set in the constructor so the bound list is not null before the fetch in
            // OnNavigatedTo completes.
            PurchaseItems = new ObservableCollection<PurchaseItem>();
            this.socialMediaService = socialMediaService;
            this.firebaseService = firebaseService;
            this.pageDialogService = pageDialogService;

            // Command<PurchaseItem> receives the tapped item as its parameter.
            SelectPurchaseItemCommand = new Command<PurchaseItem>(async (o) => await ExecuteSelectPurchaseItemCommand(o));
            RemoveAdCommand = new Command(async () => await ExecuteRemoveAdCommand());
            RestorePurchasedCommand = new Command(async () => await ExecuteRestorePurchasedCommand());
        }

        #endregion

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            Title = "Store";
            // Stays true until the item list is fetched and the preview downloads finish.
            IsRefreshing = true;
            var purchaseItems = await firebaseService.GetPurchaseItemList();
            NoAdsPurchaseItem = purchaseItems.FirstOrDefault(o => o.ProductId == "no_ads");
            PurchaseItems = new ObservableCollection<PurchaseItem>(purchaseItems.Where(o => o.ProductId != "no_ads"));

            // Preview Images - skip if exists
            var productIds = purchaseItems.Where(o => o.ProductId != "no_ads" &&
                                                !Xamarin.Forms.Application.Current.Properties.ContainsKey(o.ProductId))
                                            .Select(o => o.ProductId).ToList();
            // Only ids without a property of the same name are passed, e.g. if "dark" is already a
            // key, only the other theme ids are downloaded.
            await firebaseService.DownloadPreviewImage(productIds);

            IsRefreshing = false;
        }


        public async Task ExecuteRemoveAdCommand()
        {
            // The stored flag is checked first, so a repeat attempt only shows the thank-you
            // alert.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Ads") &&
                (Xamarin.Forms.Application.Current.Properties["Ads"] as string) == "Purchased")
            {
                await pageDialogService.DisplayAlertAsync("Thank You!", "You have already purchased this item.\nThank you for supporting us.", "Back");
                return;
            }
            // Unlike the select path, an empty string is sent as the purchase JSON.
            var result = await firebaseService.PurchaseItem("no_ads", "");

            if (result)
            {
                // The flag is written and persisted only on a true result; on false nothing
                // changes and no alert is shown.
                Xamarin.Forms.Application.Current.Properties["Ads"] = "Purchased";
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                await pageDialogService.DisplayAlertAsync("Thank You!", "All advertisement no longer be shown in the application.\nThank you for supporting us.", "Back");
            }
        }

        public async Task ExecuteRestorePurchasedCommand()
        {
            IsRefreshing = true;

			// Returns product ids; below, each one is used both as a theme name and as a product
			// id.
			var purchasedItems = await firebaseService.RestorePurchasedItem();

			// List Themes
            var themes = new List<string>();
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Themes"))
            {
                var jsonThemes = Xamarin.Forms.Application.Current.Properties["Themes"] as string;
                themes = JsonConvert.DeserializeObject<List<string>>(jsonThemes);
            }
            else
            {
                // Same default as the purchase page: without a stored list, "normal" is the first
                // entry.
                themes.Add("normal");
            }

            // Theme Check
            foreach (var item in purchasedItems)
            {
                // Ids already in the list are skipped, e.g. restoring ["dark"] onto
                // ["normal","dark"] adds nothing.
                if (!themes.Contains(item))
                    themes.Add(item);
                // Number images are fetched only for ids lacking the id+"9" property, one awaited
                // call at a time.
                if (!Xamarin.Forms.Application.Current.Properties.ContainsKey($"{item}9"))
                {
                    await firebaseService.DownloadNumberImage(item);
                }
            }

            var themeJson = JsonConvert.SerializeObject(themes);
            Xamarin.Forms.Application.Current.Properties["Themes"] = themeJson;

			// List Purchased Items
			var purchasedItemsJson = JsonConvert.SerializeObject(PurchaseItems.Where(o => purchasedItems.Contains(o.ProductId)));
			// Stores the PurchaseItems entries whose ProductId was restored, replacing the
			// previous "PurchaseItems" JSON rather than merging; "no_ads" is never among them
			// because PurchaseItems excludes it.
			Xamarin.Forms.Application.Current.Properties["PurchaseItems"] = purchasedItemsJson;
			// One save persists both "Themes" and "PurchaseItems".
			await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            
			// The alert is shown after the save completes, and IsRefreshing is cleared only once
			// the alert task finishes.
			await pageDialogService.DisplayAlertAsync("Thank You!", "All purchased products have been restored.\nThank you for supporting us.", "Back");
            IsRefreshing = false;
        }


        public async Task ExecuteSelectPurchaseItemCommand(PurchaseItem purchaseItem)
        {
            // A "no_ads" item is bought in place with the same flag check as
            // ExecuteRemoveAdCommand, but it sends the item's JSON.
            if (purchaseItem.ProductId == "no_ads")
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Ads") &&
                (Xamarin.Forms.Application.Current.Properties["Ads"] as string) == "Purchased")
                {
                    await pageDialogService.DisplayAlertAsync("Thank You!", "You have already purchased this item.\nThank you for supporting us.", "Back");
                    return;
                }
                var jsonPurchase = JsonConvert.SerializeObject(purchaseItem);
                var result = await firebaseService.PurchaseItem(purchaseItem.ProductId, jsonPurchase);

                if (result)
                {
                    Xamarin.Forms.Application.Current.Properties["Ads"] = "Purchased";
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    await pageDialogService.DisplayAlertAsync("Thank You!", "All advertisement no longer be shown in the application.\nThank you for supporting us.", "Back");
                }
            }
            else
            {
                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("SelectedItem", purchaseItem);
                // Other items open PurchasePage, which reads the item from "SelectedItem".
                await NavigationService.NavigateAsync("PurchasePage",
                                                  navigationParameters);
            }
        }
    }
}
