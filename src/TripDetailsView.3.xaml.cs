using DriverApp.Maui.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace fenrator;

/// <summary>
/// View representing trip details.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TripDetailsView : ContentView
{
	/// <summary>
	/// XAML markup and DataTemplates need a public parameterless constructor to create this view.
	/// </summary>
	public TripDetailsView()
	{
	}
}
