/*
 * Holds a DateTime extension that finds the Monday-to-Sunday week containing a date, and a List
 * subclass that also carries a fixed key so it can serve as an IGrouping. The two types do not
 * depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albelio.Solrimex.Mobile.Common
{
    public static class LinqRecursiveHelper
    {
        public static Tuple<DateTime, DateTime> GetWeekDates(this DateTime date)
        {
            //use the given date to build a week starting on monday and ending on sunday

            DateTime day = new DateTime(date.Year, date.Month, date.Day);

            DateTime startDate = DateTime.Now;
            // The time of day is dropped first, so both returned dates fall at midnight. A
            // Wednesday steps back two days to Monday, then forward six days to Sunday. A Sunday
            // input steps back six days and returns that same Sunday as the end.
            while (day.DayOfWeek != DayOfWeek.Monday)
            {
                day = day.AddDays(-1);
            }
            startDate = day;
            while (day.DayOfWeek != DayOfWeek.Sunday)
            {
                day = day.AddDays(1);
            }
            return new Tuple<DateTime, DateTime>(startDate, day);
        }
    }


    /// <summary>
    /// A List whose Key is set once in the constructor, so elements can be added to a group after
    /// it is created.
    /// </summary>
    public class Grouping<TKey, TElement> :
            List<TElement>, IGrouping<TKey, TElement>
    {
        public Grouping(TKey key) : base()
        {
            this.Key = key;
        }

        public Grouping(TKey key, int capacity) : base(capacity)
        {
            this.Key = key;
        }

        public Grouping(TKey key,
                        IEnumerable<TElement> collection) : base(collection)
        {
            this.Key = key;
        }

        public TKey Key { get; }
    }
}
