/*
 * Collects a transit being entered together with its unit inputs, pictures, last wizard unit, base
 * unit and marker; the constructor prepares a new, unsynced local transit record.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using System;
using System.Collections.Generic;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    /// <summary>
    /// View Model class for the Wizard classes to get nice and clean transit code
    /// </summary>
    public class TransitInputViewModel
    {
        public TransitInputViewModel()
        {
            // Default init Transit
            Transit = new TransitInput();
            // The "N" format gives 32 hex digits without hyphens, a fresh local key for each view
            // model.
            Transit.LocalGuid = Guid.NewGuid().ToString("N");
            Transit.SyncStatus = SyncStatus.None;
            // A new transit starts marked for creation and not synced, with Status set to
            // Changedrawing and StatusSpecified set alongside it.
            Transit.RecordStatus = LocalRecordStatus.MarkedForCreate;
            Transit.Status = Albelio.Solrimex.Api.TransitStatus.Changedrawing;
            Transit.StatusSpecified = true;
            Pictures = new List<TransitPicture>();
            UnitsInputs = new List<UnitInput>();
        }

        public TransitInput Transit { get; set; }
        public List<UnitInput> UnitsInputs { get; set; }
        public List<TransitPicture> Pictures { get; set; }
        public UnitWizardItem LastUnit { get; set; }
        public UnitInput BaseUnitInput { get; set; }
        public Marker Marker { get; set; }
    }
}
