/*
 * Tracks the company code on the company selection screen and whether Continue can be pressed. The
 * code starts from the current app's company and follows "CompanyChanged" messages that App sends
 * through MessagingCenter. Both CompanyCode and IsProcessing raise a change for the computed
 * IsContinueButtonEnabled.
 */
using System;
using Microsoft.Maui.Controls;

namespace fenrator.ViewModels
{
    public class SelectCompanyViewModel : ViewModelBase
    {
        private string companyCode;
        private string helpText;
        private bool isProcessing;

        public SelectCompanyViewModel()
        {
            MessagingCenter
                .Subscribe<App, Models.Company>(this, "CompanyChanged", (app, company) =>
                {
                    // A null company clears the code, which disables Continue.
                    CompanyCode = company?.Code;
                });

            // With no App or no company, the code stays null.
            CompanyCode = App.Current?.Company?.Code;
        }

        public string CompanyCode
        {
            get { return companyCode; }
            set
            {
                if (SetProperty(ref companyCode, value))
                {
                    OnPropertyChanged(nameof(IsContinueButtonEnabled));
                }
            }
        }

        public string HelpText
        {
            get { return helpText; }
            set { SetProperty(ref helpText, value); }
        }

        public bool IsContinueButtonEnabled
        {
            // For example, "AB12" enables the button when not processing; "AB1" or null does not.
            get { return !IsProcessing && this.CompanyCode != null && this.CompanyCode.Length >= 4; }
        }

        public bool IsProcessing
        {
            get { return isProcessing; }
            set
            {
                if (SetProperty(ref isProcessing, value))
                {
                    OnPropertyChanged(nameof(IsContinueButtonEnabled));
                }
            }
        }

        public string PrivacyPolicyUrl { get; set; }

        public string Version { get; set; }
    }
}
