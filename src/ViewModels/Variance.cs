namespace fenrator.ViewModels
{
    public class Variance
    {
        public string Prop { get; set; }
        public object valA { get; set; }
        public object valB { get; set; }
        public int order { get; set; }
    }
}
