using fenrator.Constants;
using fenrator.Models;
using fenrator.Services.API;
using fenrator.Services.Navigation;
using fenrator.ViewModels;

namespace fenrator;

/// <summary>
/// The company's drivers; the one picked goes on to log in with a PIN.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectDriverPage : ContentPage
{
    private static SelectDriverPage instance;
    private readonly NavigationService navigationService = new();

    protected SelectDriverPage(int columns)
    {
        InitializeComponent();
        DriversListView.ItemsLayout = new GridItemsLayout(columns, ItemsLayoutOrientation.Vertical);
    }

    public static SelectDriverPage GetInstance() => instance ??= new SelectDriverPage(1);

    /// <summary>
    /// Loads the list from the dispatch service for the current company, each time the page is shown.
    /// </summary>
    public async void PopulateDriversList()
    {
        try
        {
            navigationService.ToggleNavControls(false);
            navigationService.HideMenuItems();
            var drivers = await new APIService<Driver>().GetAllAsync(ApiEndPoint.GetDriverList, new CompanyCodePost { companyCode = App.Current.Company?.Code });
            DriversListView.ItemsSource = drivers ?? new List<Driver>();
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        PopulateDriversList();
    }

    /// <summary>
    /// Back does nothing here; the driver has to pick a name.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;

    private void OnDriverSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is Driver driver)
        {
            DriversListView.SelectedItem = null;
            navigationService.NavigateToContentPage(new DriverPinPage(new DriverViewModel(driver)));
        }
    }
}

/// <summary>
/// The same list laid out as a grid of names, for companies on the alternate login mode.
/// </summary>
public class SelectDriverPageAlternate : SelectDriverPage
{
    private static SelectDriverPageAlternate instance;

    private SelectDriverPageAlternate() : base(3)
    {
    }

    public static new SelectDriverPageAlternate GetInstance() => instance ??= new SelectDriverPageAlternate();
}
