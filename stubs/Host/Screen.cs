// Part of the host stand-in (stubs/Host): the phone's screen in text. It lists what is visible on
// the top page, popup and dialog, names each view by its x:Name, and finds what a finger taps.
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Views;
using SkiaSharp.Views.Maui.Controls;

namespace fenrator.Stubs.Host;

/// <summary>One visible thing on screen: a view with its name and text, or a list row.</summary>
public sealed record Hit(Element Element, string Name, string Text, int Depth);

internal sealed class Screen
{
    private readonly ConditionalWeakTable<object, View> rows = new();

    /// <summary>The page on top: the top modal, the open flyout, or the navigation page's current page.</summary>
    public static Page TopPage(Window window)
    {
        var modal = window.Navigation.ModalStack.LastOrDefault();
        var page = modal ?? window.Page;
        while (true)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    continue;
                case NavigationPage navigation:
                    page = navigation.CurrentPage;
                    continue;
                default:
                    return page;
            }
        }
    }

    /// <summary>What is visible on the top layer: the newest popup, else the top page and its toolbar.</summary>
    public List<Hit> Visible(Window window)
    {
        var hits = new List<Hit>();
        if (Popup.Shown.LastOrDefault() is { } popup)
        {
            Walk(popup, hits, 0);
            return hits;
        }

        var page = TopPage(window);
        hits.Add(new Hit(page, page.StyleId, $"{page.GetType().Name}: {page.Title}", 0));
        if (window.Page is FlyoutPage && window.Navigation.ModalStack.Count == 0)
        {
            hits.Add(new Hit(window.Page, null, "[toolbar] menu", 1));
        }

        foreach (var item in page.ToolbarItems)
        {
            hits.Add(new Hit(item, item.StyleId, $"[toolbar] {item.Text ?? (item.IconImageSource as FileImageSource)?.File}", 1));
        }

        Walk(page, hits, 1);
        return hits;
    }

    public static string Render(IEnumerable<Hit> hits) =>
        string.Join(Environment.NewLine, hits.Select(h => new string(' ', h.Depth) + (h.Name == null ? h.Text : $"{h.Text}  #{h.Name}")));

    /// <summary>The x:Name, or for a view built in code the field of its page or view that holds it.</summary>
    private static string NameOf(Element element)
    {
        if ((element.StyleId ?? element.AutomationId ?? element.ClassId) is { } id)
        {
            return id;
        }

        for (var owner = element.Parent; owner != null; owner = owner.Parent)
        {
            if (owner is Page or ContentView)
            {
                var field = owner.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                    .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(owner) == element);
                if (field != null)
                {
                    return field.Name;
                }
            }
        }

        return null;
    }

    private void Walk(Element element, List<Hit> hits, int depth)
    {
        if (element is VisualElement { IsVisible: false })
        {
            return;
        }

        // A view on screen has been given its size, as the phone does when it first shows it.
        if (element is View { Width: < 0 } shown and not (Microsoft.Maui.ILayout or IContentView))
        {
            ((IView)shown).Arrange(new Rect(0, 0, Math.Max(shown.WidthRequest, 0), Math.Max(shown.HeightRequest, 0)));
        }

        var text = Describe(element);
        if (text != null)
        {
            hits.Add(new Hit(element, NameOf(element), text, depth));
        }

        if (element is CollectionView list)
        {
            var index = 0;
            foreach (var (_, view) in Items(list))
            {
                hits.Add(new Hit(view, null, $"[row {NameOf(list)} {index++}]", depth + 1));
                Walk(view, hits, depth + 2);
            }

            return;
        }

        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            Walk(child, hits, depth + 1);
        }
    }

    /// <summary>The list's rows as the phone would lay them out, each made once from its template.</summary>
    private IEnumerable<(object Item, View View)> Items(CollectionView list)
    {
        foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
        {
            var view = rows.GetValue(item, _ =>
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var row = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                row.BindingContext = item;
                row.Parent = list;
                return row;
            });
            yield return (item, view);
        }
    }

    private static string Describe(Element element) => element switch
    {
        Label label when label.FormattedText != null => $"[Label] {string.Concat(label.FormattedText.Spans.Select(s => s.Text))}",
        Label label when !string.IsNullOrEmpty(label.Text) => $"[Label] {label.Text}",
        Button button => $"[Button] {button.Text ?? (button.ImageSource as FileImageSource)?.File}{(button.IsEnabled ? "" : " (disabled)")}",
        Entry entry => $"[Entry] {(string.IsNullOrEmpty(entry.Text) ? $"({entry.Placeholder})" : entry.Text)}",
        SearchBar search => $"[SearchBar] {(string.IsNullOrEmpty(search.Text) ? $"({search.Placeholder})" : search.Text)}",
        Editor editor => $"[Editor] {editor.Text}",
        Switch toggle => $"[Switch] {(toggle.IsToggled ? "on" : "off")}{(toggle.IsEnabled ? "" : " (disabled)")}",
        CheckBox check => $"[CheckBox] {(check.IsChecked ? "checked" : "unchecked")}",
        Picker picker => $"[Picker] {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")} of {string.Join(" | ", picker.Items)}",
        ActivityIndicator { IsRunning: true } => "[busy]",
        RefreshView refresh => refresh.IsRefreshing ? "[RefreshView] refreshing" : "[RefreshView]",
        Image { Source: FileImageSource source } => $"[Image] {source.File}",
        DrawingView drawing => $"[DrawingView] {drawing.Lines.Count} lines{(drawing.IsEnabled ? "" : " (disabled)")}",
        SKCanvasView canvas => $"[Canvas] {CenterColor(canvas)}",
        _ => null
    };

    private static string CenterColor(SKCanvasView canvas)
    {
        // A canvas on the screen has been painted at least once, as a device paints it when shown.
        if (canvas.Snapshot == null)
        {
            canvas.InvalidateSurface();
        }

        using var bitmap = SkiaSharp.SKBitmap.FromImage(canvas.Snapshot);
        var color = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        return $"#{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
    }
}
