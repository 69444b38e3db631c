/*
 * Shows the help text for a code and cert flag in an alert titled Deviation. When no text is
 * found, it shows the call-head-office message instead. Show offers one OK button, while ShowYesNo
 * returns the user's choice.
 */
using Albelio.Solrimex.Mobile.Repositories;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class HelpMessageHelper
    {
        /// <summary>
        /// The returned task is DisplayAlert's, so awaiting it waits until the alert is dismissed.
        /// </summary>
        public static System.Threading.Tasks.Task Show(string code, bool cert)
        {
            var message = OptionRepository.FindHelpByCode(code, cert);
            if (message != null)
            {
                return Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Deviation, message.textvalue, AlbelioTranslations.AppResources.Ok);
            }
            return Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AlbelioTranslations.AppResources.Deviation, AlbelioTranslations.AppResources.CallHeadOfficeForHelpText, AlbelioTranslations.AppResources.Ok);
        }

        /// <summary>
        /// The task completes with true when Yes is tapped and false when No is tapped.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> ShowYesNo(string code, bool cert)
        {
            var message = OptionRepository.FindHelpByCode(code, cert);
            if (message != null)
            {
                return Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert( AlbelioTranslations.AppResources.Deviation,
                message.textvalue,  AlbelioTranslations.AppResources.Yes, AlbelioTranslations.AppResources.No);
            }
            return Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert( AlbelioTranslations.AppResources.Deviation,  AlbelioTranslations.AppResources.CallHeadOfficeForHelpText,  AlbelioTranslations.AppResources.Yes,  AlbelioTranslations.AppResources.No);
        }
    }
}
