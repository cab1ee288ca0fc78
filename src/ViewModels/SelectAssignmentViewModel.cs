/*
 * Loads the assignments for one date from the mobile data service, keeps the full list and exposes
 * a filtered, bindable copy for search and selection. LoadAsync is run through the command that
 * RelayCommand generates. It sets IsBusy, awaits the service, rebuilds both lists on success, logs
 * any exception and clears IsBusy. Setting SearchText replaces Assignments with a new collection,
 * and GetAllAssignments applies the isAssigned rule.
 */
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.Input;
using Serilog;

using fenrator.Models;
using fenrator.Services;
using fenrator.Utilities;

namespace fenrator.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class SelectAssignmentViewModel : ViewModelBase
    {
        private readonly ILogger logger;
        private readonly bool isAssigned;
        private readonly DateTime date;
        private readonly IMobileDataService mobileDataService;
        /// <summary>
        /// Unfiltered master list; Assignments is always built from it.
        /// </summary>
        private readonly List<AssignmentViewModel> allAssignments;

        private string searchText;
        private bool isBusy;

        /// <param name="isAssigned">Response only returns ID of assigned assignments to driver.</param>
        public SelectAssignmentViewModel(IMobileDataService mobileDataService, bool isAssigned, DateTime date)
        {
            logger = Log.Logger;

            this.mobileDataService = mobileDataService;
            this.isAssigned = isAssigned;
            this.date = date;

            Assignments = new ObservableCollection<AssignmentViewModel>();
            allAssignments = new List<AssignmentViewModel>();
        }

        public ObservableCollection<AssignmentViewModel> Assignments { get; private set; }

        public bool CanSearch => true;

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public string SearchText
        {
            get { return this.searchText; }
            set
            {
                if (SetProperty(ref this.searchText, value))
                {
                    // An empty or whitespace search restores the list from GetAllAssignments.
                    if (string.IsNullOrWhiteSpace(this.searchText))
                    {
                        Assignments = new ObservableCollection<AssignmentViewModel>(GetAllAssignments());
                    }
                    else
                    {
                        // Non-empty text keeps the entries whose Name matches SearchText under
                        // ContainsIgnoreCase.
                        Assignments = new ObservableCollection<AssignmentViewModel>(allAssignments.Where(a => a.Name.ContainsIgnoreCase(SearchText)).ToList());
                    }
                    // Assignments has a plain auto setter that raises nothing, so without this
                    // call the view keeps showing the old collection.
                    this.OnPropertyChanged(nameof(Assignments));
                }
            }
        }

        public AssignmentViewModel SelectedAssignment { get; set; }

        [RelayCommand]
        private async Task LoadAsync()
        {
            // Exceptions from the service call or list building are logged and not rethrown;
            // finally clears IsBusy on every path.
            try
            {
                // Set before the await, so the UI can show loading while the request runs.
                IsBusy = true;

                (await mobileDataService.GetAssignments(date))
                    .OnSuccessTry(assignments =>
                    {
                        // Both lists are cleared first, so running the load again does not
                        // duplicate the entries.
                        allAssignments.Clear();
                        Assignments.Clear();
                        // Each model is wrapped in a new AssignmentViewModel, so previously held
                        // view models are dropped.
                        allAssignments.AddRange(assignments.Select(a => new AssignmentViewModel(a)));

                        // Fills the current Assignments instance in place; any active search text
                        // is not reapplied after a reload.
                        foreach (var item in GetAllAssignments())
                        {
                            Assignments.Add(item);
                        }
                    });
            }
            catch (Exception e)
            {
                // Logs the exception with the class name as the message.
                logger.Error(e, nameof(SelectAssignmentViewModel));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// When isAssigned is true, every entry is returned; otherwise entries with ID 0 are
        /// dropped, for example IDs {0, 5, 7} give {5, 7}.
        /// </summary>
        IEnumerable<AssignmentViewModel> GetAllAssignments()
        {
            if (isAssigned)
            {
                return allAssignments;
            }

            // The Where is lazy, so each enumeration reads allAssignments as it is at that moment.
            return allAssignments.Where(a => a.ID != 0);
        }
    }
}
