/*
 * Picks the data template for each trip list item from the item's runtime view model type, giving
 * multiload trips their own template.
 */
using fenrator.ViewModels;

namespace fenrator;

public class TripListItemViewModelDataTemplateSelector : DataTemplateSelector
{
	public DataTemplate MultiloadTemplate { get; set; }
    public DataTemplate SingleLoadTemplate { get; set; }

	protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
	{
		// A null item or any other item type falls through to SingleLoadTemplate.
		return item is MultiloadTripListItemViewModel
			? MultiloadTemplate 
			: SingleLoadTemplate;
	}
}
