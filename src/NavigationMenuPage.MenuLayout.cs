/*
 * Builds the navigation menu in code as a vertical stack of five blocks, binding each control to a
 * NavigationMenuViewModel property by name. No binding source is set here, so every binding
 * resolves against the BindingContext the returned view inherits from where it is placed.
 * HasAttendant shows or hides the attendant block, IsVisible does the same for the menu and action
 * blocks, and IsEnabled switches all six buttons together.
 */
using fenrator.ViewModels;

namespace fenrator;

public partial class NavigationMenuPage : ContentPage
{
    // Menu layout with its bindings to the navigation menu view model
    private View BuildMenuLayout()
    {
        var attendantName = new Entry();
        // Entry.Text binds two-way by default, so typing writes back into AttendantName.
        attendantName.SetBinding(Entry.TextProperty, nameof(NavigationMenuViewModel.AttendantName));

        var attendantSection = new VerticalStackLayout { Children = { attendantName } };
        // The section and the divider below share the HasAttendant binding, so the separator
        // disappears together with the section it separates.
        attendantSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NavigationMenuViewModel.HasAttendant));

        var attendantDivider = new BoxView { HeightRequest = 1 };
        attendantDivider.SetBinding(VisualElement.IsVisibleProperty, nameof(NavigationMenuViewModel.HasAttendant));

        var menuItems = new CollectionView();
        // Using nameof keeps these binding paths checked against the view model at compile time,
        // so renaming a property breaks the build instead of leaving the binding silently
        // unresolved.
        menuItems.SetBinding(ItemsView.ItemsSourceProperty, nameof(NavigationMenuViewModel.MenuItems));

        var menuSection = new VerticalStackLayout { Children = { menuItems } };
        menuSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NavigationMenuViewModel.IsVisible));

        var actionsSection = new VerticalStackLayout();
        actionsSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NavigationMenuViewModel.IsVisible));

        var firstAction = new Button();
        firstAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        var secondSection = new VerticalStackLayout();
        secondSection.SetBinding(VisualElement.IsVisibleProperty, nameof(NavigationMenuViewModel.IsVisible));

        var secondAction = new Button();
        secondAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        var thirdAction = new Button();
        thirdAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        var fourthAction = new Button();
        fourthAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        var companyCode = new Entry();
        // This is also two-way by default, so edits are pushed into CompanyCode.
        companyCode.SetBinding(Entry.TextProperty, nameof(NavigationMenuViewModel.CompanyCode));

        var fifthAction = new Button();
        fifthAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        var sixthAction = new Button();
        sixthAction.SetBinding(VisualElement.IsEnabledProperty, nameof(NavigationMenuViewModel.IsEnabled));

        actionsSection.Children.Add(firstAction);
        // Insertion order is display order: three buttons, then the company code entry, then the
        // last two buttons.
        secondSection.Children.Add(secondAction);
        secondSection.Children.Add(thirdAction);
        secondSection.Children.Add(fourthAction);
        secondSection.Children.Add(companyCode);
        secondSection.Children.Add(fifthAction);
        secondSection.Children.Add(sixthAction);

        // Blocks stack top to bottom in this order, and a hidden block takes no space in the
        // stack.
        return new VerticalStackLayout
        {
            Children =
            {
                attendantSection,
                attendantDivider,
                menuSection,
                actionsSection,
                secondSection
            }
        };
    }
}
