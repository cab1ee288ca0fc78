/*
 * Builds a XAML-compiled MAUI page whose constructor loads its markup and hands any load failure
 * to a logging filter.
 */
using Microsoft.Maui.Controls.Xaml;

namespace fenrator;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BlankPage : ContentPage
{
    public BlankPage()
    {
        // Failures are swallowed only when LogAndCatch returns true; otherwise they propagate out
        // of the constructor.
        try
        {
            InitializeComponent();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }
}
