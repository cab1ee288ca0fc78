/*
 * Builds the view for a single punch entry: a two-row grid showing the in and out times and a
 * total of hours spanning both rows. Each value label binds to a property of the inherited binding
 * context, and data triggers restyle a time when that punch is flagged missing. Styling comes from
 * resources looked up first on this view, then on the application.
 */
#pragma warning disable CS0108
namespace fenrator;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class PunchesView {

	/// <summary>
	/// Star columns split width after padding 1:2:3, so at 600 wide the 545 left gives about 91,
	/// 182 and 272.
	/// </summary>
	private View CreatePunchItemView () {
		Grid grid = new Grid {
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			Padding = new Thickness (25, 10, 30, 10),
			ColumnDefinitions = {
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
			},
			RowDefinitions = {
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto }
			}
		};

		// No row or column is set, so this sits at the grid defaults, column 0 row 0.
		Label inLbl = new Label {
			FontFamily = (string) GetPunchResource ("Montserrat-Regular"),
			FontSize = (double) GetPunchResource ("Font-Large"),
			HorizontalTextAlignment = TextAlignment.End,
			Margin = new Thickness (0, 0, 10, 0),
			Text = "In:"
		};

		Label inVal = new Label {
			FontFamily = "RobotoMono-Regular",
			FontSize = (double) GetPunchResource ("Font-Large"),
			HorizontalTextAlignment = TextAlignment.Start,
			VerticalTextAlignment = TextAlignment.Center
		};
		Grid.SetColumn (inVal, 1);
		Grid.SetRow (inVal, 0);

		// One-way binding against whatever BindingContext the created grid receives, so the item
		// object must expose PunchInTimeText.
		inVal.SetBinding (Label.TextProperty, new Binding {
			Path = "PunchInTimeText",
			Mode = BindingMode.OneWay
		});
		// Applies only while PunchInMissing matches "True"; when it stops matching, the trigger's
		// setters are undone and the label returns to its own color and Font-Large size.
		inVal.Triggers.Add (new DataTrigger(typeof(Label)) {
			Value = "True",
			Binding = new Binding(
				path: "PunchInMissing",
				mode: BindingMode.OneWay),
			Setters = {
				new Setter { Property = Label.TextColorProperty, Value = Colors.Red },
				new Setter {
					Property = Label.FontSizeProperty,
					Value = GetPunchResource ("Font-Normal")
				}
			}
		});

		Label outLbl = new Label {
			FontFamily = (string) GetPunchResource ("Montserrat-Regular"),
			FontSize = (double) GetPunchResource ("Font-Large"),
			HorizontalTextAlignment = TextAlignment.End,
			Margin = new Thickness (0, 0, 10, 0),
			Text = "Out:"
		};
		Grid.SetColumn (outLbl, 0);
		Grid.SetRow (outLbl, 1);

		Label outVal = new Label {
			FontFamily = "RobotoMono-Regular",
			FontSize = (double) GetPunchResource ("Font-Large"),
			HorizontalTextAlignment = TextAlignment.Start,
			VerticalTextAlignment = TextAlignment.Center
		};
		Grid.SetColumn (outVal, 1);
		Grid.SetRow (outVal, 1);

		outVal.SetBinding (Label.TextProperty, new Binding {
			Path = "PunchOutTimeText",
			Mode = BindingMode.OneWay
		});
		// Same missing-punch styling as the in value, except the color comes from the Color5
		// resource.
		outVal.Triggers.Add (new DataTrigger(typeof(Label)) {
			Value = "True",
			Binding = new Binding(
				path: "PunchOutMissing",
				mode: BindingMode.OneWay),
			Setters = {
				new Setter {
					Property = Label.TextColorProperty,
					Value = GetPunchResource ("Color5")
				},
				new Setter {
					Property = Label.FontSizeProperty,
					Value = GetPunchResource ("Font-Normal")
				}
			}
		});

		Label total = new Label {
			FontFamily = "RobotoMono-Medium",
			FontSize = (double) GetPunchResource ("Font-Large"),
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.End
		};
		Grid.SetRow (total, 0);
		Grid.SetColumn (total, 2);
		// Spanning both rows centers the total vertically beside the in and out lines.
		Grid.SetRowSpan (total, 2);

		// The raw TotalHours value is turned into display text by the resource converter, not
		// formatted here.
		total.SetBinding (Label.TextProperty, new Binding {
			Path = "TotalHours",
			Converter = (IValueConverter) GetPunchResource ("HoursToStringValueConverter"),
			Mode = BindingMode.OneWay
		});

		grid.Children.Add (inLbl);
		grid.Children.Add (inVal);

		grid.Children.Add (outLbl);
		grid.Children.Add (outVal);

		grid.Children.Add (total);

		return grid;
	}

	/// <summary>
	/// Local Resources win over application resources for the same key; a key found in neither
	/// returns null, and the (double) casts above would then throw on unboxing.
	/// </summary>
	private object GetPunchResource (string key) {
		if (Resources.TryGetValue (key, out object value))
			return value;
		object appValue = null;
		Application.Current?.Resources.TryGetValue (key, out appValue);
		return appValue;
	}
}
