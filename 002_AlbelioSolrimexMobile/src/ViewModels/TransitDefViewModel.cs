using Albelio.Solrimex.Mobile.Models;
using System.Collections.Generic;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    /// <summary>
    /// View Model class for TransitDef/Unit/Units classes like in the TransitDetail class
    /// </summary>
    public class TransitDefViewModel
    {
        /// <summary>
        /// Only Transit is created here. UnitsDef, Pictures and Marker stay null until assigned, so
        /// check them before use.
        /// </summary>
        public TransitDefViewModel()
        {
            // Default init Transit
            Transit = new TransitDef();
        }

        public TransitDef Transit { get; set; }
        public List<UnitDef> UnitsDef { get; set; }
        public List<TransitPicture> Pictures { get; set; }
        public Marker Marker { get; set; }
    }
}
