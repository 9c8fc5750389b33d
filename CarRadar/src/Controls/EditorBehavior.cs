/*
 * Uses the editor's own Text as the placeholder. Focus, unfocus and changes to Text or Placeholder
 * each run a check that swaps between the placeholder and empty text.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CarRadar.Controls
{
    /// <summary>
    /// Shows the placeholder as the editor's text while it is empty and unfocused, clears it on
    /// focus and puts it back when the editor is left empty.
    /// </summary>
    public class EditorBehavior : Behavior<Editor>
    {
        protected override void OnAttachedTo(Editor bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Focused += Editor_Focused;
            bindable.Unfocused += Editor_Unfocused;
            bindable.PropertyChanged += Editor_PropertyChanged;
        }

        protected override void OnDetachingFrom(Editor bindable)
        {
            bindable.Focused -= Editor_Focused;
            bindable.Unfocused -= Editor_Unfocused;
            bindable.PropertyChanged -= Editor_PropertyChanged;

            base.OnDetachingFrom(bindable);
        }

        private void Editor_Focused(object sender, FocusEventArgs e)
        {
            var editor = (Editor)sender;

            // Text equal to the placeholder is taken as the shown placeholder, so text the user
            // typed that matches it is also cleared on focus.
            if (editor.Text == editor.Placeholder)
                editor.Text = string.Empty;
        }

        private void Editor_Unfocused(object sender, FocusEventArgs e)
        {
            ShowPlaceholder((Editor)sender);
        }

        private void Editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Text that ShowPlaceholder assigns comes back through this handler; on the second
            // pass Text is non-empty or unchanged, so it stops there.
            if (e.PropertyName == Editor.TextProperty.PropertyName || e.PropertyName == Editor.PlaceholderProperty.PropertyName)
                ShowPlaceholder((Editor)sender);
        }

        private static void ShowPlaceholder(Editor editor)
        {
            // While the editor is focused, empty text stays empty so the user can type; the
            // placeholder returns at unfocus.
            if (string.IsNullOrEmpty(editor.Text) && !editor.IsFocused)
                editor.Text = editor.Placeholder;
        }
    }
}
