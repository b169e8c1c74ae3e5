// Stand-in for Prism.Forms (not served here): navigation by page name on a NavigationPage stack,
// with OnNavigatedFrom / OnNavigatedTo / Destroy on the view models.
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        object this[string key] { get; }
        void Add(string key, object value);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        public void Add(string key, object value) => values[key] = value;
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);
        Task NavigateAsync(string name, INavigationParameters parameters);
        Task GoBackAsync();
        Task GoBackAsync(INavigationParameters parameters);
    }

    /// <summary>
    /// Navigates for one page: its view model's service. With no page it starts the app,
    /// setting the first page of the path as Application.Current.MainPage. Going back, by
    /// GoBackAsync or the back button, is followed through the NavigationPage's Popped event.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        private readonly Container container;
        private readonly Page page;
        private static INavigationParameters backParameters;

        public PageNavigationService(Container container, Page page)
        {
            this.container = container;
            this.page = page;
        }

        public Task NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            Page target = null;
            foreach (var segment in name.Split('/'))
            {
                var next = container.CreatePage(segment);
                if (next is NavigationPage stack)
                    stack.Popped += (sender, e) => OnPopped(stack, e.Page);
                if (target is NavigationPage navigationPage)
                    await navigationPage.PushAsync(next);
                else if (target == null && page == null)
                    Application.Current.MainPage = next;
                else
                    await ((NavigationPage)page.Parent).PushAsync(next);
                target = next;
            }

            (page?.BindingContext as INavigationAware)?.OnNavigatedFrom(parameters);
            (target.BindingContext as INavigationAware)?.OnNavigatedTo(parameters);
        }

        public Task GoBackAsync() => GoBackAsync(null);

        public async Task GoBackAsync(INavigationParameters parameters)
        {
            backParameters = parameters;
            await ((NavigationPage)page.Parent).PopAsync();
        }

        /// <summary>
        /// A page left by GoBackAsync or by the platform's back button.
        /// </summary>
        private static void OnPopped(NavigationPage navigationPage, Page popped)
        {
            var parameters = backParameters ?? new NavigationParameters();
            backParameters = null;
            (popped.BindingContext as INavigationAware)?.OnNavigatedFrom(parameters);
            (navigationPage.CurrentPage.BindingContext as INavigationAware)?.OnNavigatedTo(parameters);
            (popped.BindingContext as IDestructible)?.Destroy();
        }
    }
}
