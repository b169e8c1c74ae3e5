/*
 * Builds the page's whole view in code, showing the view model's subscriptions as a
 * pull-to-refresh list in portrait or as a vertical carousel in landscape. The constructor, a
 * binding-context change and each size allocation choose a shape and call RenderPortrait or
 * RenderLandscape, which replace Content outright and bind their controls to view-model properties
 * by name. Both layouts use a DataTemplate whose item view is rebuilt whenever its binding context
 * is set. That view draws the subscription count as one image per digit, either decoded from
 * base64 strings in Application.Current.Properties or loaded from a remote URL while a download is
 * started. Theme, NightMode and Ads entries in those properties pick the digit images, colours and
 * whether a banner ad is added. DeviceInfo keeps the last recorded size, so size allocations
 * re-render only when the orientation flips.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MarcTron.Plugin.Controls;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using FollowerMonitor.Models;
using FollowerMonitor.ViewModels;
using FollowerMonitor.Services;

namespace FollowerMonitor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            // Before the first layout pass, Width and Height both hold the same unset value, so
            // this test is false and the page always starts in portrait.
            if (Width > Height)
            {
                RenderLandscape();
            }
            else
            {
                RenderPortrait();
            }
        }
        
        // Handle bug forms can't detect size change
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (Width > Height)
            {
                RenderLandscape();
            }
            else
            {
                RenderPortrait();
            }
        }

        /// <summary>
        /// Re-renders only when the new size's shape differs from the orientation DeviceInfo
        /// reports, so the many allocations of one orientation don't rebuild the page each time.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
            }
            catch (Exception)
            {
                // If the base allocation throws, no layout is chosen and DeviceInfo keeps its
                // previous size.
                return;
            }

            // Handle bug forms can't detect size change
            if (!DeviceInfo.IsInitialized())
            {
                // On the first allocation the size is recorded and a layout is rendered; when
                // width equals height, neither branch runs, so nothing is recorded and the next
                // allocation counts as the first one again.
                if (width > height)
                {
                    DeviceInfo.SetSize(width, height);
                    RenderLandscape();
                }
                if (width < height)
                {
                    DeviceInfo.SetSize(width, height);
                    RenderPortrait();
                }
                return;
            }
            if (DeviceInfo.IsOrientationPortrait() && width > height)
            {
                DeviceInfo.SetSize(width, height);
                RenderLandscape();
            }
            if (!DeviceInfo.IsOrientationPortrait() && width < height)
            {
                DeviceInfo.SetSize(width, height);
                RenderPortrait();
            }
        }

        /// <summary>
        /// Each cell's row is built for the subscription the list binds the cell to.
        /// </summary>
        private DataTemplate CreatePortraitDataTemplate()
        {
            // The row is a grid with maxNumberLength + 2 equal star columns: column 0 holds the
            // social media icon, column 1 the profile picture, and the rest the digits with the
            // units digit rightmost.
            Func<Models.Subscription, View> createRow = instance =>
            {
                MainPageViewModel vm = BindingContext as MainPageViewModel;
                var dataContext = vm.Subscriptions;

                // An empty list yields an empty grid, and this also keeps the Max call below from
                // running on an empty sequence, which would throw.
                if (dataContext.Count == 0)
                {
                    return new Grid();
                }

                // The largest count across all subscriptions sets the digit count for every row,
                // so digits line up in the same columns from row to row.
                int maxSubscription = dataContext.Select(o => o.Subscriptions).Max();

                int numberLength = instance.Subscriptions.ToString().Length;
                int maxNumberLength = maxSubscription.ToString().Length;

                var columnDefinitions = new ColumnDefinitionCollection();
                for (int i = 0; i < maxNumberLength + 2; i++)
                {
                    columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                var grid = new Grid
                {
                    Padding = 10,
                    ColumnDefinitions = columnDefinitions,
                    RowDefinitions =
                    {
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    },
                };

                // Digit images are stored under keys of the theme name followed by a digit, so the
                // theme chosen here selects both the stored keys and the URL path.
                string theme = "normal";
                if (Application.Current.Properties.ContainsKey("Theme"))
                {
                    theme = (string)Application.Current.Properties["Theme"];
                }
                
                // The digits are stored in order 0 to 9, so the last one, theme + "9", is taken to
                // mean the whole set is buffered.
                if (!Application.Current.Properties.ContainsKey(theme + "9"))
                {
                    // The digit images aren't stored yet.

                    // Download them and store them.
                    vm.DownloadNumberImage(theme).ContinueWith(task => {});
                    
                    // Meanwhile show them from their download addresses.
                    for (int i = 0; i < maxNumberLength; i++)
                    {
                        // The %2F is an encoded slash, so the path is the theme folder followed by
                        // the theme name and a digit.
                        string imageUrl = Constants.ImageBaseUrl + theme + "%2F" + theme;
                        // Positions beyond this count's own length get no digit appended, so the
                        // URL names the theme image without a digit instead of a leading zero.
                        if (i < numberLength)
                        {
                            // Takes the i-th decimal digit from the right: for 4735 and i = 1,
                            // 4735 / 10 = 473.5, 473.5 % 10 = 3.5, and the cast gives 3.
                            imageUrl += ((int)(instance.Subscriptions / Math.Pow(10, i) % 10)).ToString();
                        }
                        imageUrl += ".png?alt=media";

                        // UriImageSource caches each downloaded digit for 30 days, so rows built
                        // again do not download it again.
                        var imageNumber = new Image
                        {
                            BackgroundColor = Color.Transparent,
                            Source = new UriImageSource 
                            {
                                Uri = new Uri(imageUrl),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(30, 0, 0, 0)
                            },
                            Aspect = Aspect.AspectFit
                        };

                        // Maps digit position i to a column counted from the right: with
                        // maxNumberLength 3, the units digit (i = 0) goes to column 4 and the
                        // hundreds digit (i = 2) to column 2, just after the two picture columns.
                        grid.Children.Add(imageNumber, maxNumberLength - i + 1, 0);
                    }
                }
                else
                {
                    // The digit images are stored.
                    for (int i = 0; i < maxNumberLength; i++)
                    {
                        // Unlike the URL branch, positions beyond this count's length still
                        // compute a digit, which is 0: 42 with four positions gives key theme +
                        // "0" for i = 2 and 3, so leading zeros are shown.
                        string localKey = theme + ((int)(instance.Subscriptions / Math.Pow(10, i) % 10)).ToString();
                        // Only theme + "9" was checked above, so this lookup relies on all ten
                        // digit keys for the theme being stored together; a missing key throws.
                        var imageAsBase64String = Application.Current.Properties[localKey].ToString();
                        var imageNumber = new Image 
                        {
                            BackgroundColor = Color.Transparent,
                            Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(imageAsBase64String))),
                            Aspect = Aspect.AspectFit
                        };

                        grid.Children.Add(imageNumber, maxNumberLength - i + 1, 0);
                    }
                }
                
                var imageSocialMediaIcon = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = instance.Item.SocialMediaIcon,
                    Aspect = Aspect.AspectFit
                };

                var imageProfilePic = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = instance.Item.PictureUrl,
                    Aspect = Aspect.AspectFit
                };

                // Sets the single row's height to the icon's rendered width, and that width is one
                // star share of the row, so the row height follows the column width.
                imageSocialMediaIcon.SizeChanged += (o, e) => { grid.RowDefinitions.FirstOrDefault().Height = new GridLength(imageSocialMediaIcon.Width, GridUnitType.Absolute); };

                grid.Children.Add(imageSocialMediaIcon, 0, 0);
                grid.Children.Add(imageProfilePic, 1, 0);

                return grid;
            };

            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Cells are reused with new binding contexts, so the row view is rebuilt from
                // scratch on each change; a context that isn't a Subscription leaves the cell with
                // no view.
                cell.BindingContextChanged += (o, e) => cell.View = cell.BindingContext is Models.Subscription instance ? createRow(instance) : null;
                return cell;
            });
        }

        /// <summary>
        /// Each carousel page is built for the subscription the carousel binds it to.
        /// </summary>
        private DataTemplate CreateLandscapeDataTemplate()
        {
            // The page is a grid with one equal star column per digit: row 0 holds the digits, and
            // row 1, a fixed 50 units high, holds the icon, picture and name across all columns.
            Func<Models.Subscription, View> createPage = instance =>
            {
                var stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                
                MainPageViewModel vm = BindingContext as MainPageViewModel;
                var dataContext = vm.Subscriptions;

                // Returns a bare Grid instead of the StackLayout made above, and skips Max on an
                // empty sequence.
                if (dataContext.Count == 0)
                {
                    return new Grid();
                }

                // The largest count sets the digit count, so every carousel page has the same
                // number of columns.
                int maxSubscription = dataContext.Select(o => o.Subscriptions).Max();

                int numberLength = instance.Subscriptions.ToString().Length;
                int maxNumberLength = maxSubscription.ToString().Length;

                var columnDefinitions = new ColumnDefinitionCollection();
                for (int i = 0; i < maxNumberLength; i++)
                {
                    columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                var rowDefinitions = new RowDefinitionCollection  
                {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) },
                };

                var grid = new Grid
                {
                    Padding = 10,
                    ColumnDefinitions = columnDefinitions,
                    RowDefinitions = rowDefinitions,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                string theme = "normal";
                if (Application.Current.Properties.ContainsKey("Theme"))
                {
                    theme = (string)Application.Current.Properties["Theme"];
                }

                // Same stored-or-download choice as the portrait template; the download task is
                // not awaited, so this page shows URL images, and templates built after the digits
                // are stored take the other branch.
                if (!Application.Current.Properties.ContainsKey(theme + "9"))
                {
                    // The digit images aren't stored yet.

                    // Download them and store them.
                    vm.DownloadNumberImage(theme).ContinueWith(task => {});

                    // Meanwhile show them from their download addresses.
                    for (int i = 0; i < maxNumberLength; i++)
                    {
                        string imageUrl = Constants.ImageBaseUrl + theme + "%2F" + theme;
                        if (i < numberLength)
                        {
                            imageUrl += ((int)(instance.Subscriptions / Math.Pow(10, i) % 10)).ToString();
                        }
                        imageUrl += ".png?alt=media";

                        var imageNumber = new Image
                        {
                            BackgroundColor = Color.Transparent,
                            Source = new UriImageSource 
                            {
                                Uri = new Uri(imageUrl),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(30, 0, 0, 0)
                            },
                            Aspect = Aspect.AspectFit
                        };
                        // Every digit sets row 0's height to its own rendered width; the columns
                        // share the width equally, so each handler sets about the same height and
                        // the last one to run decides it.
                        imageNumber.SizeChanged += (o, e) => { grid.RowDefinitions.FirstOrDefault().Height = new GridLength(imageNumber.Width, GridUnitType.Absolute); };

                        // Places digits from the right with no picture columns before them: with
                        // maxNumberLength 3, i = 0 goes to column 2 and i = 2 to column 0.
                        grid.Children.Add(imageNumber, maxNumberLength - i - 1, 0);
                    }
                }
                else
                {
                    // The digit images are stored.
                    for (int i = 0; i < maxNumberLength; i++)
                    {
                        // As in portrait, positions beyond this count's length compute digit 0 and
                        // show it as a leading zero.
                        string localKey = theme + ((int)(instance.Subscriptions / Math.Pow(10, i) % 10)).ToString();
                        var imageAsBase64String = Application.Current.Properties[localKey].ToString();
                        var imageNumber = new Image 
                        {
                            BackgroundColor = Color.Transparent,
                            Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(imageAsBase64String))),
                            Aspect = Aspect.AspectFit
                        };
                        imageNumber.SizeChanged += (o, e) => { grid.RowDefinitions.FirstOrDefault().Height = new GridLength(imageNumber.Width, GridUnitType.Absolute); };

                        grid.Children.Add(imageNumber, maxNumberLength - i - 1, 0);
                    }
                }
                
                // The icon and picture are fixed at 50 by 50, which matches the 50-unit height of
                // row 1.
                var imageSocialMediaIcon = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = instance.Item.SocialMediaIcon,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Aspect = Aspect.AspectFit
                };

                var imageProfilePic = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = instance.Item.PictureUrl,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Aspect = Aspect.AspectFit
                };

                var labelUsername = new Label() 
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = instance.Item.Name,
                    FontSize = 22
                };

                if (Application.Current.Properties.ContainsKey("NightMode"))
                {
                    var nightMode = Application.Current.Properties["NightMode"] as string;
                    // NightMode is stored as text, so it is compared with true.ToString(), "True";
                    // any other text, or a value that isn't a string, gives black text.
                    labelUsername.TextColor = (nightMode == true.ToString()) ? Color.White : Color.Black;
                }
                else
                {
                    labelUsername.TextColor = Color.Black;
                }

                var stackLayoutItemInfo = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                stackLayoutItemInfo.Children.Add(imageSocialMediaIcon);
                stackLayoutItemInfo.Children.Add(imageProfilePic);
                stackLayoutItemInfo.Children.Add(labelUsername);

                // The info strip goes in row 1 and is stretched over every digit column so it
                // centres under the whole number.
                grid.Children.Add(stackLayoutItemInfo, 0, 1);
                Grid.SetColumnSpan(stackLayoutItemInfo, maxNumberLength);

                stackLayout.Children.Add(grid);
                return stackLayout;
            };

            return new DataTemplate(() =>
            {
                var itemView = new ContentView();
                itemView.BindingContextChanged += (o, e) => itemView.Content = itemView.BindingContext is Models.Subscription instance ? createPage(instance) : null;
                return itemView;
            });
        }

        private void RenderPortrait()
        {
            // The status bar and navigation bar are shown again in portrait, undoing what
            // RenderLandscape hides.
            DependencyService.Get<IStatusBar>().ShowStatusBar();
            NavigationPage.SetHasNavigationBar(this, true);

            var layout = new StackLayout();

            var dataTemplate = CreatePortraitDataTemplate();

            var listView = new ListView
            {
                ItemsSource = null,
                ItemTemplate = dataTemplate,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            listView.ItemSelected += Listview_ItemSelected;
            // ItemsSource starts null and these bindings resolve against the page's
            // BindingContext, which the new layout inherits once it becomes Content.
            listView.SetBinding(ListView.ItemsSourceProperty, new Binding("Subscriptions", BindingMode.TwoWay));
            // Pull-to-refresh runs the view model's RefreshCommand, and IsRefreshing drives the
            // spinner and is reset from the view model.
            listView.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand", BindingMode.Default));
            listView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsRefreshing", BindingMode.Default));

            var labelLastRefreshDateTime = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The StringFormat shows the time first and then a day/month/year date, with the
            // prefix text before it.
            labelLastRefreshDateTime.SetBinding(Label.TextProperty, new Binding("LastRefreshDateTime", BindingMode.Default, null, null, "Last Update: {0:HH:mm:ss dd/MM/yyyy}"));

            var labelErrorMessage = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            labelErrorMessage.SetBinding(Label.TextProperty, new Binding("ErrorMessage", BindingMode.Default));

            layout.Children.Add(listView);
            layout.Children.Add(labelErrorMessage);
            layout.Children.Add(labelLastRefreshDateTime);

            bool showAds = true;
            // Ads are hidden only when the Ads property is the exact text "Purchased"; a missing
            // key or any other value shows the banner.
            if (Application.Current.Properties.ContainsKey("Ads") && (Application.Current.Properties["Ads"] as string) == "Purchased")
            {
                showAds = false;
            }
            
            if(showAds)
            {
                var adView = new MTAdView
                {
                    AdsId = "YOUR_ADMOB_BANNER_PORTRAIT_ID",
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.White,
                    PersonalizedAds = true
                };
                layout.Children.Add(adView);
            }
            
            // Replacing Content drops the previous layout and its controls, so each render builds
            // every control afresh.
            Content = layout;
        }

        private void RenderLandscape()
        {
            // Landscape shows no status bar and no navigation bar, so the carousel gets the whole
            // screen.
            DependencyService.Get<IStatusBar>().HideStatusBar();

            NavigationPage.SetHasNavigationBar(this, false);

            var backgroundColor = Color.White;
            if (Application.Current.Properties.ContainsKey("NightMode"))
            {
                // The dark background is used only when NightMode is the text "True"; the same
                // colour is reused for the ad's background.
                backgroundColor = (Application.Current.Properties["NightMode"] as string) == true.ToString() ? Color.FromHex("#333333") : Color.White;
            }

            var mainGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                },
                BackgroundColor = backgroundColor,
                Padding = 20
            };

            (BindingContext as MainPageViewModel).SelectedIndex = 0;

            // SelectedIndex is set to 0 just before this, so the carousel starts at the first
            // item.
            var dataTemplate = CreateLandscapeDataTemplate();
            // The template reads the page's BindingContext to find the largest count, so it works
            // with the view model the page holds when items are built.
            var carouselView = new CarouselViewControl
            {
                ItemTemplate = dataTemplate,
                Orientation = CarouselViewOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            carouselView.SetBinding(CarouselViewControl.ItemsSourceProperty, new Binding("Subscriptions", BindingMode.OneWay));
            // The carousel position is bound two ways to SelectedIndex, so swiping updates the
            // view model and the reset to 0 above puts the carousel on the first item.
            carouselView.SetBinding(CarouselViewControl.PositionProperty, new Binding("SelectedIndex", BindingMode.TwoWay));

            mainGrid.Children.Add(carouselView, 0, 0);

            bool showAds = true;
            if (Application.Current.Properties.ContainsKey("Ads") && (Application.Current.Properties["Ads"] as string) == "Purchased")
            {
                showAds = false;
            }

            if (showAds)
            {
                var adView = new MTAdView
                {
                    AdsId = "YOUR_ADMOB_BANNER_LANDSCAPE_ID",
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = backgroundColor,
                    PersonalizedAds = true
                };
                // The ad goes into the same cell as the carousel, row 0, and its End vertical
                // option puts it at the bottom of that cell, drawn over the carousel.
                mainGrid.Children.Add(adView, 0, 0);
            }
            
            Content = mainGrid;
        }

        void Listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with a null item, and this
            // early return ends that second call, so tapping a row never leaves it highlighted.
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView) sender).SelectedItem = null; //de-select the row   
        }
    }
}
