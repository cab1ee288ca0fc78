/*
 * Runs a modal page that collects a driver signature, a client signature or both, either for a
 * trip attestation or for a pre- or post-assignment vehicle checklist sign-off. The constructor
 * stores its options, then sizes the pads and calls SetEnabledControls, which picks visible and
 * enabled controls from the signature settings, the signature type and the show-only flags.
 * Stroke, clear and unable-to-sign handlers keep the clientSigned, driverSigned and
 * clientUnableToSign flags current and re-enable Submit through SignaturesAreComplete. Submit
 * renders each pad to a Base64 image, queues it as an outbound request through StorageService,
 * records checklist completion, navigates, raises SignatureSubmitted and then pops the modal. The
 * submitted flags are both accepted by the constructor and exposed as properties, so a page opened
 * with them set shows those sections as locked.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static fenrator.Constants.EmptyTripListSettingKey;

namespace fenrator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSignaturePage : ContentPage
    {
        /// <summary>
        /// Largest pad size in device units; the 600 by 150 pair fixes a 4 to 1 width to height
        /// ratio that SetSignaturePadSizes keeps when it shrinks a pad.
        /// </summary>
        private const double SignaturePadHeight = 150;
        private const double SignaturePadWidth = 600;

        /// <summary>
        /// When null, SetEnabledControls falls back to the built-in certification sentence for the
        /// trip attestation text.
        /// </summary>
        private readonly string driverAttestationMessage;
        private readonly NavigationService navigationService;
        private readonly ContentPage pageToReturn;
        private readonly TripSignaturesRequired tripSignaturesRequired;
        private readonly ISignatureSettings signatureSettings;
        private readonly SignatureType signatureType;
        private readonly StorageService storageService;
        private readonly bool tripBeingCompleted;
        /// <summary>
        /// Holds -1 when the constructor receives a null trip id, as the checklist overload does.
        /// </summary>
        private readonly int tripId;
        /// <summary>
        /// Never null: a null argument becomes an empty array, so StoreDriverSignature can call
        /// Prepend on it without a check.
        /// </summary>
        private readonly int?[] multiloadedTripIds;
        private readonly bool showClientSectionOnly;
        private readonly bool showDriverSectionOnly;

        /// <summary>
        /// The submitted flags mark signatures already queued; the signed flags mark strokes drawn
        /// on this page and are the only ones SignaturesAreComplete counts.
        /// </summary>
        private bool clientSignatureSubmitted;
        private bool clientSigned;
        private bool clientUnableToSign;
        private bool driverSignatureSubmitted;
        private bool driverSigned;

        public TripSignaturePage(SignatureType signatureType,
                                 ContentPage pageToReturn,
                                 int? tripId,
                                 IEnumerable<int?> multiloadedTripIds = null,
                                 TripSignaturesRequired tripSignaturesRequired = TripSignaturesRequired.None,
                                 bool clientSignatureSubmitted = false,
                                 bool driverSignatureSubmitted = false,
                                 bool tripBeingCompleted = false,
                                 bool showClientSectionOnly = false,
                                 bool showDriverSectionOnly = false,
                                 string driverAttestationMessage = null)
        {
            InitializeComponent();

            navigationService = new NavigationService();
            storageService = new StorageService();
            signatureSettings = new SignatureSettings(storageService);

            this.driverAttestationMessage = driverAttestationMessage;
            this.signatureType = signatureType;
            this.pageToReturn = pageToReturn;
            // GetValueOrDefault turns a null trip id into -1 rather than 0.
            this.tripId = tripId.GetValueOrDefault(-1);
            // ToArray takes a snapshot, so later changes to the caller's sequence do not affect
            // which trips get the driver signature.
            this.multiloadedTripIds = multiloadedTripIds?.ToArray() ?? Array.Empty<int?>();

            this.tripSignaturesRequired = tripSignaturesRequired;
            this.tripBeingCompleted = tripBeingCompleted;
            this.clientSignatureSubmitted = clientSignatureSubmitted;
            this.driverSignatureSubmitted = driverSignatureSubmitted;
            this.showClientSectionOnly = showClientSectionOnly;
            this.showDriverSectionOnly = showDriverSectionOnly;

            navigationService.ToggleNavControls(true);

            // The signed flags always start false, even when a submitted flag is passed in, so
            // Submit needs a new stroke before it enables.
            clientSigned = false;
            driverSigned = false;

            // Pad sizes are set before SetEnabledControls, which only changes visibility and
            // enabled state and never touches size.
            SetSignaturePadSizes();
            SetEnabledControls();
        }

        /// <summary>
        /// A driver sign-off that is not for a trip, such as the checklist signature.
        /// </summary>
        public TripSignaturePage(SignatureType signatureType, ContentPage pageToReturn)
            : this(signatureType, pageToReturn, null)
        {
        }

        /// <summary>
        /// Raised after the signatures are queued and navigation has run, but before the modal is
        /// popped.
        /// </summary>
        public event EventHandler SignatureSubmitted;

        public bool DriverSignatureSubmitted => driverSignatureSubmitted;

        public bool ClientSignatureSubmitted => clientSignatureSubmitted;

        protected override void OnAppearing()
        {
            // Recomputes back visibility each time the page shows. For checklist types this uses
            // only the driver requirement, so it can show the back label again after
            // SetEnabledControls hid it.
            if (signatureType == SignatureType.TripAttestation)
                BackLabel.IsVisible = !tripBeingCompleted || !signatureSettings.AnySignatureRequired(signatureType, tripSignaturesRequired);
            else
                BackLabel.IsVisible = !signatureSettings.DriverSignatureRequired(signatureType, tripSignaturesRequired);

            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Hardware back always returns true, so the platform never handles it. When a trip is
            // being completed or the page is a checklist sign-off, the page stays open until
            // SignaturesAreComplete is true, and even then it closes without submitting anything.
            if (tripBeingCompleted || signatureType != SignatureType.TripAttestation)
            {
                if (!SignaturesAreComplete())
                    return true; // Prevent going back until the required signatures are complete
            }
            // Not awaited, because this override has to return its bool at once.
            Navigation.PopModalAsync();

            return true;
        }

        /// <summary>
        /// Resets only the visuals of the client section; the callers reset the flags themselves.
        /// </summary>
        private void ClearClientSignaturePad()
        {
            ClientUnableToSignImage.IsVisible = false;
            ClientSignatureSubmittedImage.IsVisible = false;
            ClientSignaturePadView.Clear();
            ClientSignaturePadView.IsEnabled = true;
            ClientSignaturePadViewBlocker.IsVisible = false;
        }

        private void ClearDriverSignaturePad()
        {
            DriverSignatureSubmittedImage.IsVisible = false;
            DriverSignaturePadView.Clear();
            DriverSignaturePadView.IsEnabled = true;
            DriverSignaturePadViewBlocker.IsVisible = false;
        }

        private async void OnBackLabelTapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Clearing the client pad undoes both a drawn signature and an unable-to-sign choice, and
        /// also drops the submitted flag, so Submit can queue the client signature again.
        /// </summary>
        private void OnClearClientSignatureButtonClicked(object sender, EventArgs e)
        {
            clientSigned = false;
            clientUnableToSign = false;
            clientSignatureSubmitted = false;
            ClearClientSignaturePad();
            ClientUnableToSignButton.IsEnabled = true;
            // Visibility follows the setting again here, which can differ from what the
            // type-specific and show-only branches of SetEnabledControls chose.
            ClientUnableToSignButton.IsVisible = signatureSettings.ShowClientUnableToSign;
            SubmitButton.IsEnabled = SignaturesAreComplete();
        }

        private void OnClearDriverSignatureButtonClicked(object sender, EventArgs e)
        {
            driverSigned = false;
            driverSignatureSubmitted = false;
            ClearDriverSignaturePad();
            SubmitButton.IsEnabled = SignaturesAreComplete();
        }

        /// <summary>
        /// Disabling unable-to-sign after a stroke keeps clientSigned and clientUnableToSign from
        /// both being true; only the clear button re-enables it.
        /// </summary>
        private void OnClientSignatureStrokeCompleted(object sender, EventArgs e)
        {
            clientSigned = true;
            ClientUnableToSignButton.IsEnabled = false;
            SubmitButton.IsEnabled = SignaturesAreComplete();
        }

        /// <summary>
        /// Switching to unable-to-sign wipes any drawn strokes and locks the pad, so
        /// StoreClientSignature uses the embedded image instead of the pad.
        /// </summary>
        private void OnClientUnableToSignButtonClicked(object sender, EventArgs e)
        {
            clientUnableToSign = true;
            clientSigned = false;
            SetClientSignaturePadUnableToSign();
            SubmitButton.IsEnabled = SignaturesAreComplete();
        }

        private void OnDriverSignatureStrokeCompleted(object sender, EventArgs e)
        {
            driverSigned = true;
            SubmitButton.IsEnabled = SignaturesAreComplete();
        }

        /// <summary>
        /// A driver-only page skips the client path and all setting checks; every other mode goes
        /// through the combined path.
        /// </summary>
        private async void OnSubmitButtonClicked(object sender, EventArgs e)
        {
            if (showDriverSectionOnly)
                await SubmitDriverSignature();
            else
                await SubmitClientAndDriverSignatures();
        }

        /// <summary>
        /// Each signature is stored only when it was provided on this page and the settings either
        /// require or allow it, so a drawn but disallowed signature is dropped silently. If
        /// LogAndCatch returns true, the exception is swallowed, no event is raised and the modal
        /// stays open.
        /// </summary>
        private async Task SubmitClientAndDriverSignatures()
        {
            try
            {
                if (clientSigned || clientUnableToSign)
                {
                    if (signatureSettings.ClientSignatureRequired(signatureType, tripSignaturesRequired) || signatureSettings.AllowClientSignature)
                        await StoreClientSignature();
                }

                if (driverSigned)
                {
                    if (signatureSettings.DriverSignatureRequired(signatureType, tripSignaturesRequired) || signatureSettings.AllowDriverSignature)
                    {
                        await StoreDriverSignature();

                        // Only the checklist types write a completion flag; a trip attestation
                        // writes nothing here.
                        switch (signatureType)
                        {
                            case SignatureType.PreAssignment:
                                storageService.SetProperty(PreChecklistSignedKey, true.ToString());
                                break;
                            case SignatureType.PostAssignment:
                                storageService.SetProperty(PostChecklistCompleteKey, true.ToString());
                                break;
                        }
                    }
                }

                // Navigation happens beneath the modal before it is popped, so the target page is
                // already in place when the modal closes.
                if (pageToReturn != null)
                {
                    navigationService.NavigateToContentPage(pageToReturn);
                }

                SignatureSubmitted?.Invoke(this, EventArgs.Empty);

                await Navigation.PopModalAsync();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex)) { }
        }

        /// <summary>
        /// Stores the driver signature without checking the settings, because the Submit button on
        /// a driver-only page only enables once driverSigned is true.
        /// </summary>
        private async Task SubmitDriverSignature()
        {
            try
            {
                await StoreDriverSignature();

                switch (signatureType)
                {
                    case SignatureType.PreAssignment:
                        storageService.SetProperty(PreChecklistSignedKey, true.ToString());
                        break;
                    case SignatureType.PostAssignment:
                        storageService.SetProperty(PostChecklistCompleteKey, true.ToString());
                        break;
                }

                // A post-assignment sign-off always goes to today's assigned trip list, even when
                // a return page is given; any other type goes there only when no return page
                // exists.
                if (pageToReturn != null && signatureType != SignatureType.PostAssignment)
                {
                    navigationService.NavigateToContentPage(pageToReturn);
                }
                else
                {
                    // Stores the list mode as the integer value of AssignedToday in text form, so
                    // the trip list opens on that category.
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.AssignedToday).ToString());
                    navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(false));
                }

                navigationService.ToggleNavItemActive(new MessageCenterArg { Screen = (int)TripCategory.AssignedToday, IsEnabled = true });

                SignatureSubmitted?.Invoke(this, EventArgs.Empty);

                await Navigation.PopModalAsync();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex)) { }
        }

        /// <summary>
        /// The image comes either from the embedded unable-to-sign resource or from rendering the
        /// pad at its current size. When the resource stream is null, the memory stream stays empty
        /// and the encoded image is built from zero bytes.
        /// </summary>
        private async Task StoreClientSignature()
        {
            var base64EncodedStringImage = string.Empty;
            using (var signatureMemoryStream = new MemoryStream())
            {
                var signatureStream = clientUnableToSign
                    ? App.Assembly.GetManifestResourceStream($"{App.AssemblyName}.Resources.Images.client_unable_to_sign.png")
                    : await ClientSignaturePadView.GetImageStream(ClientSignaturePadView.Width, ClientSignaturePadView.Height);

                if (signatureStream != null)
                {
                    // Disposes the source stream after copying, whichever way it was obtained.
                    await using (signatureStream)
                        await signatureStream.CopyToAsync(signatureMemoryStream);
                }

                base64EncodedStringImage = Convert.ToBase64String(signatureMemoryStream.ToArray());
            }

            // A client signature carries only the token, image and trip id; unlike the driver
            // signature it has no mode or vehicle id.
            var signature = new Signature
            {
                token = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey),
                encodedImage = base64EncodedStringImage,
                tripID = tripId
            };

            // Locks the client controls once the signature is queued; only the clear button
            // handler, which is also disabled here, would unlock them.
            ClearClientSignatureButton.IsEnabled = false;
            ClientUnableToSignButton.IsEnabled = false;

            storageService.AddOutbound(ApiEndPoint.LogClientSignature, signature, queuePostRequest: true, deleteAllBeforeWrite: true);

            clientSignatureSubmitted = true;
        }

        private async Task StoreDriverSignature()
        {
            // One rendered image is encoded once and shared by every trip that receives the driver
            // signature.
            string base64DriverImage;
            using (var signatureMemoryStream = new MemoryStream())
            {
                await using (var stream = await DriverSignaturePadView.GetImageStream(DriverSignaturePadView.Width, DriverSignaturePadView.HeightRequest))
                {
                    await stream.CopyToAsync(signatureMemoryStream);
                }

                base64DriverImage = Convert.ToBase64String(signatureMemoryStream.ToArray());
            }

            string token = storageService
                .GetStringSetting(CodeSettingKey.AuthCodeKey);

            var vehicleId = storageService.GetInt32Setting(DriverInfoKey.VehicleIDKey);

            // Builds one signature per trip: the page's own trip first, then the multiloaded ones,
            // with duplicates, nulls and zeros removed. For example, tripId 5 with multiloaded ids
            // 5, null, 7 and 0 gives signatures for 5 and 7. The query is lazy and only runs in
            // the foreach below.
            IEnumerable<Signature> signList = multiloadedTripIds
                .Prepend(tripId)
                .Distinct()
                .Where(id => id != null && id.Value != 0)
                .Select(id => new Signature
                {
                    token = token,
                    encodedImage = base64DriverImage,
                    mode = (int)signatureType,
                    tripID = id.Value,
                    vehicleID = vehicleId
                });

            // Both buttons are disabled before queueing, so a second tap cannot submit the same
            // signature again while this method runs.
            ClearDriverSignatureButton.IsEnabled = false;

            SubmitButton.IsEnabled = false;

            // Each trip gets its own outbound request, all carrying the same image, mode and
            // vehicle id.
            foreach (var sign in signList)
                storageService.AddOutbound(ApiEndPoint.LogDriverSignature, sign, queuePostRequest: true, deleteAllBeforeWrite: true);

            driverSignatureSubmitted = true;
        }

        /// <summary>
        /// Clears the pad and shows the unable-to-sign image over it, with the blocker covering the
        /// pad so no new strokes land.
        /// </summary>
        private void SetClientSignaturePadUnableToSign()
        {
            ClientSignaturePadView.Clear();
            ClientUnableToSignImage.IsVisible = true;
            ClientSignaturePadView.IsEnabled = false;
            ClientSignaturePadViewBlocker.IsVisible = true;
        }

        /// <summary>
        /// Works in three stages that overwrite one another: lock state from the submitted flags,
        /// then visibility by signature type, then the show-only overrides. A later stage wins
        /// wherever two stages set the same control, and Submit always starts disabled because no
        /// signed flag can be true yet.
        /// </summary>
        private void SetEnabledControls()
        {
            ClientUnableToSignImage.IsVisible = false;
            if (clientSignatureSubmitted)
            {
                ClientSignatureSubmittedImage.IsVisible = true;
                ClientSignaturePadView.IsEnabled = false;
                ClientSignaturePadViewBlocker.IsVisible = true;
                ClientUnableToSignButton.IsEnabled = false;
            }
            else
            {
                ClientSignatureSubmittedImage.IsVisible = false;
                ClientSignaturePadView.IsEnabled = true;
                ClientSignaturePadViewBlocker.IsVisible = false;
                ClientUnableToSignButton.IsEnabled = true;
            }

            if (driverSignatureSubmitted)
            {
                DriverSignatureSubmittedImage.IsVisible = true;
                DriverSignaturePadView.IsEnabled = false;
                DriverSignaturePadViewBlocker.IsVisible = true;
            }
            else
            {
                DriverSignatureSubmittedImage.IsVisible = false;
                DriverSignaturePadView.IsEnabled = true;
                DriverSignaturePadViewBlocker.IsVisible = false;
            }

            // The "unable to sign" button follows the setting, and stays disabled once the client
            // signature is submitted.
            ClientUnableToSignButton.IsVisible = signatureSettings.ShowClientUnableToSign;
            ClientUnableToSignButton.IsEnabled = signatureSettings.ShowClientUnableToSign && !clientSignatureSubmitted;
            SubmitButton.IsEnabled = false;

            // Checklist sign-offs hide the whole client section and the back label; the driver
            // pad's visibility is not set here and keeps its XAML value.
            switch (signatureType)
            {
                case SignatureType.PreAssignment:
                case SignatureType.PostAssignment:
                    // Driver vehicle signature only.
                    AttestationLabel.IsVisible = true;
                    AttestationLabel.Text = "By signing, I certify that this vehicle inspection is accurate to the best of my knowledge.";
                    ClientSignaturePadLabel.IsVisible = false;
                    ClientSignaturePadView.IsVisible = false;
                    ClientSignatureLine.IsVisible = false;
                    ClientSignatureLabel.IsVisible = false;
                    ClearClientSignatureButton.IsVisible = false;
                    ClientUnableToSignButton.IsVisible = false;
                    BackLabel.IsVisible = false;
                    SubmitButton.IsVisible = true;
                    break;
                // A trip attestation shows each section only when its signature is allowed, and
                // shows Submit only when at least one is. The unable-to-sign visibility set here
                // replaces the value taken from ShowClientUnableToSign above.
                case SignatureType.TripAttestation:
                    BackLabel.IsVisible = !tripBeingCompleted || !signatureSettings.AnySignatureRequired(signatureType, tripSignaturesRequired);
                    ClientSignaturePadLabel.IsVisible = signatureSettings.AllowClientSignature;
                    ClientSignaturePadView.IsVisible = signatureSettings.AllowClientSignature;
                    ClientSignatureLine.IsVisible = signatureSettings.AllowClientSignature;
                    ClientSignatureLabel.IsVisible = signatureSettings.AllowClientSignature;
                    ClearClientSignatureButton.IsVisible = signatureSettings.AllowClientSignature;
                    ClientUnableToSignButton.IsVisible = signatureSettings.AllowClientSignature;
                    ClearDriverSignatureButton.IsVisible = signatureSettings.AllowDriverSignature;
                    AttestationLabel.IsVisible = signatureSettings.AllowDriverSignature;
                    AttestationLabel.Text = driverAttestationMessage ?? "I certify that I have provided the indicated transportation services.";
                    DriverSignaturePadLabel.IsVisible = signatureSettings.AllowDriverSignature;
                    DriverSignaturePadView.IsVisible = signatureSettings.AllowDriverSignature;
                    DriverSignatureLine.IsVisible = signatureSettings.AllowDriverSignature;
                    DriverSignatureLabel.IsVisible = signatureSettings.AllowDriverSignature;
                    SubmitButton.IsVisible = signatureSettings.AllowAnySignature;
                    break;
            }

            // This overrides settings above.
            if (showClientSectionOnly)
            {
                // A client-only page shows the unable-to-sign button whatever the setting,
                // although its enabled state still comes from the setting and the submitted flag
                // set earlier.
                BackLabel.IsVisible = !tripBeingCompleted || !signatureSettings.AnySignatureRequired(signatureType, tripSignaturesRequired);
                ClientSignaturePadLabel.IsVisible = true;
                ClientSignaturePadView.IsVisible = true;
                ClientSignatureLine.IsVisible = true;
                ClientSignatureLabel.IsVisible = true;
                ClearClientSignatureButton.IsVisible = true;
                ClientUnableToSignButton.IsVisible = true;
                ClearDriverSignatureButton.IsVisible = false;
                AttestationLabel.IsVisible = false;
                DriverSignaturePadLabel.IsVisible = false;
                DriverSignaturePadView.IsVisible = false;
                DriverSignatureLine.IsVisible = false;
                DriverSignatureLabel.IsVisible = false;
                SubmitButton.IsVisible = signatureSettings.AllowAnySignature;
            }
            else if (showDriverSectionOnly)
            {
                // This also overrides settings above.
                BackLabel.IsVisible = !tripBeingCompleted || !signatureSettings.AnySignatureRequired(signatureType, tripSignaturesRequired);
                ClientSignaturePadLabel.IsVisible = false;
                ClientSignaturePadView.IsVisible = false;
                ClientSignatureLine.IsVisible = false;
                ClientSignatureLabel.IsVisible = false;
                ClearClientSignatureButton.IsVisible = false;
                ClientUnableToSignButton.IsVisible = false;
                ClearDriverSignatureButton.IsVisible = true;
                AttestationLabel.IsVisible = true;
                AttestationLabel.Text = driverAttestationMessage ?? "I certify that I have provided the indicated transportation services.";
                DriverSignaturePadLabel.IsVisible = true;
                DriverSignaturePadView.IsVisible = true;
                DriverSignatureLine.IsVisible = true;
                DriverSignatureLabel.IsVisible = true;
                SubmitButton.IsVisible = true;
                // driverSigned is still false at construction, so this keeps Submit disabled until
                // the first driver stroke.
                SubmitButton.IsEnabled = driverSigned;
            }
        }

        /// <summary>
        /// Fits the pads to the screen width and scales the height to match. For example, a 1080
        /// pixel wide display at density 2.625 is 411.43 units wide, which is under 600, so the
        /// height is 411.43 / 600 * 150 = 102.86. A display 600 units or wider gets the full 600 by
        /// 150.
        /// </summary>
        private void SetSignaturePadSizes()
        {
            // DeviceDisplay gives pixels; dividing by the density gives the width in device units.
            double viewWidth = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
            double width = viewWidth < SignaturePadWidth ? viewWidth : SignaturePadWidth;
            // Scaling the height by the same factor as the width keeps the 4 to 1 pad shape on
            // narrow screens.
            double height = width < SignaturePadWidth ? (width / SignaturePadWidth) * SignaturePadHeight : SignaturePadHeight;

            ClientSignaturePadView.WidthRequest = width;
            ClientSignaturePadView.HeightRequest = height;
            DriverSignaturePadView.WidthRequest = width;
            DriverSignaturePadView.HeightRequest = height;
        }

        /// <summary>
        /// Each side counts as met when its section is hidden by a show-only flag, when the
        /// settings don't require it, or when it was signed on this page; for the client side,
        /// choosing unable-to-sign also counts. For example, with the driver signature required,
        /// the client signature optional and driverSigned true, this returns true.
        /// </summary>
        private bool SignaturesAreComplete()
        {
            var driverRequirementsMet = showClientSectionOnly || !signatureSettings.DriverSignatureRequired(signatureType, tripSignaturesRequired) || driverSigned;
            var clientRequirementsMet = showDriverSectionOnly || !signatureSettings.ClientSignatureRequired(signatureType, tripSignaturesRequired) || clientSigned || clientUnableToSign;
            return driverRequirementsMet && clientRequirementsMet;
        }
    }
}
