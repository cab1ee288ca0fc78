/*
 * Builds the trip list screen in code: a pull-to-refresh grid whose rows bind to TripListViewModel
 * properties and commands.
 */
namespace fenrator;

using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Markup;
using MauiIcons.Core;
using MauiIcons.FontAwesome.Solid;
using Modules;
using ViewModels;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TripListView : ContentView
{
    /// <summary>
    /// The completed-trips toggle shows only when the empty-list label is hidden, through the
    /// inverted converter.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = Microsoft.Maui.Controls.Application.Current!.Resources;

        var invertedBoolConverter = new InvertedBoolConverter();
        var singleLoadTemplate = new DataTemplate(LoadDataTemplate);
        var multiloadTemplate = new DataTemplate(new MultiloadItemTemplate { root = this }.LoadDataTemplate);
        var tripTemplateSelector = new TripListItemViewModelDataTemplateSelector
        {
            MultiloadTemplate = multiloadTemplate,
            SingleLoadTemplate = singleLoadTemplate
        };

        Resources = new ResourceDictionary
        {
            { "InvertedBoolConverter", invertedBoolConverter },
            { "Uppercase", new ToUpperValueConverter() },
            { "SingleLoadTemplate", singleLoadTemplate },
            { "MultiloadTemplate", multiloadTemplate },
            { "TripListItemViewModelDataTemplateSelector", tripTemplateSelector }
        };

        SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
        this.BackgroundColor = (Color)resources["BackgroundColor"];

        var rootGrid = new Grid
        {
            RowDefinitions = Rows.Define(Auto, Auto, Auto, Auto, Star, Auto),
            ColumnDefinitions = Columns.Define(Star)
        };

        var vehicleInformationContainer = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.End
        }
        .Row(0)
        .Column(0);

        vehicleInformationContainer.Add(new MauiIcon
        {
            Icon = FontAwesomeSolidIcons.IdCard,
            IconColor = (Color)resources["Color9"],
            IconSize = 22,
            Margin = 4
        });

        vehicleInformationContainer.Add(new Label
        {
            FontFamily = (string)resources["Montserrat-Light"],
            FontSize = 12,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(4, 0, 4, 4),
            Style = (Style)resources["PageTitle"]
        }
        .Bind(Label.TextProperty, static (TripListViewModel vm) => vm.VehicleName));

        vehicleInformationContainer.Add(new MauiIcon
        {
            Icon = FontAwesomeSolidIcons.UserTie,
            IconColor = (Color)resources["Color9"],
            IconSize = 22,
            Margin = 4
        }
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.HasAttendant));

        vehicleInformationContainer.Add(new Label
        {
            FontFamily = (string)resources["Montserrat-Light"],
            FontSize = 12,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(4, 0, 4, 4),
            Style = (Style)resources["PageTitle"]
        }
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.HasAttendant)
        .Bind(Label.TextProperty, static (TripListViewModel vm) => vm.AttendantName));

        var emptyListLabel = new Label
        {
            Margin = 4,
            FontSize = new OnIdiom<double> { Phone = 14, Tablet = 21 },
            GestureRecognizers =
            {
                new TapGestureRecognizer()
                    .Bind(TapGestureRecognizer.CommandProperty, static (TripListViewModel vm) => vm.EmptyListTapCommand)
            }
        }
        .Row(1)
        .Column(0)
        .Bind(Label.TextProperty, static (TripListViewModel vm) => vm.EmptyListText)
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.IsEmptyListLabelVisible);

        var searchBar = new SearchBar
        {
            BackgroundColor = (Color)resources["Color2"],
            FontFamily = (string)resources["Montserrat-SemiBold"],
            Margin = 4,
            Placeholder = "Search",
            HorizontalOptions = LayoutOptions.Fill,
            HeightRequest = 40
        }
        .Row(2)
        .Column(0)
        .Bind(SearchBar.TextProperty, static (TripListViewModel vm) => vm.TripSearchText, static (TripListViewModel vm, string text) => vm.TripSearchText = text, BindingMode.OneWayToSource)
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.IsTripSearchVisible);

        var checkListWarning = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 8),
            Text = "Please complete your vehicle checklist before performing any trips. Tap here to complete.",
            GestureRecognizers =
            {
                new TapGestureRecognizer()
                    .Bind(TapGestureRecognizer.CommandProperty, static (TripListViewModel vm) => vm.TapDoChecklistCommand)
            }
        }
        .Row(3)
        .Column(0)
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.IsChecklistWarningVisible);

        var tripsListView = new CollectionView
        {
            HorizontalOptions = LayoutOptions.Fill,
            ItemTemplate = tripTemplateSelector,
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
            Margin = 4,
            SelectionMode = SelectionMode.None,
            VerticalOptions = LayoutOptions.Fill,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                VerticalItemSpacing = 5
            }
        }
        .Row(4)
        .Column(0)
        .Bind(ItemsView.ItemsSourceProperty, static (TripListViewModel vm) => vm.TripsToDisplay);

        var checkBoxCompleted = new CheckBox
        {
            Margin = new Thickness(4, 4, 4, 4),
            VerticalOptions = LayoutOptions.Center
        }
        .Bind(CheckBox.IsCheckedProperty, static (TripListViewModel vm) => vm.ShowCompletedTrips, static (TripListViewModel vm, bool isChecked) => vm.ShowCompletedTrips = isChecked);

        var showCompletedTripLabel = new Label
        {
            Margin = new Thickness(0, 4, 4, 4),
            Text = "Show Completed Trips",
            VerticalOptions = LayoutOptions.Center,
            GestureRecognizers =
            {
                new TapGestureRecognizer()
                    .Bind(TapGestureRecognizer.CommandProperty, static (TripListViewModel vm) => vm.ToggleShowCompletedTripsCommand)
            }
        };

        var completedTripsCheckBoxContainer = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.End
        }
        .Row(5)
        .Column(0)
        .Bind(VisualElement.IsVisibleProperty, static (TripListViewModel vm) => vm.IsEmptyListLabelVisible, converter: invertedBoolConverter);
        completedTripsCheckBoxContainer.Add(checkBoxCompleted);
        completedTripsCheckBoxContainer.Add(showCompletedTripLabel);

        rootGrid.Add(vehicleInformationContainer);
        rootGrid.Add(emptyListLabel);
        rootGrid.Add(searchBar);
        rootGrid.Add(checkListWarning);
        rootGrid.Add(tripsListView);
        rootGrid.Add(completedTripsCheckBoxContainer);

        var rootRefreshView = new RefreshView
        {
            RefreshColor = (Color)resources["Color3"],
            Content = rootGrid
        }
        .Bind(RefreshView.CommandProperty, static (TripListViewModel vm) => vm.PullToRefreshCommand)
        .Bind(RefreshView.IsRefreshingProperty, static (TripListViewModel vm) => vm.IsPullToRefreshAnimationVisible, static (TripListViewModel vm, bool isRefreshing) => vm.IsPullToRefreshAnimationVisible = isRefreshing);

        Root = rootRefreshView;
        TripsListView = tripsListView;
        Content = rootRefreshView;
    }
}
