/*
 * Shows at most one asbestos alert based on a list of spec lines, and only when the list contains
 * a line with Type "group" and Description "asbest". A confirmed alert wins when a line whose
 * description contains "aanwezig" has the value "ja". Otherwise a risk alert appears when a line
 * whose description contains "bouwjaar" parses to a year before 1995.
 */
using Albelio.Solrimex.Api;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class AsbestosHelper
    {
        public static void ShowWarning(List<ApiSLSpecLine> SLSpecLines)
        {
            // ToLower makes both the Type and the Description comparison case-insensitive, so
            // "Group" and "ASBEST" also match.
            if (SLSpecLines != null && SLSpecLines.Any(x => x.Type.ToLower().Equals("group") && x.Description.ToLower().Equals("asbest")))
            {
                // The search covers the whole list, not only lines near the asbestos group, and
                // takes the first description that contains "aanwezig".
                var lineWithYesNo = SLSpecLines.Find(x => x.Description.ToLower().Contains("aanwezig"));
                if (lineWithYesNo != null && !string.IsNullOrWhiteSpace(lineWithYesNo.Value) && lineWithYesNo.Value.ToLower() == "ja")
                {
                    Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("ASBEST AANWEZIG!", "Let op! In dit gebouw is asbest aangetroffen", 
                        AlbelioTranslations.AppResources.Ok);
                    // Returning here keeps the risk alert from also appearing. DisplayAlert is not
                    // awaited, so the method ends before the user dismisses the alert.
                    return;
                }
                var lineWithYear = SLSpecLines.Find(x => x.Description.ToLower().Contains("bouwjaar"));
                if (lineWithYear != null && !string.IsNullOrWhiteSpace(lineWithYear.Value))
                {
                    var year = 1995;
                    // For example, "1980" parses and shows the alert, while "1995" or non-numeric
                    // text like "ca. 1970" shows nothing.
                    if (int.TryParse(lineWithYear.Value, out year))
                    {
                        //Show warning if year is before 1995
                        if (year < 1995)
                        {
                            Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("MOGELIJK ASBEST!", 
                                "Let op! In dit gebouw is er een asbest risico", AlbelioTranslations.AppResources.Ok);
                        }
                    }
                }
            }
        }
    }
}
