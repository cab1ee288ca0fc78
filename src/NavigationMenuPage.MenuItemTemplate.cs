/*
 * Builds, in code, the visual tree for one navigation menu entry: a grid with a thin selection
 * strip, a highlight box, and an icon and text label bound to the entry's properties.
 * LoadDataTemplate creates the controls and bindings and gets colors, fonts, sizes and a converter
 * through FindResource. FindResource searches the parentValues elements in array order, then
 * application resources. parentValues must be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using MauiIcons.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace fenrator {

    public partial class NavigationMenuPage : ContentPage {

        private sealed partial class MenuItemTemplate {
            /// <summary>
            /// Elements whose resource dictionaries are searched first, in array order. If this is
            /// null, FindResource throws when it enumerates it.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate() {
                var grid = new Grid();
                // Column 0 is a fixed 5-unit strip for the selection bar, and column 1 takes all
                // remaining width.
                grid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(5)), new ColumnDefinition(GridLength.Star));
                grid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto));
                grid.Padding = new Thickness(0, 0, 0, 0);
                // Paths are relative, so every binding here resolves against the menu item set as
                // the template's BindingContext.
                grid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));
                grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                var selectColorSegment = new BoxView();
                Grid.SetColumn(selectColorSegment, 0);
                Grid.SetRow(selectColorSegment, 0);
                selectColorSegment.Color = (Color)FindResource("Color3");
                // The strip and the highlight box share the IsSelected binding, so they appear and
                // disappear together.
                selectColorSegment.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                grid.Children.Add(selectColorSegment);

                var selectedColorSegment = new BoxView();
                Grid.SetColumn(selectedColorSegment, 1);
                Grid.SetRow(selectedColorSegment, 0);
                selectedColorSegment.Color = (Color)FindResource("Color6");
                selectedColorSegment.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                // Insets the highlight 5 units from each side of column 1.
                selectedColorSegment.Margin = new Thickness(5, 0, 5, 0);
                grid.Children.Add(selectedColorSegment);

                var hStackLayout = new HorizontalStackLayout();
                Grid.SetColumn(hStackLayout, 1);
                Grid.SetRow(hStackLayout, 0);
                hStackLayout.Margin = new Thickness(20, 0, 0, 0);
                hStackLayout.HorizontalOptions = LayoutOptions.Fill;
                hStackLayout.VerticalOptions = LayoutOptions.Center;

                var iconBorder = new Border();
                iconBorder.WidthRequest = 40.0;
                iconBorder.VerticalOptions = LayoutOptions.Center;
                // Label entries (IsLabel true) hide the whole 40-unit icon slot, and the
                // horizontal stack then starts the text at its left margin.
                iconBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLabel", converter: (IValueConverter)FindResource("InvertedBoolConverter")));
                iconBorder.StrokeThickness = 0.0;

                var icon = new MauiIcon();
                icon.SetBinding(MauiIcon.IconProperty, new Binding("Icon"));
                icon.SetValue(MauiIcon.IconColorProperty, FindResource("Color9"));
                icon.SetValue(MauiIcon.IconSizeProperty, 22.0);
                // Only the icon hides when HasIcon is false, so the Border keeps its 40-unit width
                // and the text stays aligned with entries that have icons.
                icon.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasIcon"));
                icon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                icon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                iconBorder.SetValue(Border.ContentProperty, icon);
                hStackLayout.Children.Add(iconBorder);

                var textLabel = new Label();
                textLabel.VerticalOptions = LayoutOptions.Center;
                textLabel.HeightRequest = 40.0;
                textLabel.SetBinding(Label.TextProperty, new Binding("DisplayName"));
                textLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                textLabel.FontFamily = (string)FindResource("Montserrat-Regular");
                textLabel.HorizontalOptions = LayoutOptions.Start;
                textLabel.HorizontalTextAlignment = TextAlignment.Start;
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                textLabel.FontSize = (double)FindResource("Font-Large");
                hStackLayout.Children.Add(textLabel);

                // Added after the highlight box in the same cell, so the content draws on top of
                // it.
                grid.Children.Add(hStackLayout);
                return grid;
            }

            /// <summary>
            /// Returns the first match, skipping parents that are not VisualElements. If no parent
            /// and no application resource has the key, it throws KeyNotFoundException, and
            /// LoadDataTemplate fails with it. The casts at each call site throw if the stored
            /// value has another type.
            /// </summary>
            object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
