// Stand-in for Prism.Unity.Forms, which NuGet does not serve here: a small working replacement of
// PrismApplication, its container registry and page navigation, handing the container work on to Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterForNavigation<TView>() where TView : Page;

        IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page;
    }
}

namespace Prism.Unity
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var registry = new UnityContainerRegistry(this);
            NavigationService = registry.Navigation;
            registry.Container.RegisterInstance(NavigationService);
            registry.Container.RegisterInstance<IPageDialogService>(new PageDialogService());
            initializer?.RegisterTypes(registry);
            RegisterTypes(registry);
            OnInitialized();
        }

        public INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        private class PageDialogService : IPageDialogService
        {
        }
    }

    internal class UnityContainerRegistry : IContainerRegistry
    {
        public readonly IUnityContainer Container = new UnityContainer();
        public readonly PageNavigationService Navigation;

        public UnityContainerRegistry(Application application) =>
            Navigation = new PageNavigationService(application, Container);

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>() where TView : Page
        {
            // With no view model given, Create leaves the page's BindingContext unset; Prism's
            // ViewModelLocator can instead find a view model by naming convention.
            Navigation.Pages[typeof(TView).Name] = (typeof(TView), null);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page
        {
            Navigation.Pages[typeof(TView).Name] = (typeof(TView), typeof(TViewModel));
            return this;
        }
    }

    /// <summary>
    /// "A/B" starts anew: page A, holding page B when A is a NavigationPage, becomes the main page.
    /// A plain name is pushed on the current NavigationPage. Each page's view model comes from the
    /// container and hears OnNavigatedFrom/OnNavigatedTo, also when a page is popped.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        public readonly Dictionary<string, (Type View, Type ViewModel)> Pages = new Dictionary<string, (Type, Type)>();
        private readonly Application _application;
        private readonly IUnityContainer _container;

        public PageNavigationService(Application application, IUnityContainer container)
        {
            _application = application;
            _container = container;
        }

        public async Task NavigateAsync(string name)
        {
            var names = name.Split('/');
            var navigationPage = _application.MainPage as NavigationPage;
            var from = navigationPage?.CurrentPage;
            var to = Create(names.Last());

            if (names.Length == 1 && navigationPage != null)
            {
                (from?.BindingContext as INavigatedAware)?.OnNavigatedFrom(new NavigationParameters());
                await navigationPage.PushAsync(to);
            }
            else
            {
                var root = names.Length > 1 ? Create(names[0]) : to;
                if (root is NavigationPage stack)
                {
                    stack.Popped += (sender, e) =>
                    {
                        (e.Page.BindingContext as INavigatedAware)?.OnNavigatedFrom(new NavigationParameters());
                        (stack.CurrentPage.BindingContext as INavigatedAware)?.OnNavigatedTo(new NavigationParameters());
                    };
                    if (to != root) await stack.PushAsync(to);
                }
                _application.MainPage = root;
            }
            (to.BindingContext as INavigatedAware)?.OnNavigatedTo(new NavigationParameters());
        }

        private Page Create(string name)
        {
            var (view, viewModel) = Pages[name];
            var page = (Page)Activator.CreateInstance(view);
            if (viewModel != null) page.BindingContext = _container.Resolve(viewModel);
            return page;
        }
    }
}
