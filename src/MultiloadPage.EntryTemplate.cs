/*
 * Builds, in code, the data template for one row of the page's list: a grid whose auto-width first
 * column holds a tappable area with a selection label, the uppercased client name and a no-show
 * note, and whose last column holds a signature button. Each row binds to its item's Selected,
 * CanSelect, FormattedClientName, IsNoShow and signature-button properties. Fonts, colours,
 * converters and the button style come from FindTemplateResource, which checks the page's
 * resources before the application's. Tapping the row's left area calls ToggleCheckbox, and the
 * button calls OnSignatureButtonClicked.
 */
namespace fenrator
{
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Graphics;

    public partial class MultiloadPage : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each row, so every row gets its own controls, name scope
            // and event subscriptions.
            return new DataTemplate(() =>
            {
                // The middle star column stays empty and takes up the spare width, which pushes
                // the button in column 2 to the right edge.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    },
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Auto)
                    },
                    Margin = new Thickness(0, 4)
                };

                var checkLabel = new Label();
                // A fresh scope per row lets every row register the same name "chkSelected"
                // without clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                ((INameScope)nameScope).RegisterName("chkSelected", checkLabel);
                if (checkLabel.StyleId == null)
                    checkLabel.StyleId = "chkSelected";

                // The border is the tap target for the whole left part of the row, holding all
                // three labels.
                var border = new Border
                {
                    BackgroundColor = Colors.Transparent
                };
                Grid.SetColumn(border, 0);
                Grid.SetRow(border, 0);

                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizer.Tapped += ToggleCheckbox;
                border.GestureRecognizers.Add(tapGestureRecognizer);

                var horizontalStackLayout = new HorizontalStackLayout();

                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanSelect"));
                checkLabel.ClassId = "chkSelected";
                checkLabel.Margin = new Thickness(10, 0, 10, 0);
                // The converter stored under "b2c" turns the item's Selected value into the
                // label's text, and the binding is two-way.
                checkLabel.SetBinding(Label.TextProperty, new Binding("Selected", BindingMode.TwoWay, (IValueConverter)FindTemplateResource("b2c")));
                checkLabel.FontFamily = (string)FindTemplateResource("FontAwesome-Regular");
                // FindTemplateResource returns null for a missing key, and unboxing null to double
                // throws when a row is built; the string and Color casts would just yield null.
                checkLabel.FontSize = (double)FindTemplateResource("Font-Giant");
                checkLabel.TextColor = (Color)FindTemplateResource("Color1");
                checkLabel.WidthRequest = 20;
                // Lets taps on the label reach the border's tap recognizer.
                checkLabel.InputTransparent = true;
                horizontalStackLayout.Children.Add(checkLabel);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("FormattedClientName", converter: (IValueConverter)FindTemplateResource("Uppercase")));
                nameLabel.TextColor = (Color)FindTemplateResource("Color1");
                nameLabel.FontFamily = (string)FindTemplateResource("Montserrat-Regular");
                nameLabel.FontSize = (double)FindTemplateResource("Font-Big");
                nameLabel.Margin = new Thickness(10, 0, 0, 0);
                // These two triggers show the name plain while Selected matches "True" and struck
                // through while it matches "False".
                nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Selected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.None }
                    }
                });
                nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Selected"),
                    Value = "False",
                    Setters =
                    {
                        new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Strikethrough }
                    }
                });
                horizontalStackLayout.Children.Add(nameLabel);

                var noShowLabel = new Label();
                // The fixed "(No Show)" text appears only while the item's IsNoShow is true.
                noShowLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNoShow"));
                noShowLabel.Text = "(No Show)";
                noShowLabel.TextColor = (Color)FindTemplateResource("Color1");
                noShowLabel.FontFamily = (string)FindTemplateResource("Montserrat-Regular");
                noShowLabel.FontSize = (double)FindTemplateResource("Font-Big");
                noShowLabel.Margin = new Thickness(10, 0, 0, 0);
                horizontalStackLayout.Children.Add(noShowLabel);

                border.Content = horizontalStackLayout;
                grid.Children.Add(border);

                var button = new Button();
                Grid.SetColumn(button, 2);
                Grid.SetRow(button, 0);
                button.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SignatureButtonColor"));
                button.Clicked += OnSignatureButtonClicked;
                button.HeightRequest = 32;
                button.ImageSource = ImageSource.FromFile("signature_icon.png");
                button.SetBinding(VisualElement.IsVisibleProperty, new Binding("ClientSignatureButtonVisible"));
                button.Padding = new Thickness(4);
                // Values set directly on the button, such as padding and size, take precedence
                // over the same properties in this style.
                button.Style = (Style)FindTemplateResource("TripDetails-Sig-Button");
                button.WidthRequest = 32;
                grid.Children.Add(button);

                return grid;
            });
        }

        /// <summary>
        /// Page resources are searched first, so a page key overrides an application key of the
        /// same name; null is returned when neither has it.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
