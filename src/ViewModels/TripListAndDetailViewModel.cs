/*
 * Drives a trip list/detail screen on a foldable two-pane view. It tracks orientation, the
 * selected trip and the trip category, and turns them into visibility flags for the list and
 * detail panes plus a pane priority. Changing the orientation or the selection calls
 * UpdateViewContents, which writes the flags onto the instance held in
 * App.TripListAndDetailViewModel and forces a layout pass. The category arrives through a
 * messaging-center subscription and decides the title.
 */
using Microsoft.Maui.Controls.Foldable;
using fenrator.Models;
using fenrator.Services.Storage;

namespace fenrator.ViewModels
{
    public class TripListAndDetailViewModel : ViewModelBase
    {
        #region Constructors
        public TripListAndDetailViewModel()
        {
            // Any StorageService message named "TripCategoryChanged" replaces the category, and
            // the TripCategory setter then refreshes the title.
            MessagingCenter.Subscribe<StorageService, TripCategory>(this, "TripCategoryChanged", (_, category) =>
            {
                this.TripCategory = category;
            });
        }
        #endregion

        private bool isLandscape;
        public bool IsLandscape
        {
            get => isLandscape;
            set
            {
                // Pane visibility is recomputed only when the orientation actually changes.
                if(this.SetProperty(ref this.isLandscape, value))
                {
                    this.UpdateViewContents();
                }
            }
        }
        private bool isTripDetailVisible = false;
        public bool IsTripDetailVisible
        {
            get => isTripDetailVisible;
            set
            {
                this.SetProperty(ref this.isTripDetailVisible, value);
                // PanePriority is derived from this flag, so it is re-announced on every set, even
                // when the value did not change.
                this.OnPropertyChanged(nameof(this.PanePriority));
            }
        }
        private bool isTripListVisible = true;
        public bool IsTripListVisible
        {
            get => isTripListVisible;
            set
            {
                this.SetProperty(ref this.isTripListVisible, value);
            }
        }
        /// <summary>
        /// When the detail pane is visible, the second pane takes priority, so a single-pane layout
        /// shows the detail.
        /// </summary>
        public TwoPaneViewPriority PanePriority => this.isTripDetailVisible ? TwoPaneViewPriority.Pane2 : TwoPaneViewPriority.Pane1;

        private TripDetailsViewModel selectedTripDetail;
        public TripDetailsViewModel SelectedTripDetail
        {
            get => selectedTripDetail;
            set
            {
                if (this.selectedTripDetail != value)
                {
                    this.selectedTripDetail = value;

                    // Pane visibility is updated before the selection change is announced.
                    this.UpdateViewContents();

                    // The flag is true only while the change notification runs, so listeners can
                    // tell this notification apart from other changes.
                    this.SelectedTripDetailIsChanging = true;

                    OnPropertyChanged(nameof(this.SelectedTripDetail));

                    this.SelectedTripDetailIsChanging = false;

                }
            }
        }

        public bool SelectedTripDetailIsChanging { get; set; }

        private TripCategory tripCategory;
        public TripCategory TripCategory
        {
            get => this.tripCategory;
            set
            {
                if(this.SetProperty(ref this.tripCategory, value))
                {
                    this.OnPropertyChanged(nameof(this.Title));
                }
            }
        }

        public string Title => this.TripCategory switch
        {
            TripCategory.AssignedToday => "Assigned Today",
            TripCategory.WillCallToday => "WillCall Today",
            TripCategory.UnassignedToday => "Unassigned Today",
            TripCategory.AssignedTomorrow => "Assigned Tomorrow",
            TripCategory.DispatchToday => "Dispatch Today",
            TripCategory.DispatchTomorrow => "Dispatch Tomorrow",
            _ => "Trips",
        };

        public void UpdateViewContents()
        {
            // The flags are written to the App instance, not to this one, so until that instance
            // is assigned this method does nothing.
            if (App.TripListAndDetailViewModel == null)
            {
                return;
            }

            // In landscape the list stays and the detail appears beside it once a trip with a
            // model is selected. In portrait exactly one pane shows; a selected trip whose Model
            // is null shows the list only.
            if (IsLandscape)
            {
                App.TripListAndDetailViewModel.IsTripListVisible = true;
                App.TripListAndDetailViewModel.IsTripDetailVisible = this.SelectedTripDetail != null && this.SelectedTripDetail.Model != null;
            }
            else
            {
                App.TripListAndDetailViewModel.IsTripListVisible = this.SelectedTripDetail == null || this.SelectedTripDetail.Model == null;
                App.TripListAndDetailViewModel.IsTripDetailVisible = this.SelectedTripDetail != null && this.SelectedTripDetail.Model != null;
            }

            Application.Current?.MainPage?.ForceLayout();
        }
    }
}
