using Microsoft.Maui.Controls;

namespace fenrator.Behaviors
{
    /// <summary>
    /// Caps an Entry's text at MaxLength by trimming input after each change.
    /// </summary>
    class MaxLengthBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // Only the last character is removed per event; setting Text raises TextChanged again,
            // so the check repeats until the length fits. MaxLength defaults to 0; null text fits.
            if (entry.Text?.Length > MaxLength)
            {
                var text = entry.Text;
                text = text.Remove(text.Length - 1);
                entry.Text = text;
            }
        }
    }
}
