/*
 * Builds a popup that lists debug text lines under a heading, with a Close button that broadcasts
 * a close message and then dismisses the popup. The constructor sets the backdrop, adds the
 * heading and one wrapping label per item, then appends the button row; any exception is logged
 * and swallowed, leaving a partly built popup.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using fenrator.ViewModels;
using fenrator.Models;

namespace fenrator;

public partial class DebugInfoAlertPopup : Popup
{
    public DebugInfoAlertPopup(DebugInfoAlert debugInfoAlert, bool firstPopup)
    {
        try
        {
            InitializeComponent();

            // Alpha 75 dims the page behind the first popup, while later popups get alpha 0 and
            // stay fully transparent.
            Color = Color.FromRgba(0, 0, 0, firstPopup ? 75 : 0);

            SetDebugInfoAlertProperties(debugInfoAlert);

            var closeButton = new Button()
                .Margin(new Thickness(8, 0, 8, 8))
                .Style(ResourceManager.ButtonBlue)
                .Text("Close")
                .Width(80);

            var closeStackLayout = new HorizontalStackLayout()
                .Row(0)
                .Column(1);
            closeButton.HorizontalOptions = LayoutOptions.End;
            closeStackLayout.Children.Add(closeButton);
            RootStackLayout.Children.Add(closeStackLayout);

            closeButton.Clicked += CloseButtonOnClicked;
        }
        catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
        {

        }
    }

    void SetDebugInfoAlertProperties(DebugInfoAlert debugInfoAlert)
    {
        HeadingStackLayout.Children.Add(new Label()
            .Font(null, ResourceManager.FontNormal)
            .TextColor(ViewModels.Colors.Color1)
            .Style(ResourceManager.ContentTitles)
            .Text("Debug Information"));

        foreach (var debugInfoItem in debugInfoAlert.debugInfoItems)
        {
            SetDebugInfoProperty(debugInfoItem);
        }
    }

    void SetDebugInfoProperty(string infoItem)
    {
        // CharacterWrap lets long unbroken strings wrap mid-word instead of running past the
        // popup's edge.
        DebugInfoStackLayout.Children.Add(new Label { LineBreakMode = LineBreakMode.CharacterWrap }
            .Font(null, ResourceManager.FontNormal)
            .Text(infoItem)
            .TextColor(ViewModels.Colors.Color1));
    }

    void CloseButtonOnClicked(object sender, EventArgs e)
    {
        try
        {
            // Subscribers to "CloseDebugInfo" receive this popup as sender before it is dismissed.
            MessagingCenter.Send(this, "CloseDebugInfo");
            this.Close();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }
    }
}
