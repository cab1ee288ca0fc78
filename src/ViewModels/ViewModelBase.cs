using CommunityToolkit.Mvvm.ComponentModel;
using fenrator.Services.Storage;

namespace fenrator.ViewModels
{
    /// <summary>
    /// Shared base so every view model gets ObservableObject change notification.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Set only for view models of a company's screens, which read its stored settings.
        /// </summary>
        protected readonly IStorageService _storageService;

        protected ViewModelBase()
        {
        }

        protected ViewModelBase(string company)
        {
            _storageService = new StorageService();
        }

        /// <summary>
        /// The app keeps the light theme whatever the device uses.
        /// </summary>
        protected void SetAppTheme()
        {
            if (Application.Current != null)
            {
                Application.Current.UserAppTheme = AppTheme.Light;
            }
        }
    }
}
