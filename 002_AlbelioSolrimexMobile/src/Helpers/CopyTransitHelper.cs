/*
 * Builds a new, unsaved TransitInputViewModel from either a transit definition or an existing
 * transit input. Each overload maps the source with the shared AutoMapper instance and clears
 * Code, Key and InternalKey. It also assigns a fresh LocalGuid, sets the status to New and
 * Concept, and links the copy to the worksheet's LocalGuid. Copied units become new UnitInput
 * objects whose GuidReference points at the new transit's LocalGuid, and the marker found under
 * the source code is attached. The methods only read from repositories; saving the returned model
 * is left to the caller.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Helpers
{
    using Api = Albelio.Solrimex.Api;
    public class CopyTransitHelper
    {
        /// <summary>
        /// When keepMarker is false, units are copied and the marker becomes a new record. When it
        /// is true, no units are copied, the construction fields are blanked and the existing
        /// marker is kept under its own identity.
        /// </summary>
        public static TransitInputViewModel CopyToNewTransitInputViewModel(TransitDef transitDef, WorksheetViewModel worksheet, bool keepMarker = false)
        {
            var transitInput = MapperInstance.Instance.Mapper.Map<TransitInput>(transitDef); ;
            // Per the existing comment, Transit_Type 1 denotes a correction. Only then is the
            // definition's code kept as Original_Code, and this must happen before Code is cleared
            // below.
            transitInput.Original_Code = transitDef.Transit_Type == 1 ? transitInput.Code : null;

            var model = new TransitInputViewModel();
            model.Transit = transitInput;
            model.Transit.Code = "";
            model.Transit.Service_Order_No = transitDef.Last_Service_Order_No;
            model.Transit.Key = null;
            model.Transit.InternalKey = null;
            // Without a worksheet, GuidReference becomes an empty string rather than null.
            model.Transit.GuidReference = worksheet != null ? worksheet.Worksheet.LocalGuid : "";
            model.Transit.RecordStatus = Api.LocalRecordStatus.New;
            model.Transit.LocalGuid = Guid.NewGuid().ToString("N");
            model.Transit.Status = Api.TransitStatus.Concept;
            // Only for corrections
            if (transitDef.Transit_Type == 1)
            {
                // Only "BEFORE" pictures are carried over. The returned picture objects are
                // re-keyed in place and reattached to the new transit through GuidReference.
                var pictures = TransitPictureRepository.FindDefByTransit(transitDef.Code).FindAll(x => x.Document_Type == "BEFORE");
                foreach (var picture in pictures)
                {
                    picture.Key = null;
                    picture.InternalKey = null;
                    picture.LocalGuid = Guid.NewGuid().ToString("N");
                    picture.GuidReference = model.Transit.LocalGuid;
                    picture.RecordStatus = Api.LocalRecordStatus.New;
                    picture.SyncStatus = Api.SyncStatus.New;
                    model.Pictures.Add(picture);
                }
            }


            // This branch copies the definition's units. The else branch leaves UnitsInputs as the
            // view model already had it.
            if (!keepMarker)
            {
                var units = UnitRepository.FindDefByTransit(transitDef.Code);
                model.UnitsInputs = new List<UnitInput>();
                foreach (var unit in units)
                {
                    var unitInput = MapperInstance.Instance.Mapper.Map<UnitInput>(unit);
                    unitInput.Key = null;
                    unitInput.RecordStatus = Api.LocalRecordStatus.New;
                    unitInput.LocalGuid = Guid.NewGuid().ToString("N");
                    // Zeroing the line references keeps a copied unit from pointing at the
                    // source's unit lines.
                    unitInput.Original_Line = 0;
                    unitInput.UnitDefLine = 0;
                    unitInput.GuidReference = model.Transit.LocalGuid;
                    unitInput.Copy_Status = Api.Copy_Status.New;
                    model.UnitsInputs.Add(unitInput);
                }
            }
            else
            {
                // When the marker is kept, the construction and fire-retardancy fields, both short
                // and full, are blanked so they must be chosen again.
                model.Transit.Construction_Category_Full = "";
                model.Transit.Construction_Category = "";
                model.Transit.Construction = "";
                model.Transit.ConstructionFull = "";
                model.Transit.Fire_Retardancy_Factor = "";
                model.Transit.Fire_Retardancy_FactorFull = "";
            }
            model.Transit.Last_Step = 0;

            // The marker object returned by the lookup is modified directly and attached to the
            // model.
            model.Marker = MarkerRepository.FindByCode(transitDef.Code);
            if (model.Marker != null)
            {
                model.Marker.TransitCode = "";
                model.Marker.GuidReference = model.Transit.LocalGuid;
                // Modified is the default, and it is overwritten with New when the marker is not
                // kept. A kept marker ends as Modified with EditSynced and MarkerState.Transit.
                model.Marker.RecordStatus = Api.LocalRecordStatus.Modified;
                if (!keepMarker)
                {
                    model.Marker.LocalGuid = Guid.NewGuid().ToString("N");
                    model.Marker.RecordStatus = Api.LocalRecordStatus.New;
                    // Clearing Id and InternalKey, together with the new LocalGuid, removes the
                    // source marker's identity from the copy.
                    model.Marker.Id = 0;
                    model.Marker.InternalKey = null;
                }
                else
                {
                    model.Marker.SyncStatus = Api.SyncStatus.EditSynced;
                    model.Marker.MarkerState = Api.MarkerState.Transit;
                }
            }
            return model;
        }

        /// <summary>
        /// Copies from an input rather than a definition. The source's code and LocalGuid are
        /// captured first because the unit and marker lookups below use them.
        /// </summary>
        public static TransitInputViewModel CopyToNewTransitInputViewModel(TransitInput transitInput, WorksheetViewModel worksheet)
        {
            string oldLineCode = transitInput.Code;
            string guidReference = transitInput.LocalGuid;
            var newTransitInput = new TransitInput();
            MapperInstance.Instance.Mapper.Map(transitInput, newTransitInput);
            // Non-corrections get an empty Original_Code here, where the definition overload uses
            // null.
            newTransitInput.Original_Code = transitInput.Transit_Type == 1 ? oldLineCode : "";

            var model = new TransitInputViewModel();
            model.Transit = newTransitInput;
            model.Transit.Code = "";
            // A null service order number becomes an empty string.
            model.Transit.Service_Order_No = transitInput.Service_Order_No ?? "";
            model.Transit.Key = null;
            model.Transit.InternalKey = null;
            model.Transit.GuidReference = worksheet != null ? worksheet.Worksheet.LocalGuid : "";
            model.Transit.RecordStatus = Api.LocalRecordStatus.New;
            model.Transit.LocalGuid = Guid.NewGuid().ToString("N");
            model.Transit.Status = Api.TransitStatus.Concept;


            // Corrections and unnumbered lines take units from the inputs linked to the source's
            // LocalGuid, and others take them from the definitions under the old code. For
            // example, Type 1 with Line_No 5 uses inputs, Type 0 with Line_No 0 uses inputs, and
            // Type 0 with Line_No 5 uses definitions.
            if (model.Transit.Transit_Type == 1 || model.Transit.Line_No == 0)
            {
                var units = UnitRepository.FindInputByGuid(guidReference);
                model.UnitsInputs = new List<UnitInput>();
                foreach (var unit in units)
                {
                    var unitInput = MapperInstance.Instance.Mapper.Map<UnitInput>(unit);
                    unitInput.Key = null;
                    unitInput.RecordStatus = Api.LocalRecordStatus.New;
                    unitInput.LocalGuid = Guid.NewGuid().ToString("N");
                    unitInput.Original_Line = 0;
                    unitInput.UnitDefLine = 0;
                    unitInput.GuidReference = model.Transit.LocalGuid;
                    unitInput.Copy_Status = Api.Copy_Status.New;
                    model.UnitsInputs.Add(unitInput);
                }
            }
            else
            {
                var units = UnitRepository.FindDefByTransit(oldLineCode);
                model.UnitsInputs = new List<UnitInput>();
                foreach (var unit in units)
                {
                    var unitInput = MapperInstance.Instance.Mapper.Map<UnitInput>(unit);
                    unitInput.Key = null;
                    unitInput.RecordStatus = Api.LocalRecordStatus.New;
                    unitInput.LocalGuid = Guid.NewGuid().ToString("N");
                    unitInput.Original_Line = 0;
                    unitInput.UnitDefLine = 0;
                    unitInput.GuidReference = model.Transit.LocalGuid;
                    unitInput.Copy_Status = Api.Copy_Status.New;
                    model.UnitsInputs.Add(unitInput);
                }
            }
            model.Transit.Last_Step = 0;
            // Unlike the definition overload, this one always turns the found marker into a new
            // record with a cleared identity.
            model.Marker = MarkerRepository.FindByCode(oldLineCode);
            if (model.Marker != null)
            {
                model.Marker.TransitCode = "";
                model.Marker.LocalGuid = Guid.NewGuid().ToString("N");
                model.Marker.GuidReference = model.Transit.LocalGuid;
                model.Marker.RecordStatus = Api.LocalRecordStatus.New;
                model.Marker.Id = 0;
                model.Marker.InternalKey = null;
            }
            return model;
        }
    }
}
