/*
 * Models a side-menu entry. Its name, icon and type are set at creation, and its selection and
 * visibility raise change notices. Enabled, label and text colour are fixed.
 */
using fenrator.Models;

namespace fenrator.ViewModels;

/// <summary>
/// One entry of the side menu.
/// </summary>
public class NavigationItemViewModel : ViewModelBase
{
    private bool isSelected;
    /// <summary>
    /// Entries start visible.
    /// </summary>
    private bool isVisible = true;

    public string DisplayName { get; init; }

    public ImageSource Icon { get; init; }

    public bool HasIcon => Icon != null;

    public NavigationItemType Type { get; init; }

    public bool IsEnabled => true;

    public bool IsLabel => false;

    public Color TextColor => Colors.Color1;

    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }

    public bool IsVisible
    {
        get => isVisible;
        set => SetProperty(ref isVisible, value);
    }
}
