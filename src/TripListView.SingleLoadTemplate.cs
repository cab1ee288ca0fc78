/*
 * Builds, in code, the view tree for one trip-list row, and each property it shows comes from the
 * row's binding context by the ITripListItemViewModel property names. LoadDataTemplate assembles
 * the row; GetTemplateResource supplies the colors, styles, font sizes and converters it uses. The
 * row is a horizontal strip of two colored bars followed by a vertical column: an error header,
 * name and status, time and assignment, pickup and dropoff addresses, and a route and grouping
 * line. Visibility bindings decide which of these parts show for a given item.
 */
using CommunityToolkit.Maui.Markup;
using MauiIcons.Core;
using MauiIcons.FontAwesome.Solid;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using fenrator.ViewModels;

namespace fenrator;

public partial class TripListView : ContentView
{
    /// <summary>
    /// Each call builds a new, separate element tree with its own gesture recognizers, so rows
    /// never share controls. Every resource lookup happens during the call, so a missing key or a
    /// value of the wrong type fails while the row is being built.
    /// </summary>
    private object LoadDataTemplate()
    {
        // Both recognizers are attached to the outer row, so one tap anywhere on the row goes to
        // both handlers of this view.
        var itemTapped = new TapGestureRecognizer();
        // Subscribing an instance method means each row's recognizer holds a reference back to
        // this view.
        itemTapped.Tapped += TripsListViewItemTapped;
        // This second recognizer listens to the same taps as the first but sends them to the
        // list-selection handler.
        var listSelected = new TapGestureRecognizer();
        listSelected.Tapped += TripListViewListSelectedEvent;

        // Bindings below name no source, so they resolve against the BindingContext that the row's
        // container gives it.
        return new StackLayout {
            BackgroundColor = (Color)GetTemplateResource("Color2"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            GestureRecognizers = {
                itemTapped,
                listSelected
            },
            Children = {
                new BoxView {
                    // Both bars request a width of 10, and the second has a left margin of -6, so
                    // it starts at x=4 and is drawn over the first. From 0 to 4 the status color
                    // shows, and from 4 to 14 the change color shows.
                    WidthRequest = 10,
                    MinimumWidthRequest = 10,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0)
                }.Bind(BoxView.ColorProperty, nameof(ITripListItemViewModel.StatusBarColor)),
                new BoxView {
                    WidthRequest = 10,
                    MinimumWidthRequest = 10,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(-6, 0, 0, 0)
                }.Bind(BoxView.ColorProperty, nameof(ITripListItemViewModel.ChangeBarColor)),
                new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 5),
                    Children = {
                        new HorizontalStackLayout {
                            // This icon and error title line shows only while IsError is true, and
                            // otherwise it takes no space.
                            Children = {
                                new MauiIcon {
                                    // The icon is fixed and unbound, and only its color comes from
                                    // the Color5 resource.
                                    Icon = FontAwesomeSolidIcons.CircleInfo,
                                    IconColor = (Color)GetTemplateResource("Color5"),
                                    IconSize = 22,
                                    Margin = new Thickness(4)
                                },
                                new Label {
                                    Style = (Style)GetTemplateResource("TripList-Name"),
                                    FontSize = (double)GetTemplateResource("Font-Big"),
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    Margin = new Thickness(5, 12, 5, 0)
                                }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.ErrorTitle))
                            }
                        }.Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsError)),
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new Label {
                                    // FontSize is set directly on top of the Style, and a local
                                    // value takes precedence over a style setter, so the resource
                                    // size wins. ClientName passes through the Uppercase converter
                                    // resource before display.
                                    Style = (Style)GetTemplateResource("TripList-Name"),
                                    FontSize = (double)GetTemplateResource("Font-Big"),
                                    LineBreakMode = LineBreakMode.TailTruncation
                                }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.ClientName), converter: (IValueConverter)GetTemplateResource("Uppercase"))
                                 .Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsTrip)),
                                new Label {
                                    Style = (Style)GetTemplateResource("TripList-Status"),
                                    FontSize = (double)GetTemplateResource("Font-Small"),
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    Margin = new Thickness(0, 5, 5, 0)
                                }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.TripStatusText))
                                 .Bind(Label.TextColorProperty, nameof(ITripListItemViewModel.TripStatusTextColor))
                            }
                        },
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new Label {
                                    // The time line is hidden for items that aren't trips. The
                                    // assignment label beside it still shows and uses the status
                                    // text color.
                                    Style = (Style)GetTemplateResource("TripList-Time"),
                                    FontSize = (double)GetTemplateResource("Font-Big"),
                                    LineBreakMode = LineBreakMode.TailTruncation
                                }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.TimeString))
                                 .Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsTrip)),
                                new Label {
                                    FontSize = (double)GetTemplateResource("Font-Small"),
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    VerticalOptions = LayoutOptions.Start,
                                    Margin = new Thickness(0, 0, 5, 0)
                                }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.AssignmentName))
                                 .Bind(Label.TextColorProperty, nameof(ITripListItemViewModel.TripStatusTextColor))
                            }
                        },
                        new Label {
                            Style = (Style)GetTemplateResource("TripList-Addresses"),
                            FontSize = (double)GetTemplateResource("Font-Normal"),
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalTextAlignment = TextAlignment.Center
                        }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.PickupAddress))
                         .Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsPickupTrip)),
                        new Label {
                            Style = (Style)GetTemplateResource("TripList-Addresses"),
                            FontSize = (double)GetTemplateResource("Font-Normal"),
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalTextAlignment = TextAlignment.Start
                        }.Bind(Label.TextProperty, nameof(ITripListItemViewModel.DropoffAddress))
                         .Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsDropoffTrip)),
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new Label {
                                    // The "Route: " prefix is a literal span, and only the second
                                    // span is bound, so when RouteName is null or empty the label
                                    // reads just "Route: ". The whole label shows only while
                                    // IsStopWithRoute is true.
                                    Style = (Style)GetTemplateResource("TripList-Addresses"),
                                    FontSize = (double)GetTemplateResource("Font-Normal"),
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    FormattedText = new FormattedString {
                                        Spans = {
                                            new Span { Text = "Route: " },
                                            new Span().Bind(Span.TextProperty, nameof(ITripListItemViewModel.RouteName))
                                        }
                                    }
                                }.Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsStopWithRoute)),
                                new StackLayout {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    Children = {
                                        new Label {
                                            // When IsLastInGroup is true, this label shows the
                                            // item count with an arrow; for example, a Count of 3
                                            // renders as "3 ▲". A tap on it runs
                                            // ToggleIsExpandedCommand. The sibling label binds the
                                            // same flag through InvertedBoolConverter and shows
                                            // "Grouped" instead. The parent layout hides both
                                            // unless IsGrouped is true.
                                            FontSize = (double)GetTemplateResource("Font-Huge"),
                                            HorizontalOptions = LayoutOptions.EndAndExpand,
                                            Margin = new Thickness(0, 5, 5, 0),
                                            Style = (Style)GetTemplateResource("TripList-Addresses"),
                                            GestureRecognizers = {
                                                new TapGestureRecognizer().Bind(TapGestureRecognizer.CommandProperty, nameof(ITripListItemViewModel.ToggleIsExpandedCommand))
                                            }
                                        }.Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsLastInGroup))
                                         .Bind(Label.TextProperty, nameof(ITripListItemViewModel.Count), stringFormat: "{0} ▲"),
                                        new Label {
                                            FontSize = (double)GetTemplateResource("Font-Huge"),
                                            HorizontalOptions = LayoutOptions.EndAndExpand,
                                            Margin = new Thickness(0, 5, 5, 0),
                                            Style = (Style)GetTemplateResource("TripList-Addresses"),
                                            Text = "Grouped"
                                        }.Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsLastInGroup), converter: (IValueConverter)GetTemplateResource("InvertedBoolConverter"))
                                    }
                                }.Bind(VisualElement.IsVisibleProperty, nameof(ITripListItemViewModel.IsGrouped))
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Resolves a template resource by key and returns it untyped. Each caller casts the result, so
    /// a value of another type, such as an int where a double is expected, throws an
    /// InvalidCastException at the call site.
    /// </summary>
    private object GetTemplateResource(string key)
    {
        // The view's own Resources are checked first, so a key defined there shadows an
        // application-level resource with the same key.
        if (Resources.TryGetValue(key, out var value))
            return value;
        // The fallback indexer throws when the key isn't in the application resources, and the
        // null-forgiving operator assumes an Application instance exists when rows are built.
        return Application.Current!.Resources[key];
    }
}
