/*
 * Saves a survey worksheet with its transits, unit inputs, pictures and markers through their
 * repositories, and loads them back. SaveWorksheet gives new records a LocalGuid. Through
 * GuidReference it points each transit at the worksheet's LocalGuid, and each unit input, new
 * picture and marker at its transit's LocalGuid; FillViewModel follows the same links back.
 * Created records are added and Updated ones rewritten, with children set to Synchronized and
 * flagged NewLocalOnly or, when previously Synchronized, ModifiedLocalOnly. FillViewModel reads
 * the Worksheet and LocationCode that BuildWorksheetViewModel sets.
 */
using System;
using System.Collections.Generic;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Helpers;

public class SurveyHelper
{
    public static void SaveWorksheet(WorksheetViewModel viewModel)
    {
        var worksheet = viewModel.Worksheet;

        // On Worksheet Update
        if (viewModel.Worksheet.RecordStatus == LocalRecordStatus.Updated)
        {
            // A worksheet whose status is neither Updated nor Created is not saved, though its
            // transits below still are.
            worksheet.No_of_Transit_Lines = viewModel.Transits.Count;
            worksheet.Date_Modified = DateTime.Now;
            WorksheetRepository.Update(worksheet);
        }
        // On new worksheet
        else if (viewModel.Worksheet.RecordStatus == LocalRecordStatus.Created)
        { 
            // Create new worksheet
            worksheet.LocalGuid = Guid.NewGuid().ToString("N");
            // Key and InternalKey both take the 32-digit hyphenless LocalGuid from the "N" format,
            // which transits below copy as GuidReference.
            worksheet.Key = worksheet.LocalGuid;
            worksheet.InternalKey = worksheet.Key;
            worksheet.Date_Created = DateTime.Now;
            worksheet.Date_CreatedSpecified = true;
            worksheet.Date_Modified = DateTime.Now;
            worksheet.Date_ModifiedSpecified = true;
            worksheet.No_of_Transit_Lines = viewModel.Transits.Count;
            worksheet.No_of_Transit_LinesSpecified = true;
            worksheet.Price_Book_Index_DateSpecified = true;
            worksheet.Worksheet_Date = DateTime.Now;
            worksheet.Worksheet_DateSpecified = true;
            // Service_Order_No defaults to SURVEY when the view model has none, and transits copy
            // it below.
            worksheet.Service_Order_No = viewModel.Service_Order_No ?? "SURVEY";
            // Set before Add, so the stored record carries Synchronized and a second save of the
            // same view model takes neither branch above.
            worksheet.RecordStatus = LocalRecordStatus.Synchronized;
            WorksheetRepository.Add(worksheet);
        }

        if (viewModel.Transits != null)
        {
            foreach (var viewModelTransit in viewModel.Transits)
            {
                // Location_code is set on every transit, but only Updated or Created transits are
                // written, so for others it changes the in-memory object only.
                viewModelTransit.Transit.Location_code = viewModel.LocationCode;
                // Case on updated, existing entities
                if (viewModelTransit.Transit.RecordStatus == LocalRecordStatus.Updated)
                {
                    // Only a Synchronized transit becomes ModifiedLocalOnly; one still
                    // NewLocalOnly stays new.
                    if (viewModelTransit.Transit.SyncStatus == SyncStatus.Synchronized)
                    {
                        viewModelTransit.Transit.SyncStatus = SyncStatus.ModifiedLocalOnly;
                    }

                    viewModelTransit.Transit.RecordStatus = LocalRecordStatus.Synchronized;
                    viewModelTransit.Transit.Service_Order_No = worksheet.Service_Order_No;
                    // The TransitInput is mapped to a SurveyLine for storage, and FillViewModel
                    // maps it back the other way.
                    SurveyRepository.Update(MapperInstance.Instance.Mapper.Map<SurveyLine>(viewModelTransit.Transit));
                }
                else if (viewModelTransit.Transit.RecordStatus == LocalRecordStatus.Created)
                {
                    // Case on created entities
                    viewModelTransit.Transit.SyncStatus = SyncStatus.NewLocalOnly;
                    viewModelTransit.Transit.RecordStatus = LocalRecordStatus.Synchronized;
                    // The transit is handled before its unit inputs, pictures and marker because
                    // they copy this LocalGuid into their GuidReference.
                    viewModelTransit.Transit.LocalGuid = Guid.NewGuid().ToString("N");
                    // Ties the transit to the worksheet; FillViewModel finds transits by this
                    // value.
                    viewModelTransit.Transit.GuidReference = worksheet.LocalGuid;
                    viewModelTransit.Transit.Key = viewModelTransit.Transit.LocalGuid;
                    viewModelTransit.Transit.InternalKey = viewModelTransit.Transit.Key;
                    viewModelTransit.Transit.Worksheet_No = worksheet.No;
                    viewModelTransit.Transit.Service_Order_No = worksheet.Service_Order_No;
                    SurveyRepository.Add(MapperInstance.Instance.Mapper.Map<SurveyLine>(viewModelTransit.Transit));
                }

                foreach (var unitsInput in viewModelTransit.UnitsInputs)
                {
                    unitsInput.Transit_Code = viewModelTransit.Transit.Code;
                    // Unit inputs always get OPNAME as worksheet and service order number,
                    // whatever the worksheet's own values are.
                    unitsInput.Worksheet_No = "OPNAME";
                    unitsInput.Service_Order_No = "OPNAME";
                    unitsInput.Pricebook_code = worksheet.Price_Book_Code;
                    unitsInput.Pricebook_index_date = worksheet.Price_Book_Index_Date;
                    unitsInput.GuidReference = viewModelTransit.Transit.LocalGuid;
                    // A finished transit marks each unfinished unit input finished with the
                    // current time, and a Synchronized one becomes Updated so the branch below
                    // saves it.
                    if (viewModelTransit.Transit.Status == TransitStatus.Finished)
                    {
                        if (unitsInput.Finished == false)
                        {
                            unitsInput.Finished = true;
                            unitsInput.Date_Finished = DateTime.Now;
                            if (unitsInput.RecordStatus == LocalRecordStatus.Synchronized)
                            {
                                unitsInput.RecordStatus = LocalRecordStatus.Updated;
                            }
                        }
                    }
                    
                    if (unitsInput.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (unitsInput.SyncStatus == SyncStatus.Synchronized)
                        {
                            unitsInput.SyncStatus = SyncStatus.ModifiedLocalOnly;
                        }
                        
                        unitsInput.RecordStatus = LocalRecordStatus.Synchronized;
                        UnitRepository.UpdateInput(unitsInput);
                    }
                    else if (unitsInput.RecordStatus == LocalRecordStatus.Created)
                    {
                        // An existing LocalGuid is kept, and Key and InternalKey follow it.
                        if (string.IsNullOrWhiteSpace(unitsInput.LocalGuid))
                        {
                            unitsInput.LocalGuid = Guid.NewGuid().ToString("N");
                        }
                        
                        // A created input is flagged NewLocalOnly and added; its GuidReference was
                        // already set above, before either branch.
                        unitsInput.SyncStatus = SyncStatus.NewLocalOnly;
                        unitsInput.Key = unitsInput.LocalGuid;
                        unitsInput.InternalKey = unitsInput.LocalGuid;
                        unitsInput.RecordStatus = LocalRecordStatus.Synchronized;
                        unitsInput.SyncStatus = SyncStatus.NewLocalOnly;
                        UnitRepository.AddInput(unitsInput);
                    }
                }

                foreach (var picture in viewModelTransit.Pictures)
                {
                    // Transit code, OPNAME and the location are set on every picture, but only
                    // Updated or Created pictures are saved.
                    picture.Transit = viewModelTransit.Transit.Code;
                    picture.Worksheet = "OPNAME";
                    picture.ServiceLocationNoFixed = viewModel.LocationCode;
                    
                    if (picture.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (picture.SyncStatus == SyncStatus.Synchronized)
                        {
                            picture.SyncStatus = SyncStatus.ModifiedLocalOnly;
                        }
                        
                        picture.Transit = viewModelTransit.Transit.Code;
                        picture.RecordStatus = LocalRecordStatus.Synchronized;
                        TransitPictureRepository.UpdateInput(picture);
                    }
                    else if (picture.RecordStatus == LocalRecordStatus.Created)
                    {
                        picture.SyncStatus = SyncStatus.NewLocalOnly;
                        picture.GuidReference = viewModelTransit.Transit.LocalGuid;
                        // Key and InternalKey are the transit code followed by Document_Type and
                        // the current tick count; unlike the other records they do not use a
                        // LocalGuid.
                        picture.Key = picture.Transit + picture.Document_Type + DateTime.Now.Ticks.ToString();
                        picture.InternalKey = picture.Transit + picture.Document_Type + DateTime.Now.Ticks.ToString();
                        picture.RecordStatus = LocalRecordStatus.Synchronized;
                        picture.SyncStatus = SyncStatus.NewLocalOnly;
                        picture.Transit = viewModelTransit.Transit.Code;
                        TransitPictureRepository.AddInput(picture);
                    }
                }
                // Update Development section marker when status = finished
                if (viewModelTransit.Marker != null)
                {
                    if (viewModelTransit.Transit.Status == TransitStatus.Finished)
                    {
                        // A Synchronized marker not yet Placed becomes Updated so the switch to
                        // Placed is saved; a Created marker stays Created and is added as Placed.
                        if (viewModelTransit.Marker.MarkerState != MarkerState.Placed &&
                            viewModelTransit.Marker.RecordStatus == LocalRecordStatus.Synchronized)
                        {
                            viewModelTransit.Marker.RecordStatus = LocalRecordStatus.Updated;
                        }

                        viewModelTransit.Marker.MarkerState = MarkerState.Placed;
                    }

                    viewModelTransit.Marker.TransitCode = viewModelTransit.Transit.Code;
                    viewModelTransit.Marker.GuidReference = viewModelTransit.Transit.LocalGuid;
                    
                    // A LocalGuid is assigned only when missing, so repeated saves keep the
                    // marker's identity.
                    if (string.IsNullOrWhiteSpace(viewModelTransit.Marker.LocalGuid))
                    {
                        viewModelTransit.Marker.LocalGuid = Guid.NewGuid().ToString("N");
                    }

                    // A marker still Synchronized at this point is not written.
                    if (viewModelTransit.Marker.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (viewModelTransit.Marker.SyncStatus == SyncStatus.Synchronized)
                        {
                            viewModelTransit.Marker.SyncStatus = SyncStatus.ModifiedLocalOnly;
                        }
                        
                        viewModelTransit.Marker.RecordStatus = LocalRecordStatus.Synchronized;
                        // TransitCode and GuidReference were set just above, so an Updated marker
                        // is rewritten with the current transit's values.
                        MarkerRepository.Update(viewModelTransit.Marker);
                    }
                    else if (viewModelTransit.Marker.RecordStatus == LocalRecordStatus.Created)
                    {
                        viewModelTransit.Marker.RecordStatus = LocalRecordStatus.Synchronized;
                        viewModelTransit.Marker.SyncStatus = SyncStatus.NewLocalOnly;
                        MarkerRepository.Add(viewModelTransit.Marker);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fill view model with worksheet and lines.
    /// </summary>
    public static WorksheetViewModel BuildWorksheetViewModel(FSWorksheet worksheet)
    {
        // Only worksheet fields are copied, with Date in the current culture's long date pattern
        // ("D"); Transits and the lookup lists are filled by FillViewModel.
        return new WorksheetViewModel()
        {
            WorksheetType = WorkSheetVMType.Survey,
            Worksheet = worksheet,
            LocationCode = worksheet.LocationCode,
            Date = worksheet.Date_Created.ToString("D"),
            Title = worksheet.Description,
        };
    }

    public static void FillViewModel(WorksheetViewModel viewModel)
    {
        // Transits is replaced rather than appended to, so calling this again reloads from the
        // repositories.
        viewModel.Transits = new();

        // Extra fields and indications are looked up with LocationCode as the key.
        viewModel.ExtraFieldsLogbook = ExtraFieldsLogbookRepository.FindBySo(viewModel.LocationCode);
        viewModel.TransitIndications = ServiceOrderRepository.FindIndicationsByServiceOrder(viewModel.LocationCode);
        // A worksheet without a LocalGuid ends with an empty Transits list.
        if (string.IsNullOrWhiteSpace(viewModel.Worksheet.LocalGuid) == false)
        {
            var transits =
                MapperInstance.Instance.Mapper.Map<List<TransitInput>>(
                    SurveyRepository.FindOpenSurveysByGuidReference(viewModel.Worksheet.LocalGuid));
            foreach (var transit in transits)
            {
                transit.Transit_Type = 1;
                var tivm = new TransitInputViewModel();
                tivm.Transit = transit;
                // Unit inputs, pictures and the marker are found by the transit's LocalGuid, the
                // value SaveWorksheet writes into their GuidReference.
                tivm.UnitsInputs = UnitRepository.FindInputByGuid(transit.LocalGuid);
                tivm.Pictures = TransitPictureRepository.FindInputByGuid(transit.LocalGuid);
                tivm.Marker = MarkerRepository.FindByGuid(transit.LocalGuid);
                viewModel.Transits.Add(tivm);
            }
        }
    }
}
