// Stand-in for Prism.Forms (not served here): the application base, a container with
// constructor injection, and the event aggregator's type.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected INavigationService NavigationService { get; }

        protected PrismApplication()
        {
            var container = new Container();
            ViewModelLocator.Factory = container.CreateViewModel;
            RegisterTypes(container);
            NavigationService = new PageNavigationService(container, null);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>(string name = null) where TView : Page;
    }

    public class Container : IContainerRegistry
    {
        private readonly Dictionary<Type, Func<Page, object>> registrations = new Dictionary<Type, Func<Page, object>>();
        private readonly Dictionary<string, Type> pages = new Dictionary<string, Type>();

        public void Register<TFrom, TTo>() where TTo : TFrom
        {
            registrations[typeof(TFrom)] = page => Create(typeof(TTo), page);
        }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            object instance = null;
            registrations[typeof(TFrom)] = page => instance ?? (instance = Create(typeof(TTo), null));
        }

        public void RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            pages[name ?? typeof(TView).Name] = typeof(TView);
        }

        public Page CreatePage(string name) => (Page)Activator.CreateInstance(pages[name]);

        /// <summary>Views.XPage gets ViewModels.XPageViewModel, built for that page.</summary>
        public object CreateViewModel(Page page)
        {
            var viewType = page.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            // A page with no matching view-model type throws here, while Prism leaves such a page
            // without a view model.
            return Resolve(viewType.Assembly.GetType(name, true), page);
        }

        private object Resolve(Type type, Page page)
        {
            if (type == typeof(INavigationService))
                return new PageNavigationService(this, page);
            if (type == typeof(IPageDialogService))
                return new PageDialogService(page);
            return registrations.TryGetValue(type, out var factory) ? factory(page) : Create(type, page);
        }

        private object Create(Type type, Page page)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType, page)).ToArray());
        }
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
    }
}
