/*
 * Caches the Solution, SolutionDescription and SolutionTextValue tables in memory on first use of
 * Instance and answers lookups from those lists. FindBySolution joins them: a solution's
 * description code selects its description rows, and each row's indices resolve to text values
 * that become the detail lines of a view model. Clear reloads all three tables at once.
 */
using Albelio.Solrimex.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    public class SolutionRepository
    {
        static SolutionRepository instance;
        List<Solution> solutions;
        List<SolutionDescription> descriptions;
        List<SolutionTextValue> textValues;

        private SolutionRepository()
        {
            solutions = App.Database.Connection.Query<Solution>("SELECT * FROM Solution");
            // Rows with an empty description code are left out, so FindBySolution never matches
            // them.
            descriptions = App.Database.Connection.Query<SolutionDescription>("SELECT * FROM SolutionDescription WHERE Solution_description_code <> ''");
            textValues = App.Database.Connection.Query<SolutionTextValue>("SELECT * FROM SolutionTextValue");
        }

        public static SolutionRepository Instance
        {
            get
            {
                if (instance == null)
                    instance = new SolutionRepository();
                return instance;
            }
        }

        public static void Clear()
        {
            instance = null;
            instance = new SolutionRepository();
        }
        

        public static Solution FindSolutionByCode(string code)
        {
            // Returns the first exact, case-sensitive match, or null when no code matches.
            return Instance.solutions.Find(x => x.Code.Equals(code));
        }

        public static SolutionTextValue FindTextValuesByIndex(int index)
        {

            return Instance.textValues.Find(x => x.Index.Equals(index));
        }

        public static SolutionViewModel FindBySolution(Solution solution)
        {
            var now = DateTime.Now;
            var result = new SolutionViewModel()
            {
                Solution = solution
            };

            // Matched lines keep the order in which the table was loaded.
            var lines = Instance.descriptions.FindAll(x => x.Solution_description_code.Equals(solution.Solution_Description_Code));
            foreach (var l in lines)
            {
                // Title is looked up through the row's Index and Text through its Text field, both
                // as text value indices, and a missing value becomes an empty string. The detail
                // line's own Index takes the row's Line.
                result.DetailLines.Add(new SolutionDetailLine()
                {
                    IsHeader = l.IsHeader,
                    Index = l.Line,
                    Title = FindTextValuesByIndex(l.Index)?.Text ?? "",
                    Text = FindTextValuesByIndex(l.Text)?.Text ?? ""
                });
            }

            return result;
        
        }


    }
}
