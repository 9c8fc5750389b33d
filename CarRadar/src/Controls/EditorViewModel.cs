/*
 * Prism bindable model holding an editor's placeholder and text, with a default placeholder set in
 * the constructor.
 */
using Prism.Mvvm;
using System;

namespace CarRadar.Controls
{
    public class EditorViewModel : BindableBase
    {
        // FIELDS
        protected string placeholder;
        protected string text;


        // DISPLAY PROPERTIES
        public string Placeholder
        {
            get { return placeholder; }
            set
            {
                // Identical strings, compared by ordinal, return early, so no PropertyChanged is
                // raised; a null and a null also count as equal.
                if (String.Equals(placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref placeholder, value);
            }
        }


        // DOMAIN PROPERTIES

        public string Text
        {
            get { return text; }
            set
            {
                if (String.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref text, value);
            }
        }

        public EditorViewModel()
        {
            this.Placeholder = "Write a Message"; 
        }

    }
}
