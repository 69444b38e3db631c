/*
 * Turns a stored worksheet into the view model shown for it. It combines fields from the
 * worksheet's parent workorder and that workorder's service order with its hour lines, item lines,
 * transit inputs and the location's last reference number. The passed-in worksheet is changed on
 * the way: it may get a new LocalGuid, and it takes the service order number and price book
 * fields. If either parent record is missing locally, an error is logged and null is returned.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using System;
using System.Collections.Generic;

namespace Albelio.Solrimex.Mobile.Factories;

public class WorksheetViewModelFactory
{
    /// <summary>
    /// Returns null when the parent workorder or its service order is not found locally; callers
    /// must handle a null result.
    /// </summary>
    public static WorksheetViewModel Build(FSWorksheet worksheet, bool skipLoadingtransits = false)
    {
        WorksheetViewModel viewModel = MapperInstance.Instance.Mapper.Map<WorksheetViewModel>(worksheet);
        // viewModel.Worksheet is the same object that was passed in, so every assignment below
        // made through viewModel.Worksheet also changes the caller's worksheet.
        viewModel.Worksheet = worksheet;
        viewModel.Date = worksheet.Worksheet_Date.ToString("D");
        viewModel.Image = "building_example.png";
        // A missing LocalGuid is filled with a new 32-digit hexadecimal guid (format "N", no
        // hyphens) before any lookup, because the hour, item and transit lookups below and the
        // error messages use it as their key.
        if (String.IsNullOrEmpty(viewModel.Worksheet.LocalGuid))
        {
            viewModel.Worksheet.LocalGuid = Guid.NewGuid().ToString("N");
        }

        // fetch parent workorder
        Workorder workorderHeader = WorkorderRepository.FindByNo(worksheet.Work_Order_No);

        if (workorderHeader == null)
        {
            ErrorService.Add("WorksheetViewModelFactory", $"workorder {worksheet.Work_Order_No} by worksheet {worksheet.No} - {worksheet.LocalGuid} - {worksheet.Worksheet_Date.ToString()} is not found");
            return null;
        }
        viewModel.Title = workorderHeader.Description;
        viewModel.Description = workorderHeader.Description;

        // Only these two sync states get a label; for any other value SyncStatus keeps whatever
        // the mapper gave it.
        if (worksheet.SyncStatus == SyncStatus.NOT_SENT)
        {
            viewModel.SyncStatus = "Niet verzonden";
        }
        else if (worksheet.SyncStatus == SyncStatus.SENT)
        {
            viewModel.SyncStatus = "Verzonden";
        }

        viewModel.Status = worksheet.Status.ToString();
        // A transmission error replaces the status text taken from worksheet.Status.
        if (worksheet.Transmission_Status == Transmission_Status.Error)
        {
            viewModel.Status = "Verzend error";
        }

        // Like the workorder, a missing service order is logged and results in null.
        ServiceOrder serviceOrder = ServiceOrderRepository.FindBySo(workorderHeader.Source_No);
        if (serviceOrder == null)
        {
            ErrorService.Add("WorksheetViewModelFactory", $"service order {workorderHeader.Source_No} by worksheet {worksheet.No} - {worksheet.LocalGuid} is not found");
            return null;
        }
        viewModel.Worksheet.Service_Order_No = serviceOrder.No;
        viewModel.Service_Order_No = serviceOrder.No;
        viewModel.Order_Kind = serviceOrder.Order_Kind;
        viewModel.LocationCode = serviceOrder.Service_Location_No;
        viewModel.Address = serviceOrder.Address;
        viewModel.ZipCodeCity = serviceOrder.ZipCodeAndCity;
        viewModel.ContactTelephone = serviceOrder.Phone_No;
        viewModel.ContactPerson = serviceOrder.Contact_Name;
        viewModel.Company = serviceOrder.Customer_Name;
        viewModel.Is_Fully_Certified = serviceOrder.Is_Fully_Certified;
        viewModel.Worksheet.Price_Book_Code = serviceOrder.Price_Book_Code;
        viewModel.Worksheet.Price_Book_Index_Date = serviceOrder.Price_Book_Index_Date;
        viewModel.IsSenbased = serviceOrder.IsSenbased;
        viewModel.SenbasedGroup = serviceOrder.SenbasedGroup;
        viewModel.OrderType = serviceOrder.Order_type;
        viewModel.ExtraFieldsLogbook = ExtraFieldsLogbookRepository.FindBySo(serviceOrder.No);
        viewModel.TransitIndications = ServiceOrderRepository.FindIndicationsByServiceOrder(serviceOrder.No);
        List<UrenBuitendienst> overview = HoursRepository.Instance.UrenBuitendienst;

        // bereken uren binnenkant
        viewModel.HoursLines = WorksheetRepository.FindHoursByWorksheet(worksheet.LocalGuid);
        // Only hour lines whose Cost_Object matches an UrenBuitendienst code with Overtime false
        // are counted; lines with an unknown code or an overtime code are left out. For example,
        // quantities 4 and 3.25 on regular codes plus 2 on an overtime code give 7.25.
        decimal totalHours = 0;
        foreach (FSWorksheetHourline hourline in viewModel.HoursLines)
        {
            UrenBuitendienst uurOverview = overview.Find(x => x.Code == hourline.Cost_Object);
            if (uurOverview != null && uurOverview.Overtime == false)
            {
                totalHours += hourline.Quantity;
            }
        }
        // "#0.##" keeps at least one integer digit and at most two decimals, so 0 shows as "0
        // uren" and 7.25 as "7.25 uren", using the current culture's decimal separator.
        viewModel.Hours = totalHours.ToString("#0.##") + " uren";

        viewModel.ItemLines = WorksheetRepository.FindFSWItemsLinesByWorksheet(worksheet.LocalGuid);

        // When skipped, Transits receives no entries here, but LastReferenceNumber below is still
        // loaded.
        if (!skipLoadingtransits)
        {
            List<TransitInput> transitInputItems = TransitRepository.FindInputByWorksheet(worksheet.LocalGuid);
            foreach (TransitInput transitInput in transitInputItems)
            {
                TransitInputViewModel transitViewModel = TransitInputViewModelFactory.Build(transitInput);
                viewModel.Transits.Add(transitViewModel);
            }
        }
        viewModel.LastReferenceNumber = TransitRepository.LastReference(viewModel.LocationCode);
        return viewModel;
    }
}
