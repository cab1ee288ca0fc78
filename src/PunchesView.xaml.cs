/*
 * Code-behind for a page; every constructor chains to the view-model one, which forces the light
 * theme, loads the XAML, sets the list item template, then binds.
 */
using CommunityToolkit.Maui.Views;
using fenrator.ViewModels;
using fenrator.Models;
using Microsoft.Maui.Controls;

namespace fenrator;

public partial class PunchesView : ContentPage
{
    public PunchesView() : this(new PunchesViewModel(App.MobileDataService))
    {
    }

    public PunchesView(PunchesViewModel viewModel)
	{
        if (Microsoft.Maui.Controls.Application.Current != null)
            Microsoft.Maui.Controls.Application.Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;
			
		InitializeComponent();
		PunchesListView.ItemTemplate = new DataTemplate(CreatePunchItemView);
		// Binding last means the item template is already in place when the list receives its
		// items.
		BindingContext = viewModel;
	}

	public PunchesView(PunchesViewModel viewModel, bool isNopane=true, bool isfp=true) : this(viewModel)
	{
	}
}
