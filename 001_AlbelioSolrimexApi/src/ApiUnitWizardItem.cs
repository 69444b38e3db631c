/*
 * Holds one wizard line for a price book and index date as public fields. Its members are unit
 * codes, a base unit, a solution code, flags, and ten fixed question and answer pairs stored as
 * integers.
 */
namespace Albelio.Solrimex.Api
{
    using System;

    public class ApiUnitWizardItem
    {
        public string Key;

        public int Line_no;
        public string pricebook_code;
        public DateTime pricebook_index_date;
        public string Unit_Type;

        public string unit_code;
        public string start_unit_code;
        public bool Enabled_for_APP;
        public string base_unit;
        public int Last_Base_Question;
        public bool Last_Base_QuestionSpecified;
        public string Solution_code;
        public int Fire_retardancy_factor;

        public int Question_Contruction_Category;
        public int Contruction_Category;
        public int Question_Constuction_Part;
        public int Constuction_Part;

        /// <summary>
        /// Questions and answers are numbered fields, Question_1 to Question_10 and Answer_1 to
        /// Answer_10, rather than a list. Code reading them must address each field by name, and
        /// unused pairs stay 0.
        /// </summary>
        public int Question_1;
        public int Answer_1;
        public int Question_2;
        public int Answer_2;
        public int Question_3;
        public int Answer_3;
        public int Question_4;
        public int Answer_4;
        public int Question_5;
        public int Answer_5;
        public int Question_6;
        public int Answer_6;
        public int Question_7;
        public int Answer_7;
        public int Question_8;
        public int Answer_8;
        public int Question_9;
        public int Answer_9;
        public int Question_10;
        public int Answer_10;

        public DateTime Last_Modified;


    }
}
