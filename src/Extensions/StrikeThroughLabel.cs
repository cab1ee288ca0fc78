/*
 * Draws text with a line through it. SimpleStrikeLabel sets the text in Colors.Color1, applies the
 * app's "TripList-Time" style when present and truncates at the tail. StrikeThroughLabel stacks it
 * with a 1-unit BoxView lifted by a -16 margin so the line crosses the text.
 */
using System;
using fenrator.ViewModels;
using Colors = fenrator.ViewModels.Colors;

namespace fenrator.Extensions
{
  public class SimpleStrikeLabel: Label
  {
    public SimpleStrikeLabel(string labelText)
    {
      try
      {
        Text = labelText;
        TextColor = Colors.Color1;

        // Application.Current may be null, and the == true check treats that like a missing key.
        // The style is applied only when the resource exists and is a Style.
        if (Application.Current?.Resources.TryGetValue("TripList-Time", out var style) == true && style is Style typedStyle)
        {
          // A style's setters do not override locally set values, so TextColor stays Color1 even
          // if the style sets a color.
          Style = typedStyle;
        }        
        VerticalOptions = LayoutOptions.Center;
        LineBreakMode = LineBreakMode.TailTruncation;
      }
      catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
      {
      }
    }
  }
  
  public class StrikeThroughLabel: StackLayout
  {
    private SimpleStrikeLabel label;
    public StrikeThroughLabel(string labelText)
    {
      try
      {
        Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, 0);
        VerticalOptions = LayoutOptions.Center;
        Children.Add(label = new SimpleStrikeLabel(labelText));
        // The -16 margin, twice LinkLabel's -8, lifts the line from below the text up through its
        // middle.
        Children.Add(new BoxView()
        {
          BackgroundColor = Colors.Color1,
          HorizontalOptions = LayoutOptions.Fill,
          HeightRequest = 1,
          Margin = new Thickness(0, -16, 0, 0),
        });
      }
      catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
      {
      }
    }

    public TextAlignment HorizontalTextAlignment 
    {
      get => label.HorizontalTextAlignment;
      set => label.HorizontalTextAlignment = value;
    }
  }
}
