/*
 * Holds a transit definition as public fields: code, indication, reference, construction and fire
 * retardancy values in short and full forms, floor, room, status, plan position and last input
 * details.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiTransitDef
    {
        public string Key;

        public string Last_Service_Order_No;
        public string Code;
        public string Indication;
        public string Reference;
        public string Construction;
        public string ConstructionFull;
        public string Floor;
        public string Room;
        public string Comment;
        public string Fire_Retardancy_Factor;
        public string Fire_Retardancy_FactorFull;
        public TransitStatus Status;
        public bool Processed;
        public string Floor_plan;
        public string Location_code;
        /// <summary>
        /// x_plan and y_plan are plain integers stored next to the Floor_plan text; nothing here
        /// ties them to an ApiPlan Id.
        /// </summary>
        public int x_plan;
        public int y_plan;
        public DateTime Last_Input_date;
        public bool Last_Input_dateSpecified;
        public int Last_Step;
        public string Construction_Category_Full;
        public string Construction_Category;
        public string Extra1;
        public string Extra2;
        public string Original_Code;
        public int Transit_Type;
    }
}
