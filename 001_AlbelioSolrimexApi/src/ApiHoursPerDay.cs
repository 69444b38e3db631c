/*
 * Models one day of hours: a date, a completion flag, normal and overtime totals, and the
 * individual titled lines.
 */
namespace Albelio.Solrimex.Api
{
    using System;
    using System.Collections.Generic;

    public class ApiHoursPerDay
    {
        /// <summary>
        /// Lines starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public ApiHoursPerDay()
        {
            Lines = new List<ApiHoursPerDayLine>();
        }

        public DateTime Date { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// NormalHours and OvertimeHours are stored values and are not summed from Lines.
        /// </summary>
        public decimal NormalHours { get; set; }
        public decimal OvertimeHours { get; set; }
        public List<ApiHoursPerDayLine> Lines { get; set; }

    }

    public class ApiHoursPerDayLine
    {
        public string Title { get; set; }
        public decimal Hours { get; set; }
        public string ReasonCode { get; set; }
        public bool IsOverTime { get; set; }
    }
}
