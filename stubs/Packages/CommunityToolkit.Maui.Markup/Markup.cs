// Stand-in for CommunityToolkit.Maui.Markup (not served here): the fluent helpers the app's
// code-built views call. Bindings are ordinary MAUI bindings.
using System.Linq.Expressions;

namespace CommunityToolkit.Maui.Markup
{
    public static class BindableObjectExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".",
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null, object targetNullValue = null, object fallbackValue = null)
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source)
            {
                TargetNullValue = targetNullValue,
                FallbackValue = fallbackValue
            });
            return bindable;
        }

        /// <summary>Binds to the property path that the getter reads from the binding context.</summary>
        public static TBindable Bind<TBindable, TBindingContext, TSource>(this TBindable bindable, BindableProperty targetProperty,
            Expression<Func<TBindingContext, TSource>> getter, Action<TBindingContext, TSource> setter = null,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, TBindingContext source = default)
            where TBindable : BindableObject
        {
            // The setter is never used here, unlike the toolkit's typed binding, and a plain path
            // is built from the member chain instead. For example, vm => vm.Trip.Name pushes Name
            // then Trip and joins to "Trip.Name". A body that is not a member access, such as a
            // method call or a boxing conversion, stops the walk at once and gives ".", which
            // binds to the context itself.
            var members = new Stack<string>();
            for (var node = getter.Body; node is MemberExpression member; node = member.Expression)
            {
                members.Push(member.Member.Name);
            }

            var path = members.Count == 0 ? "." : string.Join(".", members);

            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }
    }

    public static class ElementExtensions
    {
        public static TView Row<TView>(this TView view, int row) where TView : BindableObject
        {
            Grid.SetRow(view, row);
            return view;
        }

        public static TView Column<TView>(this TView view, int column) where TView : BindableObject
        {
            Grid.SetColumn(view, column);
            return view;
        }

        public static TView Margin<TView>(this TView view, Thickness margin) where TView : View
        {
            view.Margin = margin;
            return view;
        }

        public static TView Style<TView>(this TView view, Style style) where TView : VisualElement
        {
            view.Style = style;
            return view;
        }

        public static TView Width<TView>(this TView view, double width) where TView : VisualElement
        {
            view.WidthRequest = width;
            return view;
        }

        public static TView Text<TView>(this TView view, string text) where TView : BindableObject, IText
        {
            view.SetValue(TextProperty(view), text);
            return view;
        }

        public static TView TextColor<TView>(this TView view, Color color) where TView : BindableObject, ITextStyle
        {
            // Only Label and Button are handled, and any other view throws NotSupportedException;
            // the toolkit's extension sets the colour on every text-styled element.
            view.SetValue(view switch { Label => Label.TextColorProperty, Button => Button.TextColorProperty, _ => throw Unsupported(view) }, color);
            return view;
        }

        public static TView Font<TView>(this TView view, string family = null, double? size = null, bool bold = false, bool italic = false)
            where TView : BindableObject, ITextStyle
        {
            var (familyProperty, sizeProperty, attributesProperty) = view switch
            {
                Label => (Label.FontFamilyProperty, Label.FontSizeProperty, Label.FontAttributesProperty),
                Button => (Button.FontFamilyProperty, Button.FontSizeProperty, Button.FontAttributesProperty),
                _ => throw Unsupported(view)
            };
            if (family != null)
            {
                view.SetValue(familyProperty, family);
            }

            if (size != null)
            {
                view.SetValue(sizeProperty, size.Value);
            }

            view.SetValue(attributesProperty, (bold ? FontAttributes.Bold : FontAttributes.None) | (italic ? FontAttributes.Italic : FontAttributes.None));
            return view;
        }

        static BindableProperty TextProperty(BindableObject view) =>
            view switch { Label => Label.TextProperty, Button => Button.TextProperty, _ => throw Unsupported(view) };

        static NotSupportedException Unsupported(BindableObject view) => new($"{view.GetType().Name} is not supported");
    }

    public static class GridRowsColumns
    {
        public static GridLength Auto => GridLength.Auto;

        public static GridLength Star => GridLength.Star;

        public static class Rows
        {
            public static RowDefinitionCollection Define(params GridLength[] heights) =>
                new(heights.Select(h => new RowDefinition(h)).ToArray());
        }

        public static class Columns
        {
            public static ColumnDefinitionCollection Define(params GridLength[] widths) =>
                new(widths.Select(w => new ColumnDefinition(w)).ToArray());
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder) => builder;
    }
}
