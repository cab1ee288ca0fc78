/*
 * Wraps a Driver for the PIN page, passing through its employee id and full name. It also holds a
 * bindable version string and a command that opens the privacy policy link with the system
 * launcher.
 */
using System.Windows.Input;
using fenrator.Constants;
using fenrator.Models;

namespace fenrator.ViewModels;

/// <summary>
/// The driver logging in on the PIN page.
/// </summary>
public class DriverViewModel : ViewModelBase
{
    private string version;

    public DriverViewModel(Driver driver)
    {
        Driver = driver;
        ShowPrivacyPolicyCommand = new Command(async () => await Launcher.TryOpenAsync(new Uri(StaticUrl.PrivacyPolicyURL)));
    }

    public Driver Driver { get; }

    public int EmployeeId => Driver.EmployeeId;

    public string FirstNameThenLast => Driver.FullName;

    public string Version
    {
        get => version;
        // A change notice is raised only when the value differs.
        set => SetProperty(ref version, value);
    }

    public ICommand ShowPrivacyPolicyCommand { get; }
}
