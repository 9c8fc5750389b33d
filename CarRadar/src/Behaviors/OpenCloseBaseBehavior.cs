/*
 * Base for behaviors that show and hide a view. Each real change of the bindable IsOpen calls the
 * subclass's Open or Close, but only while the behavior is attached. Attaching stores the view in
 * View, mirrors its binding context and then calls InitializeView. Detaching removes the handler
 * and clears View.
 */
using System;
using Xamarin.Forms;

namespace CarRadar.Behaviors
{
    /// <summary>
    /// Opens or closes its view when IsOpen changes. The behavior takes its view's BindingContext,
    /// so IsOpen can be bound in XAML.
    /// </summary>
    public abstract class OpenCloseBaseBehavior<T> : Behavior<T> where T : View
    {
        /// <summary>
        /// The default is false, and propertyChanged fires only when the value really changes, so
        /// an initial false never calls Close.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(OpenCloseBaseBehavior<T>), false, propertyChanged: OnIsOpenChanged);

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        protected T View { get; private set; }

        protected abstract void Open();

        protected abstract void Close();

        protected virtual void InitializeView()
        {
        }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            View = bindable;
            // The context is copied now and again on each later change, because a behavior does
            // not inherit its view's context.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += View_BindingContextChanged;

            // InitializeView runs last, so overrides can use View and the copied BindingContext.
            InitializeView();
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= View_BindingContextChanged;
            View = null;

            base.OnDetachingFrom(bindable);
        }

        private void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = View.BindingContext;
        }

        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (OpenCloseBaseBehavior<T>)bindable;

            // Changes pushed before attach or after detach are dropped, not replayed: an IsOpen
            // already true at attach opens nothing until it changes again.
            if (behavior.View == null)
                return;

            if ((bool)newValue)
                behavior.Open();
            else
                behavior.Close();
        }
    }
}
