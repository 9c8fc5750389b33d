/*
 * Picks the list template for a vendor row from application resources: enabled rows get
 * "EnabledDataTemplate" and the rest get "DisabledDataTemplate".
 */
using CarRadar.ViewModels.ChildViewModels;
using Xamarin.Forms;

namespace CarRadar.Views
{
    internal class VendorTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate disabledDataTemplate;
        private readonly DataTemplate enabledDataTemplate;

        public VendorTemplateSelector()
        {
            // Each lookup runs once per selector, and a resource that is not a DataTemplate leaves
            // its field null.
            disabledDataTemplate = Application.Current.Resources[ "DisabledDataTemplate" ] as DataTemplate;
            enabledDataTemplate = Application.Current.Resources[ "EnabledDataTemplate" ] as DataTemplate;
        }

        protected override DataTemplate OnSelectTemplate( object item, BindableObject container )
        {
            var listItemViewModel = item as VendorListItemViewModel;
            // Items of any other type get no template.
            if ( listItemViewModel == null )
            {
                return null;
            }

            return listItemViewModel.IsEnabled
                       ? enabledDataTemplate
                       : disabledDataTemplate;
        }
    }
}
