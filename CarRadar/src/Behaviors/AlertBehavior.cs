/*
 * Shows each string added to the binding context's Alerts collection as a fading orange-red banner
 * inside the attached Grid. The behavior subscribes to the collection when it is attached, and
 * again whenever the binding context becomes an IAlertable, dropping the previous view model
 * first. When items are added and no run is in progress, the new items are shown one after
 * another. Each banner fades in, stays, fades out, and is removed both from the grid and from
 * Alerts. Alerts still left after a pass are shown recursively before IsShowing is cleared.
 */
using CarRadar.ViewModels.Base;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CarRadar.Behaviors
{
    public class AlertBehavior : Behavior<Grid>
    {
        private Grid _bindable;
        private IAlertable _vm;
        /// <summary>
        /// Set for the whole of a display run, so only one ShowMessages loop works on the grid at a
        /// time.
        /// </summary>
        private bool _isShowing;

        public bool IsShowing
        {
            get => _isShowing; private set
            {
                if (_isShowing == value) return;

                _isShowing = value;

                OnPropertyChanged(nameof(IsShowing));
            }
        }

        /// <summary>
        /// The Alerts collection is hooked at once when the binding context already is an
        /// IAlertable, and again whenever the binding context changes to one.
        /// </summary>
        protected override void OnAttachedTo(Grid bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.BindingContextChanged += Bindable_BindingContextChanged;
            Attach(bindable);
        }

        private void Bindable_BindingContextChanged(object sender, System.EventArgs e)
        {
            var bindable = sender as Grid;

            Attach(bindable);
        }

        private void Attach(Grid bindable)
        {
            // A binding context that is not an IAlertable leaves any earlier subscription and grid
            // in place.
            if (!(bindable.BindingContext is IAlertable))
                return;

            // Unhooks the old view model, so its later alerts no longer draw into this grid.
            if (_vm != null)
                _vm.Alerts.CollectionChanged -= Alerts_CollectionChanged;

            _vm = bindable.BindingContext as IAlertable;
            _vm.Alerts.CollectionChanged += Alerts_CollectionChanged;

            _bindable = bindable;
        }

        protected override void OnDetachingFrom(Grid bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.BindingContextChanged -= Bindable_BindingContextChanged;

            if (_vm == null)
                return;

            _vm.Alerts.CollectionChanged -= Alerts_CollectionChanged;
        }

        private async void Alerts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, including the Remove calls made in
            // ShowMessages, so those events never start a run.
            var list = e.NewItems;

            if (list == null)
                return;

            // Alerts added during a run are skipped here and are picked up by the Any() check at
            // the end of ShowMessages.
            if (IsShowing) return;

            IsShowing = true;

            await ShowMessages(list);
        }

        private async Task ShowMessages(IList messages)
        {
            foreach (string message in messages)
            {
                var popup = new Grid
                {
                    Opacity = 0,
                    BackgroundColor = Color.OrangeRed,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                popup.Children.Add(new Label() { Text = message, TextColor = Color.WhiteSmoke, Margin = new Thickness(8, 4) });

                _bindable.Children.Add(popup);

                popup.Animate("showError", d => popup.Opacity = d, 0, 1, length: 450);

                // Counted from the start of the 450 ms fade-in, so the banner is fully opaque for
                // about 2000 ms and each message takes about 2900 ms in all.
                await Task.Delay(2450);

                popup.Animate("hideError", d => popup.Opacity = d, 1, 0, length: 450);

                await Task.Delay(450);

                _bindable.Children.Remove(popup);
                _vm.Alerts.Remove(message);
            }

            // Catches messages added while this pass was running; ToList snapshots them because
            // the loop removes items from Alerts.
            if (_vm.Alerts.Any())
            {
                await ShowMessages(_vm.Alerts.ToList());
            }
            IsShowing = false;
        }
    }
}
