/*
 * Builds the page from its markup and logs any failure instead of letting construction throw.
 */
using fenrator;

namespace fenrator;

public partial class MainContentPage : ContentPage
{
    public MainContentPage()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
        {
        }
    }
}
