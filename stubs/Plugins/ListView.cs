// Stand-in for Syncfusion's SfListView and licence registration (Syncfusion.Xamarin.SfListView), whose
// renderers are not rebuilt: a plain Xamarin.Forms layout that builds one view per item with its
// ItemTemplate. The licence check stays in force: no key is accepted.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) =>
            Console.WriteLine("Syncfusion licence: the key is not valid.");
    }
}

namespace Syncfusion.ListView.XForms
{
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) => ItemData = itemData;

        public object ItemData { get; }
    }

    public class SfListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (list, old, items) => ((SfListView)list).OnItemsSourceChanged(old as INotifyCollectionChanged, items as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView),
            propertyChanged: (list, old, template) => ((SfListView)list).Build());
        /// <summary>
        /// Nothing here runs TapCommand; Syncfusion's list runs it when an item is tapped.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }

        private void OnItemsSourceChanged(INotifyCollectionChanged old, INotifyCollectionChanged items)
        {
            if (old != null) old.CollectionChanged -= OnCollectionChanged;
            if (items != null) items.CollectionChanged += OnCollectionChanged;
            Build();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        /// <summary>
        /// Every change rebuilds one view per item at once, with none of the virtualization or
        /// scrolling of Syncfusion's list.
        /// </summary>
        private void Build()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
