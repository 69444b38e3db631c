/*
 * Saves a new inspection line for a transit definition, along with an optional picture, and
 * updates the transit's marker. It then removes the transit code from the transit queue. Cleanup
 * removes the line, the picture and the queue entry, but leaves marker changes as they were.
 */
using System;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Helpers
{
    using Api = Albelio.Solrimex.Api;
    public class InspectionHelper
    {
        public static void SaveNewInspection(TransitDefViewModel transitDefViewModel, InspectionLine inspectionLine, TransitPicture transitPicture)
        {
            inspectionLine.Transit_Code = transitDefViewModel.Transit.Code;
            inspectionLine.Reference = transitDefViewModel.Transit.Reference ?? "";
            inspectionLine.SL = transitDefViewModel.Transit.Location_code;
            inspectionLine.Inspection_Date_Fixed = DateTime.Now;
            inspectionLine.LocalGuid = Guid.NewGuid().ToString("N");
            inspectionLine.SyncStatus = Api.SyncStatus.New;
            // Key and InternalKey both equal the new LocalGuid. That value must be set before the
            // picture below reuses it as its own keys.
            inspectionLine.Key = inspectionLine.LocalGuid;
            inspectionLine.InternalKey = inspectionLine.LocalGuid;
            // With no picture, the file reference is an empty string.
            inspectionLine.Transit_Picture_File = transitPicture != null ? transitPicture.File : "";

            InspectionLineRepository.Add(inspectionLine);
            if (transitPicture != null)
            {
                transitPicture.GuidReference = inspectionLine.LocalGuid;
                transitPicture.Key = transitPicture.GuidReference;
                transitPicture.InternalKey = transitPicture.Key;
                transitPicture.SyncStatus = Api.SyncStatus.New;
                TransitPictureRepository.AddInput(transitPicture);
            }
            if (transitDefViewModel.Marker != null)
            {
                // A marker that is not new is set to Existing and EditSynced, while a new marker
                // keeps its New status.
                if (transitDefViewModel.Marker.RecordStatus != Api.LocalRecordStatus.New)
                {
                    transitDefViewModel.Marker.RecordStatus = Api.LocalRecordStatus.Existing;
                    transitDefViewModel.Marker.SyncStatus = Api.SyncStatus.EditSynced;
                }

                // The statuses are compared as exact, case-sensitive strings. Any other value
                // leaves MarkerState unchanged.
                if (inspectionLine.Execution_Status == "Afwijking")
                {
                    transitDefViewModel.Marker.MarkerState = Api.MarkerState.Deviation;
                }
                else if (inspectionLine.Execution_Status == "In orde")
                {
                    transitDefViewModel.Marker.MarkerState = Api.MarkerState.Ok;
                }

                // A New marker is inserted and any other marker is updated.
                if (transitDefViewModel.Marker.RecordStatus == Api.LocalRecordStatus.New)
                {
                    MarkerRepository.Add(transitDefViewModel.Marker);
                }
                else { MarkerRepository.Update(transitDefViewModel.Marker); }
            }


            // The queue entry is removed last, after every write above.
            TransitQueueRepository.Remove(inspectionLine.Transit_Code);
        }

        /// <summary>
        /// Marker changes made by SaveNewInspection are not reverted here.
        /// </summary>
        public static void Cleanup(InspectionLine inspectionLine, TransitPicture transitPicture)
        {
            TransitQueueRepository.Remove(inspectionLine.Transit_Code);
            InspectionLineRepository.Remove(inspectionLine);
            if (transitPicture != null)
            {
                TransitPictureRepository.Delete(transitPicture);
            }
        }
    }
}
