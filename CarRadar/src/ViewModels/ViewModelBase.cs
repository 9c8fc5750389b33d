/*
 * Base view model: it keeps the Prism navigation service for subclasses, raises change
 * notification for Title through SetProperty, and offers empty virtual OnNavigatedFrom and
 * OnNavigatedTo methods that Prism calls on navigation.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace CarRadar.ViewModels
{
    public class ViewModelBase : BindableBase, INavigatedAware
    {
        private string _title;

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        protected INavigationService NavigationService { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
        }
    }
}
