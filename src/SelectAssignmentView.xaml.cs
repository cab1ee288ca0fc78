/*
 * Modal page that shows assignment choices, asks the user to confirm a tapped one, writes it to
 * the shared view model's SelectedAssignment and closes; going back clears that property instead.
 */
using CommunityToolkit.Mvvm.Messaging;
using fenrator.ViewModels;

namespace fenrator;

public partial class SelectAssignmentView : ContentPage
{
	private readonly SelectAssignmentViewModel viewModel;

	public SelectAssignmentView(SelectAssignmentViewModel viewModel)
	{
		this.viewModel = viewModel;
		BindingContext = viewModel;
		InitializeComponent();
	}

	private async void OnListViewItemSelected(object sender, SelectionChangedEventArgs e)
	{
		// A null selection also returns here, since a null Count compares unequal to 1.
		if (e.CurrentSelection?.Count != 1) return;
		if (e.CurrentSelection[0] is not AssignmentViewModel assignment) return;
		// An ID of 0 is worded as unassigning.
		var message = assignment.ID == 0 ? "Are you sure you want to unassign this trip?" : "Are you sure you want to assign this trip?";
		if (!await DisplayAlert("Assign Trip", message, "Yes", "No")) return;
		// Stored before the modal is popped.
		viewModel.SelectedAssignment = assignment;
		await Navigation.PopModalAsync();
	}

	private async void OnBackLabelTapped(object sender, EventArgs e)
	{
		// Cleared so an earlier choice does not remain after backing out.
		viewModel.SelectedAssignment = null;
		await Navigation.PopModalAsync();
	}
}
