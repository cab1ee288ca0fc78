/*
 * Supplies an Android Entry renderer that clears the native control's background, removing the
 * platform's default underline border, plus an empty Entry subclass, BorderlessEntry.
 */
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using Android.Content;
using Android.Graphics.Drawables;

namespace fenrator.Extensions
{
  public class BorderlessEntryRenderer : EntryRenderer
  {
    public BorderlessEntryRenderer(Context context) : base(context)
    {
    }

    public BorderlessEntryRenderer() : this(null!)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
    {
      base.OnElementChanged(e);

      // OldElement is null on first attachment, so the background is cleared once rather than on
      // each element swap.
      if (e.OldElement == null)
      {
        Control.Background = null;
      }
    }
  }

  public class BorderlessEntry : Entry
  {
  }
}
