/*
 * Flyout page that picks its first detail content and then swaps content when messages arrive.
 * With no current company code and no stored company, it shows company selection. Otherwise, on
 * first appearance, it asks the navigation service to go to driver login or the list. Navigation
 * messages run on the main thread, one at a time under an async lock. Menu messages toggle the
 * flyout, and every change in whether it is presented is broadcast back.
 */
using fenrator.Services.Navigation;
using Nito.AsyncEx;
using fenrator;
using fenrator.Services.Storage;

namespace fenrator;

public partial class MainPage : FlyoutPage
{
    /// <summary>
    /// Appearing can fire each time the page is shown, so this flag limits the start navigation to
    /// the first time.
    /// </summary>
    private bool firstAppearance = true;
    private readonly AsyncLock navigationLock = new AsyncLock();

    public MainPage()
    {
        try
        {
            InitializeComponent();

            var storageService = new StorageService();
            var companyCode = App.Current.Company?.Code;
            var goToCompanyLoginOrList = false;

            if (!string.IsNullOrEmpty(companyCode))
            {
                goToCompanyLoginOrList = true;
            }
            else if (storageService.GetCompany() == null)
            {
                // Only this branch sets Detail here; the other branches leave it unchanged until
                // the first-appearance navigation.
                Detail = new NavigationPage(new SelectCompanyPage());
            }
            else
            {
                goToCompanyLoginOrList = true;
            }

            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            MessagingCenter.Subscribe<NavigationService, ContentPage>(this, "NavigateToContentPage", async (_, contentPage) =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    using (await navigationLock.LockAsync())
                    {
                        if (Detail is NavigationPage page)
                        {
                            var currentPage = page.RootPage;

                            //don't try to navigate to the same content page
                            if (contentPage != currentPage)
                            {
                                // The new page is inserted beneath the current root and then the
                                // stack is popped to root. This leaves the new page as the only
                                // root, replacing the old content rather than sitting on top of
                                // it. A failed pop is logged and ignored.
                                page.Navigation.InsertPageBefore(contentPage, currentPage);
                                try
                                {
                                    await page.PopToRootAsync();
                                }
                                catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
                                {
                                }
                                NavigationPage.SetHasNavigationBar(contentPage, true);
                                // The page is now the stack's root, so no back button is shown.
                                NavigationPage.SetHasBackButton(contentPage, false);
                            }
                        }
                        // The flyout closes even when Detail is not a NavigationPage or the
                        // requested page is already shown.
                        IsPresented = false;
                    }
                });
            }, null);

            // Toggle the Hamburger
            MessagingCenter.Subscribe<NavigationService>(this, "ToggleMenu", (sender) =>
            {
                IsPresented = !IsPresented;
            }, null);

            IsPresentedChanged += OnPresentedChanged;

            if (goToCompanyLoginOrList)
            {
                Appearing += (object? sender, EventArgs e) =>
                {
                    if (firstAppearance)
                    {
                        var navigationService = new NavigationService();
                        // companyCode was captured in the constructor and is empty when the
                        // company is known only from storage.
                        navigationService.NavigateToDriverLoginOrList(companyCode);
                        firstAppearance = false;
                    }
                };
            }
        }
        catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
        {
        }
    }

    private void OnPresentedChanged(object? sender, EventArgs e)
    {
        try
        {
            // The send is posted to the main thread, where subscribers get the presented flag as
            // it stands when the post runs.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(this, "HamburgerMenuPresented", IsPresented);
            });
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }
}
