/*
 * Models resource orders: option entries, orderable items with their units of measure, order
 * headers, order lines, and a full order that joins a header to its lines. Each line builds its
 * display text from its own fields through Title and Meassure. ApiResourceOrderFull creates its
 * header and an empty line list in its constructor and stamps the header with a fresh GuidString,
 * so a new full order is ready to fill.
 */
namespace Albelio.Solrimex.Api
{
    using System.Collections.Generic;
    using System;

    public class ApiResourceOrderOptions
    {
        public string Key;
        public int Order;
        public string Type;
        public string Code;
        public string textvalue;
    }

    public class ApiResourceOrderItems
    {
        public string Key { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public string Dimensions { get; set; }
        public string Base_Unit_of_Measure { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Returns Description, so any display that shows an object through ToString shows the
        /// item's description. It returns null when Description is unset.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        public List<ApiResourceOrderUOM> UOMs { get; set; }

    }
    public class ApiResourceOrderUOM
    {
        public string Key;
        public string Item_No;
        public string Code;
    }

    public class ApiResourceLines
    {
        public string Key { get; set; }
        public string Resource_Order_No { get; set; }
        public int Line { get; set; }
        public string Order_Type { get; set; }
        public string Item_No { get; set; }
        public string Item_Description { get; set; }
        public string Unit_of_Measure { get; set; }
        /// <summary>
        /// The order and picked quantities are whole numbers, unlike the decimal Length and Width.
        /// </summary>
        public int Order_Quantity { get; set; }
        public int Picked_Quantity { get; set; }
        public string Indication { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public string Special_Description { get; set; }
        public string Special_Picture_Path { get; set; }
        public bool Select { get; set; }

        /// <summary>
        /// Falls back to Special_Description when Item_Description is null or empty, so a line
        /// without an item description still has a caption.
        /// </summary>
        public string Title => string.IsNullOrEmpty(Item_Description) ? Special_Description : Item_Description;

        /// <summary>
        /// Builds a size text. With Width above 0 the result has Indication, Length, Width and a
        /// unit: Indication "A", Length 120, Width 45 and unit "cm" give "A - 120 x 45 cm". With
        /// Width 0 or below only Indication and Length are used, giving "A - 120".
        /// </summary>
        public string Meassure
        {
            get
            {
                if (Width > 0)
                {
                    string um = Unit_of_Measure ?? "";
                    // The Title null check guards EndsWith. The check is case-sensitive, so only a
                    // lowercase "mm" ending switches the unit to mm.
                    if (Title != null && Title.EndsWith("mm"))
                        um = "mm";

                    // The #00 format pads each value to at least two digits and rounds away the
                    // decimals: a Length of 7.6 prints as "08", and 5 prints as "05".
                    return $"{Indication} - {Length:#00} x {Width:#00} {um}";
                }
                else return Indication + " - " + Length.ToString("#00");
            }
        }

        public string FullImagePath { get; set; }
    }

    public class ApiResourceOrders
    {
        public string Key { get; set; }
        public string No { get; set; }
        public string Resource_No { get; set; }
        public string Service_Order_No { get; set; }

        public string Resource_Name { get; set; }

        public string Contact_No { get; set; }
        public string Contact_Name { get; set; }

        public string Destination_Name { get; set; }
        public string Destination_Adress { get; set; }
        public string Destination_Code { get; set; }
        public string Destination_City { get; set; }

        public DateTime Prefered_Date { get; set; }
        public DateTime Prefered_Before_Time { get; set; }
        public bool Urgent { get; set; }

        public string Order_Status { get; set; }
        public string Order_Status_Description { get; set; }
        public DateTime Date_of_Receipt { get; set; }
        public string Time_of_Receipt { get; set; }
        public string GuidString { get; set; }
        public string Comment { get; set; }

        public int Order_Type { get; set; }
        public int DestinationType { get; set; }
    }

    public class ApiResourceOrderFull
    {
        public ApiResourceOrderFull()
        {
            Order = new ApiResourceOrders();
            Lines = new List<ApiResourceLines>();
            // GuidString joins the local creation time in yyyy-MM-dd_HHmm_ form with the last 16
            // of the 32 hex digits of a new GUID. Two orders created in the same minute therefore
            // still get different strings.
            Order.GuidString = DateTime.Now.ToString("yyyy-MM-dd_HHmm_")
                + System.Guid.NewGuid().ToString("N").Substring(16);
        }
        public ApiResourceOrders Order { get; set; }
        public List<ApiResourceLines> Lines { get; set; }
        /// <summary>
        /// IsSaved is false on a newly constructed full order until a caller sets it.
        /// </summary>
        public bool IsSaved { get; set; }
    }
}
