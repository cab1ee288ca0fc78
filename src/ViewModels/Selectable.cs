/*
 * Holds one value for the unselected state and one for the selected state.
 */
namespace fenrator.ViewModels
{
    public class Selectable<T>
    {
        /// <summary>
        /// Uses the same value for both states.
        /// </summary>
        public Selectable(T value) : this(value, value)
        {
        }

        public Selectable(T unselected, T selected)
        {
            Unselected = unselected;
            Selected = selected;
        }

        public T Selected { get; }

        public T Unselected { get; }
    }
}
