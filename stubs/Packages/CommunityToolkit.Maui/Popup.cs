// Stand-in for CommunityToolkit.Maui (not served here): Popup and page.ShowPopupAsync, in the
// shape of the toolkit's releases for MAUI 8 that the app was written against. A popup shown is
// on screen above the page until it is closed; ShowPopupAsync completes with Close's result.
using System.Collections.ObjectModel;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        static readonly ObservableCollection<Popup> shown = new();
        static readonly object gate = new();

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.LightGray);

        TaskCompletionSource<object> closed;

        /// <summary>The colour behind the popup's content.</summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>The popups on screen, the topmost last.</summary>
        public static IReadOnlyList<Popup> Shown
        {
            get { lock (gate) return shown.ToList(); }
        }

        public static event EventHandler<Popup> Opened;

        public static event EventHandler<Popup> Dismissed;

        internal Task<object> Show(Page page)
        {
            closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Parent = page;
            lock (gate) shown.Add(this);
            Opened?.Invoke(this, this);
            return closed.Task;
        }

        public void Close(object result = null)
        {
            lock (gate)
            {
                if (!shown.Remove(this))
                {
                    return;
                }
            }

            Parent = null;
            Dismissed?.Invoke(this, this);
            closed?.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page; completes with the result given to Close.</summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
