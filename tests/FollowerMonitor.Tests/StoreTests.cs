/*
 * Covers the store listing, buying the ad-free item, restoring purchases, buying a theme, and
 * where theme images come from. OpenStore starts the app, opens the shop from the toolbar and
 * waits until loading ends. OpenItem taps a listed product through its tap gesture and waits until
 * a key made of the product id and "9" appears in the properties. Stored reads a JSON string list
 * from the properties, or an empty list when the key is absent. CompletesPurchases on the billing
 * fake decides whether a purchase goes through.
 */
using System.Collections.Generic;
using System.Linq;
using FollowerMonitor.Models;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using FollowerMonitor.Views;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;

namespace FollowerMonitor.Tests
{
    /// <summary>J9: store; J10: buying a theme; J14: theme and preview images.</summary>
    public class StoreTests : AppTest
    {
        private ShopPageViewModel OpenStore()
        {
            StartApp();
            TapToolbar("shop");
            var shop = CurrentModel<ShopPageViewModel>();
            Phone.WaitUntil(() => !shop.IsRefreshing);
            return shop;
        }

        /// <summary>
        /// The recognizer's own CommandParameter is passed so the command knows which item was
        /// tapped.
        /// </summary>
        private static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).Command.Execute(((TapGestureRecognizer)view.GestureRecognizers[0]).CommandParameter);

        private PurchasePageViewModel OpenItem(int index)
        {
            OpenStore();
            Tap((View)((Frame)((ViewCell)Find<ListView>(Current).TemplatedItems[index]).View).Content);
            var purchase = CurrentModel<PurchasePageViewModel>();
            Phone.WaitUntil(() => Application.Current.Properties.ContainsKey(purchase.SelectedPurchaseItem.ProductId + "9"));
            return purchase;
        }

        private static List<string> Stored(string key) =>
            Application.Current.Properties.ContainsKey(key) ? JsonConvert.DeserializeObject<List<string>>((string)Application.Current.Properties[key]) : new List<string>();

        private void Buy()
        {
            Find<Button>(Current, b => b.Text == "Buy").Command.Execute(null);
            Phone.WaitUntil(() => !CurrentModel<PurchasePageViewModel>().IsRefreshing);
        }

        [Fact]
        public void TheStoreListsItsItemsByPriorityWithPricesAndPreviews()
        {
            var shop = OpenStore();

            Assert.Equal("Store", Current.Title);
            Assert.Equal("no_ads", shop.NoAdsPurchaseItem.ProductId);
            // The ad-free item is kept apart; the theme list holds stone then chocolate, each
            // priced $0.99.
            Assert.Equal(new[] { ("stone", "$0.99"), ("chocolate", "$0.99") }, shop.PurchaseItems.Select(i => (i.Name, i.Price)));
            var preview = Find<Image>(((ViewCell)Find<ListView>(Current).TemplatedItems[0]).View);
            // The first preview is already a stream, and a property keyed "chocolate" exists.
            Assert.IsType<StreamImageSource>(preview.Source);
            Assert.True(Application.Current.Properties.ContainsKey("chocolate"));
            var converter = (IValueConverter)((ContentPage)Current).Resources["PreviewProductIdToImageSourceConverter"];
            // For a product id given to the converter, here "gold", it builds a download address
            // from the preview base, the id and ".png?alt=media".
            Assert.Equal(Constants.PreviewImageBaseUrl + "gold.png?alt=media", ((UriImageSource)converter.Convert("gold", null, null, null)).Uri.ToString());
        }

        [Fact]
        public void AdFreeIsBoughtOnlyWhenPaidAndThankedWhenAlreadyBought()
        {
            OpenStore();
            var purchase = Find<Button>(Current, b => b.Text == "Purchase");

            // CompletesPurchases is still false, so the purchase doesn't go through and Ads is
            // never written.
            purchase.Command.Execute(null);
            Assert.False(Application.Current.Properties.ContainsKey("Ads"));

            CrossInAppBilling.Current.CompletesPurchases = true;
            purchase.Command.Execute(null);
            // A completed purchase writes Ads as "Purchased", so the test waits for the key.
            Phone.WaitUntil(() => Application.Current.Properties.ContainsKey("Ads"));
            Assert.Equal("Purchased", Application.Current.Properties["Ads"]);

            // A third tap, after the purchase, only shows the thank-you dialog.
            purchase.Command.Execute(null);
            Assert.Equal("Thank You!: You have already purchased this item.\nThank you for supporting us.", LastDialog());
        }

        [Fact]
        public void RestoreAddsTheStoresPurchasesToTheThemes()
        {
            var shop = OpenStore();
            var restore = Find<StackLayout>(Current, s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Restore Purchased Items"));

            // With nothing bought, restore keeps only "normal" but still thanks the user.
            Tap(restore);
            Phone.WaitUntil(() => !shop.IsRefreshing);
            Assert.Equal(new[] { "normal" }, Stored("Themes"));
            Assert.Equal("Thank You!: All purchased products have been restored.\nThank you for supporting us.", LastDialog());

            // After chocolate is added to the fake's purchases, restore appends it to Themes,
            // stores its images and saves it as the only PurchaseItems entry.
            CrossInAppBilling.Current.PurchasedProductIds.Add("chocolate");
            Tap(restore);
            Phone.WaitUntil(() => !shop.IsRefreshing);

            Assert.Equal(new[] { "normal", "chocolate" }, Stored("Themes"));
            Assert.True(Application.Current.Properties.ContainsKey("chocolate9"));
            Assert.Equal("chocolate", JsonConvert.DeserializeObject<List<PurchaseItem>>((string)Application.Current.Properties["PurchaseItems"]).Single().ProductId);
        }

        [Fact]
        public void AnUnpaidThemeIsNotStored()
        {
            var purchase = OpenItem(0);

            // The purchase page shows the tapped theme, can still be bought and offers only that
            // theme.
            Assert.Equal(("Purchase", "stone", true), (Current.Title, purchase.SelectedPurchaseItem.Name, purchase.CanPurchase));
            Assert.Equal(new[] { "stone" }, purchase.Themes);
            Assert.True(Find<Button>(Current, b => b.Text == "Buy").IsEnabled);

            Buy();

            // An unpaid purchase stores nothing, and the item can still be bought.
            Assert.Empty(Stored("PurchaseItems"));
            Assert.DoesNotContain("stone", Stored("Themes"));
            Assert.True(purchase.CanPurchase);
        }

        [Fact]
        public void APaidThemeIsStoredThankedAndOfferedInSettings()
        {
            var purchase = OpenItem(1);
            // Index 1 is chocolate, per the listing order checked above.
            CrossInAppBilling.Current.CompletesPurchases = true;

            Buy();

            Assert.Equal(new[] { "normal", "chocolate" }, Stored("Themes"));
            Assert.Equal("Thank You!: You can change the theme in <Setting> Now.\nThank you for supporting us.", LastDialog());
            // After a paid purchase the Buy button is disabled.
            Assert.False(Find<Button>(Current, b => b.Text == "Buy").IsEnabled);

            Stack.SendBackButtonPressed();
            // Reopening the same item shows it can no longer be bought.
            Tap((View)((Frame)((ViewCell)Find<ListView>(Current).TemplatedItems[1]).View).Content);
            Assert.False(CurrentModel<PurchasePageViewModel>().CanPurchase);

            // Two backs lead to the store and then home, where settings opens from the toolbar.
            Stack.SendBackButtonPressed();
            Stack.SendBackButtonPressed();
            TapToolbar("settings");
            var carousel = Find<PanCardView.CarouselView>(Current);
            Assert.Equal(new[] { "normal", "chocolate" }, carousel.ItemsSource.Cast<string>());
            carousel.SelectedIndex = 1;
            // The bought theme's images were stored, so its carousel image is a stream.
            Assert.IsType<StreamImageSource>(Find<Image>(carousel.CurrentView).Source);
        }

        [Fact]
        public void AThemeImageComesFromTheDownloadAddressUntilStored()
        {
            StartApp();
            Application.Current.Properties["Themes"] = "[\"normal\",\"stone\"]";
            TapToolbar("settings");
            var carousel = Find<PanCardView.CarouselView>(Current);

            // Stone was never bought here, so its images were never stored, and the image uses a
            // download address with the theme folder escaped as %2F.
            carousel.SelectedIndex = 1;

            Assert.Equal(Constants.ImageBaseUrl + "stone%2Fstone1.png?alt=media", ((UriImageSource)Find<Image>(carousel.CurrentView).Source).Uri.ToString());
        }
    }
}
