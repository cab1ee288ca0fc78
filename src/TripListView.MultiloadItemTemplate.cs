/*
 * Builds in code the visual tree for one multi-load trip entry in a list. The entry has two parts:
 * a summary row, and a list of child entries that shows while the item's IsExpanded is true.
 * LoadDataTemplate makes a new tree on every call. It binds each element to properties of the item
 * in its BindingContext. It gets styles, fonts, colors, converters and the child template through
 * FindResource, which checks the owning TripListView's resources before the application's. The
 * root field must be set before LoadDataTemplate runs, because every resource lookup and both row
 * tap handlers go through it.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

#nullable disable
namespace fenrator
{
    public partial class TripListView : ContentView
    {
        private sealed partial class MultiloadItemTemplate
        {
            /// <summary>
            /// The owning view, used for resource lookup and as the target of the row's tap
            /// handlers. If it is null, LoadDataTemplate fails with a NullReferenceException at its
            /// first FindResource call.
            /// </summary>
            internal TripListView root;

            /// <summary>
            /// Returns a vertical StackLayout holding childList first and itemRow second. Which of
            /// the two is visible depends on IsExpanded, so toggling that flag swaps the displayed
            /// part without rebuilding the tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new StackLayout();

                // The expanded section. It is hidden while IsExpanded is false and renders one
                // entry per element of the item's ViewModels collection.
                var childList = new StackLayout();
                childList.HorizontalOptions = LayoutOptions.FillAndExpand;
                childList.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                childList.Orientation = StackOrientation.Vertical;
                childList.Padding = new Thickness(0);
                childList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ViewModels"));
                // The item template is a fixed resource shared by all child entries, so it is
                // assigned once with SetValue rather than bound per item.
                childList.SetValue(BindableLayout.ItemTemplateProperty, FindResource("SingleLoadTemplate"));
                childList.VerticalOptions = LayoutOptions.Start;
                container.Children.Add(childList);

                var itemRow = new StackLayout();
                itemRow.SetValue(VisualElement.BackgroundColorProperty, FindResource("Color2"));
                itemRow.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Visibility comes from the same IsExpanded flag that shows childList, passed
                // through the InvertedBoolConverter resource. A cast failure here throws if that
                // resource is not an IValueConverter.
                itemRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded", converter: (IValueConverter)FindResource("InvertedBoolConverter")));
                itemRow.Orientation = StackOrientation.Horizontal;
                itemRow.Padding = new Thickness(0);
                itemRow.VerticalOptions = LayoutOptions.FillAndExpand;

                // Two separate recognizers sit on the same row, so a single tap reaches both
                // TripsListViewItemTapped and TripListViewListSelectedEvent on root.
                var itemTapped = new TapGestureRecognizer();
                itemTapped.Tapped += root.TripsListViewItemTapped;
                itemRow.GestureRecognizers.Add(itemTapped);
                var itemSelected = new TapGestureRecognizer();
                itemSelected.Tapped += root.TripListViewListSelectedEvent;
                itemRow.GestureRecognizers.Add(itemSelected);

                var statusBar = new BoxView();
                statusBar.SetBinding(BoxView.ColorProperty, new Binding("StatusBarColor"));
                // Setting MinimumWidthRequest as well as WidthRequest keeps the 10-unit status
                // stripe from being squeezed when the details column takes the remaining width.
                statusBar.WidthRequest = 10;
                statusBar.MinimumWidthRequest = 10;
                statusBar.VerticalOptions = LayoutOptions.FillAndExpand;
                statusBar.HorizontalOptions = LayoutOptions.Start;
                statusBar.Margin = new Thickness(0);
                itemRow.Children.Add(statusBar);

                var changeBar = new BoxView();
                changeBar.SetBinding(BoxView.ColorProperty, new Binding("ChangeBarColor"));
                changeBar.WidthRequest = 10;
                changeBar.MinimumWidthRequest = 10;
                changeBar.VerticalOptions = LayoutOptions.FillAndExpand;
                changeBar.HorizontalOptions = LayoutOptions.Start;
                // The -6 left margin pulls the change stripe 6 units toward the status stripe, so
                // the two colored bars sit closer than the layout's spacing alone would place
                // them.
                changeBar.Margin = new Thickness(-6, 0, 0, 0);
                itemRow.Children.Add(changeBar);

                var details = new StackLayout();
                details.HorizontalOptions = LayoutOptions.FillAndExpand;
                details.VerticalOptions = LayoutOptions.FillAndExpand;
                details.Margin = new Thickness(0, 0, 0, 5);

                var headerRow = new StackLayout();
                headerRow.Orientation = StackOrientation.Horizontal;

                var clientName = new Label();
                clientName.SetBinding(Label.TextProperty, new Binding("ClientName", converter: (IValueConverter)FindResource("Uppercase")));
                clientName.Style = (Style)FindResource("TripList-Name");
                // FindResource returns object, so this unboxing cast throws InvalidCastException
                // unless the resource holds a double. The same applies to every font size below.
                clientName.FontSize = (double)FindResource("Font-Big");
                headerRow.Children.Add(clientName);

                var tripStatus = new Label();
                tripStatus.SetBinding(Label.TextProperty, new Binding("TripStatusText"));
                tripStatus.SetBinding(Label.TextColorProperty, new Binding("TripStatusTextColor"));
                tripStatus.Style = (Style)FindResource("TripList-Status");
                tripStatus.FontSize = (double)FindResource("Font-Small");
                // EndAndExpand gives the status label the leftover width of headerRow and pushes
                // its text to the right. Long text is cut at the end instead of wrapping.
                tripStatus.HorizontalOptions = LayoutOptions.EndAndExpand;
                tripStatus.LineBreakMode = LineBreakMode.TailTruncation;
                tripStatus.Margin = new Thickness(0, 5, 5, 0);
                headerRow.Children.Add(tripStatus);
                details.Children.Add(headerRow);

                var timeRow = new StackLayout();
                timeRow.Orientation = StackOrientation.Horizontal;

                var time = new Label();
                time.SetBinding(Label.TextProperty, new Binding("TimeString"));
                time.Style = (Style)FindResource("TripList-Time");
                time.FontSize = (double)FindResource("Font-Big");
                time.LineBreakMode = LineBreakMode.TailTruncation;
                timeRow.Children.Add(time);

                var assignment = new Label();
                assignment.SetBinding(Label.TextProperty, new Binding("AssignmentName"));
                // The assignment label uses the same TripStatusTextColor as the status label, so
                // both change color together.
                assignment.SetBinding(Label.TextColorProperty, new Binding("TripStatusTextColor"));
                assignment.FontSize = (double)FindResource("Font-Small");
                assignment.HorizontalOptions = LayoutOptions.EndAndExpand;
                assignment.LineBreakMode = LineBreakMode.TailTruncation;
                assignment.VerticalOptions = LayoutOptions.Start;
                assignment.Margin = new Thickness(0, 0, 5, 0);
                timeRow.Children.Add(assignment);
                details.Children.Add(timeRow);

                var pickupAddress = new Label();
                pickupAddress.SetBinding(Label.TextProperty, new Binding("PickupAddress"));
                pickupAddress.Style = (Style)FindResource("TripList-Addresses");
                pickupAddress.FontSize = (double)FindResource("Font-Normal");
                pickupAddress.LineBreakMode = LineBreakMode.TailTruncation;
                pickupAddress.VerticalTextAlignment = TextAlignment.Center;
                // Pickup and dropoff lines are shown independently through IsPickupTrip and
                // IsDropoffTrip. Either, both or neither can appear.
                pickupAddress.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPickupTrip"));
                details.Children.Add(pickupAddress);

                var dropoffAddress = new Label();
                dropoffAddress.SetBinding(Label.TextProperty, new Binding("DropoffAddress"));
                dropoffAddress.Style = (Style)FindResource("TripList-Addresses");
                dropoffAddress.FontSize = (double)FindResource("Font-Normal");
                dropoffAddress.LineBreakMode = LineBreakMode.TailTruncation;
                dropoffAddress.VerticalTextAlignment = TextAlignment.Start;
                dropoffAddress.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDropoffTrip"));
                details.Children.Add(dropoffAddress);

                var routeRow = new StackLayout();
                routeRow.Orientation = StackOrientation.Horizontal;

                var route = new Label();
                route.Style = (Style)FindResource("TripList-Addresses");
                route.FontSize = (double)FindResource("Font-Normal");
                route.LineBreakMode = LineBreakMode.TailTruncation;
                route.VerticalTextAlignment = TextAlignment.Start;
                route.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsStopWithRoute"));
                // The route text is built from a fixed "Route: " span plus a bold span bound to
                // RouteName. The whole label shows only when IsStopWithRoute is true.
                var routeText = new FormattedString();
                routeText.Spans.Add(new Span { Text = "Route: " });
                var routeName = new Span();
                routeName.SetBinding(Span.TextProperty, new Binding("RouteName"));
                routeName.FontAttributes = FontAttributes.Bold;
                routeText.Spans.Add(routeName);
                route.FormattedText = routeText;
                routeRow.Children.Add(route);

                var count = new Label();
                count.FontSize = (double)FindResource("Font-Huge");
                count.HorizontalOptions = LayoutOptions.EndAndExpand;
                count.Margin = new Thickness(0, 5, 5, 0);
                count.Style = (Style)FindResource("TripList-Addresses");
                // The count is formatted with an arrow suffix, so a Count of 3 displays as "3 ▼".
                count.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0} ▼"));
                var toggleExpanded = new TapGestureRecognizer();
                // Tapping the count runs the item's ToggleIsExpandedCommand. This label lives
                // inside itemRow, so it can only be tapped while itemRow is visible.
                toggleExpanded.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleIsExpandedCommand"));
                count.GestureRecognizers.Add(toggleExpanded);
                routeRow.Children.Add(count);
                details.Children.Add(routeRow);

                itemRow.Children.Add(details);
                container.Children.Add(itemRow);
                return container;
            }

            /// <summary>
            /// Looks up a resource key in root's own Resources first, then in the current
            /// application's Resources, and returns the first match. Application.Current is checked
            /// for null before use. If neither dictionary has the key, a KeyNotFoundException
            /// naming it is thrown, which aborts LoadDataTemplate partway through.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out var value))
                    return value;
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
