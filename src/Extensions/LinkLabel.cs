/*
 * Builds tappable links. SimpleLinkLabel shows the URI text or a caption in Colors.Color8 and
 * opens the URI through Launcher.TryOpenAsync on tap. LinkLabel stacks that label with an optional
 * 1-unit line of the same color as an underline.
 */
using System;
using fenrator.ViewModels;
using Colors = fenrator.ViewModels.Colors;

namespace fenrator.Extensions
{
  public class SimpleLinkLabel: Label
  {
    public SimpleLinkLabel(Uri uri, string? labelText = null)
    {
      try
      {
        Text = labelText ?? uri.ToString();
        TextColor = Colors.Color8;
        VerticalOptions = LayoutOptions.Center;

        GestureRecognizers.Add(new TapGestureRecognizer()
        {
          Command = new Command(async () =>
          {
            await Launcher.TryOpenAsync(uri);
          })
        });
      }
      catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
      {
      }
    }
  }
  
  public class LinkLabel : StackLayout
  {
    private SimpleLinkLabel label;
    public LinkLabel(Uri uri, string? labelText = null, bool underlined = true)
    {
      try
      {
        // Only the bottom padding is zeroed, keeping the other sides, so nothing sits between the
        // underline and whatever follows.
        Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, 0);
        VerticalOptions = LayoutOptions.Center;
        Children.Add(label = new SimpleLinkLabel(uri, labelText));
        if (underlined)
        {
          // The negative top margin of 8 pulls the line up against the text so it reads as an
          // underline.
          Children.Add(new BoxView()
          {
            BackgroundColor = Colors.Color8,
            HorizontalOptions = LayoutOptions.Fill,
            HeightRequest = 1,
            Margin = new Thickness(0, -8, 0, 0),
          });
        }
      }
      catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
      {
      }
    }

    /// <summary>
    /// Forwards alignment to the inner label, so callers can align the text without reaching into
    /// Children.
    /// </summary>
    public TextAlignment HorizontalTextAlignment 
    {
      get => label.HorizontalTextAlignment;
      set => label.HorizontalTextAlignment = value;
    }
  }
}
