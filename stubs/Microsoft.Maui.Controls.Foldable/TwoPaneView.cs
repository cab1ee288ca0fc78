// Stand-in for Microsoft.Maui.Controls.Foldable (not served here): TwoPaneView lays out two panes
// side by side in wide mode, and shows only the pane with priority in a single-pane mode.
namespace Microsoft.Maui.Controls.Foldable
{
    public enum TwoPaneViewPriority { Pane1, Pane2 }

    public enum TwoPaneViewWideModeConfiguration { SinglePane, LeftRight, RightLeft }

    public enum TwoPaneViewTallModeConfiguration { SinglePane, TopBottom, BottomTop }

    public class TwoPaneView : Grid
    {
        public static readonly BindableProperty PanePriorityProperty = Create(nameof(PanePriority), TwoPaneViewPriority.Pane1);
        public static readonly BindableProperty WideModeConfigurationProperty = Create(nameof(WideModeConfiguration), TwoPaneViewWideModeConfiguration.LeftRight);
        public static readonly BindableProperty TallModeConfigurationProperty = Create(nameof(TallModeConfiguration), TwoPaneViewTallModeConfiguration.TopBottom);
        public static readonly BindableProperty MinWideModeWidthProperty = Create(nameof(MinWideModeWidth), 641d);
        public static readonly BindableProperty MinTallModeHeightProperty = Create(nameof(MinTallModeHeight), 641d);

        readonly ContentView pane1 = new();
        readonly ContentView pane2 = new();

        public TwoPaneView()
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star));
            Add(pane1);
            Add(pane2);
            UpdateMode();
        }

        public View Pane1 { get => pane1.Content; set => pane1.Content = value; }
        public View Pane2 { get => pane2.Content; set => pane2.Content = value; }

        public GridLength Pane1Length { get; set; } = GridLength.Star;
        public GridLength Pane2Length { get; set; } = GridLength.Star;

        public TwoPaneViewPriority PanePriority
        {
            get => (TwoPaneViewPriority)GetValue(PanePriorityProperty);
            set => SetValue(PanePriorityProperty, value);
        }

        public TwoPaneViewWideModeConfiguration WideModeConfiguration
        {
            get => (TwoPaneViewWideModeConfiguration)GetValue(WideModeConfigurationProperty);
            set => SetValue(WideModeConfigurationProperty, value);
        }

        public TwoPaneViewTallModeConfiguration TallModeConfiguration
        {
            get => (TwoPaneViewTallModeConfiguration)GetValue(TallModeConfigurationProperty);
            set => SetValue(TallModeConfigurationProperty, value);
        }

        public double MinWideModeWidth
        {
            get => (double)GetValue(MinWideModeWidthProperty);
            set => SetValue(MinWideModeWidthProperty, value);
        }

        public double MinTallModeHeight
        {
            get => (double)GetValue(MinTallModeHeightProperty);
            set => SetValue(MinTallModeHeightProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateMode();
        }

        static BindableProperty Create<T>(string name, T defaultValue) =>
            BindableProperty.Create(name, typeof(T), typeof(TwoPaneView), defaultValue,
                propertyChanged: (bindable, _, _) => ((TwoPaneView)bindable).UpdateMode());

        /// <summary>
        /// Wide when laid out at least MinWideModeWidth across, tall otherwise. Two panes stand
        /// side by side; a single pane shows the one with priority.
        /// </summary>
        void UpdateMode()
        {
            var wide = Width >= MinWideModeWidth;
            var single = wide
                ? WideModeConfiguration == TwoPaneViewWideModeConfiguration.SinglePane
                : TallModeConfiguration == TwoPaneViewTallModeConfiguration.SinglePane;
            SetColumn((BindableObject)pane2, single ? 0 : 1);
            SetColumnSpan((BindableObject)pane1, single ? 2 : 1);
            SetColumnSpan((BindableObject)pane2, single ? 2 : 1);
            pane1.IsVisible = !single || PanePriority == TwoPaneViewPriority.Pane1;
            pane2.IsVisible = !single || PanePriority == TwoPaneViewPriority.Pane2;
        }
    }

    public static class HostBuilderExtensions
    {
        public static MauiAppBuilder UseFoldable(this MauiAppBuilder builder) => builder;
    }
}
