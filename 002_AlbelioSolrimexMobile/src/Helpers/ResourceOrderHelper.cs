/*
 * Keeps resource orders as JSON files in per-order folders under the app data directory, each
 * named by the order's GuidString: WriteToFolder stores one, GetLocalResourceOrders reads all of
 * them back and Remove deletes one folder. UpdateResourceLines merges item quantities from view
 * models into an order's MATERIAAL lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AutoMapper;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Albelio.Solrimex.Mobile.Helpers;

public class ResourceOrderHelper
{
    /// <summary>
    /// Caches one order as AlbelioCache/resourceorders/{GuidString}/resourceorder.json, overwriting
    /// any earlier copy. Returns false only for a null order.
    /// </summary>
    public static async Task<bool> WriteToFolder(ApiResourceOrderFull resourceOrder)
    {
        // After this check the caller's order loses its zero-quantity lines in memory, not only in
        // the written file.
        if (resourceOrder == null)
        {
            return false;
        }
        
        // Filter leeg stuff in the cache
        resourceOrder.Lines.RemoveAll(x => x.Order_Quantity == 0);

        // This path string matches the one built in GetLocalResourceOrders and Remove, so a change
        // here must be made in all three.
        string folderPath = FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders" ;
            
        Directory.CreateDirectory(Path.Combine(folderPath, resourceOrder.Order.GuidString));
        var filePath = Path.Combine(folderPath, resourceOrder.Order.GuidString, "resourceorder.json");
        // Nulls are left out of the JSON and DecimalConverter is registered; MissingMemberHandling
        // only affects reading.
        var jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = Formatting.None,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            Converters = new List<JsonConverter>() {new DecimalConverter()}
        };

        var json = JsonConvert.SerializeObject(resourceOrder, jsonSettings);
        File.WriteAllText(filePath, json);
        return true;
    }
    
    /// <summary>
    /// Folders without a resourceorder.json, or with an empty one, are skipped, and a missing cache
    /// folder gives an empty list.
    /// </summary>
    public static List<ApiResourceOrderFull> GetLocalResourceOrders()
    {
        var orders = new List<ApiResourceOrderFull>();

        string folderPath = FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders";
        if (!Directory.Exists(folderPath))
        {
            return orders;
        }

        var dirs = Directory.GetDirectories(folderPath);
        foreach (var dir in dirs)
        {
            var fileName = Path.Combine(dir, "resourceorder.json");
            
            if (File.Exists(fileName))
            {
                string json = File.ReadAllText(fileName);

                if (string.IsNullOrWhiteSpace(json) == false)
                {
                    // The new ApiResourceOrderFull only supplies the type; the returned order is a
                    // separate instance.
                    var resourceOrder = JsonConvert.DeserializeAnonymousType(json, new ApiResourceOrderFull());

                    foreach (var line in resourceOrder.Lines)
                    {
                        // Lines without a Key get a fresh Guid that is not written back, so such a
                        // line gets a different key on each load.
                        if (string.IsNullOrWhiteSpace(line.Key))
                        {
                            line.Key = Guid.NewGuid().ToString();
                        }
                    }

                    orders.Add(resourceOrder);
                }
            }
        }

        return orders;
    }

    public static void Remove(ApiResourceOrderFull resourceOrder)
    {
        // Deletes the order's folder with its contents; an absent folder is ignored.
        string folderPath = Path.Combine(FileSystem.AppDataDirectory + "/AlbelioCache/resourceorders", resourceOrder.Order.GuidString);
        if (Directory.Exists(folderPath))
        {
            Directory.Delete(folderPath, true);
        }
    }

    /// <summary>
    /// Two passes. Each view model with a positive Amount updates the line with the same Item_No
    /// and sets it to MATERIAAL, or adds a new MATERIAAL line with a fresh Guid key. Then each
    /// MATERIAAL line whose Item_No has no view model, or one with Amount 0, is removed. Lines of
    /// other types stay unless the first pass converted them.
    /// </summary>
    public static void UpdateResourceLines(ApiResourceOrderFull orderFull, List<ResourceOrderItemViewModel> itemsViewModels)
    {
        foreach (var viewModel in itemsViewModels.FindAll(x => x.Amount > 0))
        {
            var line = orderFull.Lines.Find(x =>
                !string.IsNullOrWhiteSpace(x.Item_No) && x.Item_No.Equals(viewModel.No));
                        
            if (line != null)
            {
                if (viewModel.Amount > 0)
                {
                    line.Order_Type = "MATERIAAL";
                    line.Order_Quantity = (int)viewModel.Amount;
                    line.Unit_of_Measure = viewModel.Base_Unit_of_Measure;
                }
                else
                {
                    orderFull.Lines.Remove(line);
                }
            }
            else
            {
                line = new ApiResourceLines
                {
                    Key = Guid.NewGuid().ToString(),
                    Item_Description = viewModel.Description,
                    Item_No = viewModel.No,
                    Unit_of_Measure = viewModel.Base_Unit_of_Measure,
                    Order_Quantity = (int)viewModel.Amount,
                    Order_Type = "MATERIAAL"
                };

                orderFull.Lines.Add(line);
            }
        }

        var removeList = new List<ApiResourceLines>();
        foreach (var line in orderFull.Lines.FindAll(x => !string.IsNullOrWhiteSpace(x.Order_Type) && x.Order_Type.Equals("MATERIAAL")))
        {
            var viewModel = itemsViewModels.Find(x => x.No.Equals(line.Item_No));
            if(viewModel != null)
            {
                if (viewModel.Amount == 0)
                {
                    removeList.Add(line);
                }
            }
            else
            {
                removeList.Add(line);
            }
        }
                    
        removeList.ForEach(x => orderFull.Lines.Remove(x));
    }
}
