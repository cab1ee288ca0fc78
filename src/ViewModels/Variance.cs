/*
 * Records a property's old and new value, with an order number.
 */
namespace fenrator.ViewModels
{
    public class Variance
    {
        public string Prop { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public int order { get; set; }
    }
}
