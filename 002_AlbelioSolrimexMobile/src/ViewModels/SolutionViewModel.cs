/*
 * Groups a Solution with its display lines, each marked as a header or text line by IsHeader; the
 * constructor creates an empty DetailLines list so lines can be added straight away.
 */
using Albelio.Solrimex.Mobile.Models;
using System.Collections.Generic;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class SolutionViewModel
    {
        public SolutionViewModel()
        {
            DetailLines = new List<SolutionDetailLine>();
        }

        public Solution Solution { get; set; }
        public List<SolutionDetailLine> DetailLines { get; set; }
    }

    public class SolutionDetailLine
    {
        public bool IsHeader { get; set; }
        public int Index { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
