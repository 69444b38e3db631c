/*
 * Queues transits with TransitCode as primary key, so each code has at most one row and status.
 */
using SQLite;

namespace Albelio.Solrimex.Mobile.Models
{    
        public class TransitDownloadqueue
        {
            [PrimaryKey]
            public string TransitCode { get; set; }

            public QueueStatus QueueStatus { get; set; }
        }
    }
