/*
 * Holds one solution line from a unit's solution history for the solution icon view. It also turns
 * its Solution_Quality text into a hex colour. All other members are plain auto-properties.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    /// <summary>
    /// View Model class for solution icons view functionality
    /// This class is related to the solution history
    /// </summary>
    public class ImplementationViewModel
    {
        public string SolutionDescription { get; set; }
        public string UnitCode { get; set; }
        public string SolutionCode { get; set; }
        public string start_unit_code { get; set; }
        public string base_unit { get; set; }
        public int Line_No { get; set; }
        public string Unit_Type { get; set; }
        public int Last_Base_Question { get; set; }
        public Solution Solution { get; set; }
        public string Solution_Quality { get; set; }

        public string HexColor
        {
            get
            {
                // Green is also returned whenever Solution_Quality is null, blank or matches none
                // of the cases below, so an unknown value such as "Onbekend" gives "#00FF00".
                string color = "#00FF00"; // Default color gecertificeerd

                if (!string.IsNullOrWhiteSpace(Solution_Quality))
                {
                    // Trimming lets " Gelijkwaardig " match and give "#FFC000". Matching stays
                    // case-sensitive, so "gecertificeerd" falls through to the green default. Both
                    // Best Practice spellings give yellow.
                    switch (Solution_Quality.Trim())
                    {
                        case "Gecertificeerd":
                            color = "#00FF00";
                            break;
                        case "Best Practice":
                        case "Best Practic":
                            color = "#FFFF00";
                            break;
                        case "Gelijkwaardig":
                            color = "#FFC000";
                            break;
                        case "Niet gecertificeerd":
                            color = "#FF0000";
                            break;
                    }
                }

                return color;
            }
        }
    }
}
