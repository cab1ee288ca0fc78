/*
 * Modal page that lists the multiload entries of a MultiloadViewModel, lets the user tick entries
 * one at a time or all together, opens signature capture for an entry, and closes. Closing through
 * the back label sets Cancelled to true, while Submit sets it to false only after the view model
 * reports all required client and driver signatures present. Both paths send "MultiloadPageClosed"
 * before popping the modal, and the hardware back button is swallowed. Exceptions in the handlers
 * are logged and swallowed by the filter.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using fenrator.ViewModels;

namespace fenrator;

public partial class MultiloadPage : ContentPage
{
    private readonly MultiloadViewModel viewModel;
    public MultiloadPage(MultiloadViewModel viewModel)
    {
        try
        {

            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            // The handler is attached after InitializeComponent, because SubmitButton exists only
            // once the layout is built.
            this.SubmitButton.Clicked += OnSubmitButtonClicked;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }

    }

    private async void OnBackLabelTapped(object? sender, EventArgs args)
    {
        // Cancelled is set before the message is sent, so subscribers that read the view model see
        // the cancellation.
        this.viewModel.Cancelled = true;
        MessagingCenter.Send(this, "MultiloadPageClosed");
        await Navigation.PopModalAsync();
    }

    private async void OnSignatureButtonClicked(object? sender, EventArgs e)
    {
        try
        {


            if (sender is not Button button) return;
            var multiloadEntryViewModel = button.BindingContext as MultiloadEntryViewModel;
            // The entry comes from the tapped button's binding context, and the second argument
            // says whether that context was a MultiloadEntryViewModel.
            await OpenSignatureCaptureAsync(multiloadEntryViewModel, multiloadEntryViewModel != null);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }

    }

    protected override bool OnBackButtonPressed()
    {
        //prevent from popping the page by hardware back button
        return true;
    }


    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {

            base.OnSizeAllocated(width, height);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }

    }

    private async void OnSubmitButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            // Prevent double-taps
            SubmitButton.IsEnabled = false;

            // Both checks run up front so the alert can name which group is missing.
            bool clientSignaturesMissing = !this.viewModel.AllRequiredClientSignaturesObtained();
            bool driverSignaturesMissing = !this.viewModel.AllRequiredDriverSignaturesObtained();
            if (!clientSignaturesMissing && !driverSignaturesMissing)
            {
                viewModel.Cancelled = false;
                MessagingCenter.Send(this, "MultiloadPageClosed");
                await Navigation.PopModalAsync();
            }
            else
            {
                // For example, a missing client but complete driver set gives "Client signatures
                // are required."
                var missingSignatures = clientSignaturesMissing && driverSignaturesMissing
                            ? "Client and Driver signatures are required."
                            : clientSignaturesMissing
                            ? "Client signatures are required."
                            : "Driver signatures are required.";
                await DisplayAlert("Missing Required Signatures", missingSignatures, "Ok");
                SubmitButton.IsEnabled = true;
            }
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }
        finally
        {
            // Runs after a successful close or a logged exception too, so the button is never left
            // disabled.
            SubmitButton.IsEnabled = true;
        }

    }


    private void ToggleCheckbox(object sender, EventArgs args)
    {
        try
        {


            if (sender is not Element element) return;
            // The label named chkSelected carries the entry view model as its binding context.
            Label label = element.FindByName<Label>("chkSelected");
            var entry = label.BindingContext as MultiloadEntryViewModel;
            if (entry == null) return;

            if (!entry.CanSelect) return;

            entry.Selected = !entry.Selected;
            // Deselecting one entry clears AllOnboard, but selecting the last one does not set it
            // back.
            if (viewModel.AllOnboard && entry.Selected == false)
                viewModel.AllOnboard = false;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }

    }

    private void ToggleCheckboxes(object? sender, EventArgs args)
    {
        try
        {

            // This inverts AllOnboard and applies it to every entry, without the CanSelect check
            // used for single taps.
            bool selected = !viewModel.AllOnboard;
            viewModel.AllOnboard = selected;

            foreach (var entryVm in viewModel.Entries)
                entryVm.Selected = selected;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {

        }

    }
}
