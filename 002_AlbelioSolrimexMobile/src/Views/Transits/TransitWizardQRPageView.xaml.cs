/*
 * Lets the user fill in a transit's code by scanning it, as one page of a paginated wizard. A
 * click opens a modal scanner page, and only its first result is handled. That result is cleaned,
 * then checked against the repository: a new code goes into the view model and the label, while an
 * existing one is raised through CodeExists. TransitInputViewModel must be set before OnAppearing
 * or the validity checks run.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui.Pages;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardQRPageView : ContentView, IAlbelioPaginationPage
{
    public TransitWizardQRPageView()
    {
        InitializeComponent();
    }
    
    public TransitInputViewModel TransitInputViewModel { get; set; }
    public event EventHandler<string> CodeExists;
    public event EventHandler toNextPage;
    
    public bool IsValidForNextPage()
    {
        // Forward navigation stays blocked until a code has been set, either by a scan or already
        // held by the model.
        return !String.IsNullOrEmpty(TransitInputViewModel.Transit.Code);
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }

    public void OnAppearing()
    {
        codeTextLabel.Text = TransitInputViewModel.Transit.Code ?? "";
    }
    
    public Action<string> Edited { get; set; }
    public bool StoreCodeAsReference { get; set; }

    /// <summary>
    /// Reset each time a new scanner page is created, so each scanner session accepts exactly one
    /// result.
    /// </summary>
    bool handled;
    /// <summary>
    /// Non-null while a scanner is open, so repeated taps do not push a second one.
    /// </summary>
    ZXingScannerPage scanPage;
    
    private void Handle_Clicked(object sender, EventArgs e)
    {
        if (scanPage == null)
        {
            handled = false;
            scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (k, result) =>
            {
                // The scanner can report several results for one scan, so any result after the
                // first is ignored.
                if (!handled)
                {
                    handled = true;
                    // Navigation and label updates are marshalled onto the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopModalAsync();
                        var code = strip(result.Text);
                        // When the code already exists, the label and model are left unchanged.
                        if (! TransitRepository.TransitsExitsByCode(code) )
                        {
                            codeTextLabel.Text = code;
                            TransitInputViewModel.Transit.Code = code;
                            
                            // DisplayAlert is not awaited, so the code is cleared at once. For
                            // example, a 21-character code ends up empty, and IsValidForNextPage
                            // then returns false.
                            if (code.Length > 20)
                            {
                                Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.QRCode, 
                                    AlbelioTranslations.AppResources.QRCodeTooLong, AlbelioTranslations.AppResources.Ok);
                                codeTextLabel.Text = "";
                                TransitInputViewModel.Transit.Code = "";
                            }
                            
                            // This runs after the length check, so an overlong code copies an
                            // empty Reference.
                            if (StoreCodeAsReference)
                                TransitInputViewModel.Transit.Reference = TransitInputViewModel.Transit.Code;
                        }
                        else
                        {
                            if (CodeExists != null)
                                CodeExists.Invoke(this, code);
                        }
                    });
                }
            };
            scanPage.Disappearing += (sender, e) =>
            {   
                // Clearing the page here lets the next click open a fresh scanner.
                scanPage = null;
            };
            Navigation.PushModalAsync(scanPage);
        }
    }

    private string strip(string v)
    {
        // "\r\n" is removed before "\n" so that no stray "\r" is left behind. For example,
        // "(AB12)\r\n" becomes "AB12".
        return v.Replace("(", "").Replace(")", "").Replace("\r\n", "").Replace("\n", "").Trim();
    }
}
