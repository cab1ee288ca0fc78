/*
 * Creates a label set in the FontAwesome-Regular typeface, so an icon string given as text renders
 * as a glyph. Setup errors go to ExceptionFilterUtility.LogAndCatch.
 */
using System;
using Microsoft.Maui.Controls;

namespace fenrator.Extensions
{
  public class FontAwesomeLabel : Label
  {
    public const string Typeface = "FontAwesome-Regular";

    public FontAwesomeLabel(string? fontAwesomeIcon = null)
    {
      try
      {
        FontFamily = Typeface;
        Text = fontAwesomeIcon;
      }
      catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
      {
      }
    }
  }
}
