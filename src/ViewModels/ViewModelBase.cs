using CommunityToolkit.Mvvm.ComponentModel;

namespace fenrator.ViewModels
{
    /// <summary>
    /// Shared base so every view model gets ObservableObject change notification.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
