/*
 * Records a non-working day by date, with a key and description.
 */
using System;

namespace Albelio.Solrimex.Api
{
    public class ApiNonWorking
    {
        public string Key { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }
    }
}
