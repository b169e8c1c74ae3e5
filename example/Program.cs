// Does the host's part, as a phone's main activity does: starts the platform, creates App, waits
// for Home's first refresh and prints what Home shows.
using System;
using FollowerMonitor;
using FollowerMonitor.Platform;
using FollowerMonitor.ViewModels;
using Xamarin.Forms;

Phone.Start();
var app = new App();
Phone.WaitUntil(() => (app.MainPage as NavigationPage)?.CurrentPage?.BindingContext is MainPageViewModel);
var home = (MainPageViewModel)((NavigationPage)app.MainPage).CurrentPage.BindingContext;
Phone.WaitUntil(() => !home.IsRefreshing);

Console.WriteLine(home.Title);
foreach (var subscription in home.Subscriptions)
    Console.WriteLine($"{subscription.Item.SocialMediaIcon.Replace(".png", "")}\t{subscription.Item.Name}\t{subscription.Subscriptions}");
Console.WriteLine(home.ErrorMessage);
Console.WriteLine($"Last Update: {home.LastRefreshDateTime:HH:mm:ss dd/MM/yyyy}");
