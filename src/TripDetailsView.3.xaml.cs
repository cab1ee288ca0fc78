using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace fenrator;

/// <summary>
/// View representing trip details.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TripDetailsView : ContentView
{
}
