/*
 * Opens a modal signature page for one trip, waits until it closes, and forwards a submitted
 * signature to the matching view model command. Client-only mode uses the given entry's trip;
 * otherwise the page's own trip goes to driver signing. One handler is attached before the push
 * and detached once the page disappears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using fenrator.ViewModels;
using fenrator.Models;

namespace fenrator;

public partial class MultiloadPage : ContentPage
{
    private async Task OpenSignatureCaptureAsync(MultiloadEntryViewModel multiloadEntryViewModel, bool clientOnlyMode)
    {
        // A missing trip ends the call without opening anything.
        if ((clientOnlyMode ? multiloadEntryViewModel?.Trip : viewModel?.Trip) is not Trip trip)
            return;

        var otherBundleTripIds = viewModel?.Entries?.Select(x => x.Trip?.ID);
        var signaturePage = new TripSignaturePage(SignatureType.TripAttestation, null, trip.ID, otherBundleTripIds, trip.SignatureMode, trip.HasClientSignature, viewModel.ColocatedTrips.All(t => t.HasDriverSignature), false, clientOnlyMode, !clientOnlyMode, trip.DriverAttestationMessage);

        // Continuations run asynchronously, so the rest of this method does not run inside the
        // Disappearing event.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // TrySetResult tolerates Disappearing firing more than once.
        signaturePage.Disappearing += (s, ea) => tcs.TrySetResult(true);

        EventHandler clientSignatureHandler = (o, e) =>
        {
            if (signaturePage.ClientSignatureSubmitted)
                multiloadEntryViewModel.ClientSignatureSubmitted?.Execute(null);
        };
        EventHandler driverSignatureHandler = (o, e) =>
        {
            if (signaturePage.DriverSignatureSubmitted)
                viewModel.DriverSignatureSubmitted?.Execute(null);
        };

        if (clientOnlyMode)
            signaturePage.SignatureSubmitted += clientSignatureHandler;
        else
            signaturePage.SignatureSubmitted += driverSignatureHandler;

        await Navigation.PushModalAsync(signaturePage);

        await tcs.Task;

        // Removing both handlers is harmless, because removing a handler that was never attached
        // does nothing.
        signaturePage.SignatureSubmitted -= clientSignatureHandler;
        signaturePage.SignatureSubmitted -= driverSignatureHandler;
    }
}
