/*
 * Models a tool with Holder and Offered_To codes, description, brand, type, serial number and
 * MIValidUntilDate, stored in SQLite by InternalKey. Its [Ignore] properties are never saved. They
 * give a color for transfer selection, a hex color from the days left until MIValidUntilDate, and
 * display names looked up through UserAccountRepository and cached in the two private fields.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Repositories;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Albelio.Solrimex.Mobile.Models
{
    public class Tool 
    {
        /// <summary>
        /// Caches for the two name properties; null means the lookup has not yet produced a value.
        /// </summary>
        private string offered_To_Name;
        private string holder_Name;

        [PrimaryKey]
        public string InternalKey { get; set; }
        public string Key { get; set; }
        public string ID { get; set; }
        public string Holder { get; set; }
        public string Offered_To { get; set; }
        public string Descr { get; set; }
        public string BrandID_Descr { get; set; }
        public string TypeID_Descr { get; set; }
        public string SerialNo { get; set; }
        public string ObjectMIState { get; set; }
        public DateTime MIValidUntilDate { get; set; }
        public string ObjectTypeID_Descr { get; set; }
        public SyncStatus SyncStatus { get; set; }
        /// <summary>
        /// Not columns, so every loaded row starts with Accepted and ToTransfer false.
        /// </summary>
        [Ignore]
        public bool Accepted { get; set; }
        [Ignore]
        public bool ToTransfer { get; set; }
        [Ignore]
        public Microsoft.Maui.Graphics.Color SelectedColor
        {
            get
            {
                if (ToTransfer == false)
                    return Microsoft.Maui.Graphics.Color.FromRgb(0,0,0);
                else
                    return Microsoft.Maui.Graphics.Color.FromRgb(255,0,0);
            }
        }

        [Ignore]
        public string InvestigationColor
        {
            get
            {
                string back_color = "#FFFFFF";
                // Fractional days from now to MIValidUntilDate: a date 10 days ahead gives 10 and
                // picks orange, 40 picks green, and a past or unset MinValue date goes negative
                // and picks red.
                var daysleft = (MIValidUntilDate - DateTime.Now).TotalDays;
                if(daysleft < 1)
                {
                    back_color = "#C0392B"; //red
                }
                else if (daysleft > 0 && daysleft < 29)
                {
                    back_color = "#FF5733"; //orange
                }
                else if (daysleft >= 29)
                {
                    back_color = "#7DCEA0"; //green
                }
                return back_color;
            }
        }


        [Ignore]
        public string Offered_To_Name
        {
            get
            {
                // Looks up once; later reads return the cached text even if Offered_To changes. If
                // Offered_To is null, the field stays null, so the next read looks up again.
                if (offered_To_Name == null)
                {
                    offered_To_Name = Offered_To;
                    var user = UserAccountRepository.FindByWNR(Offered_To);
                    if (user != null)
                        offered_To_Name = user.ExternalUsername;
                }
                return offered_To_Name;
            }
        }

        [Ignore]
        public string Holder_Name
        {
            get
            {
                if (holder_Name == null)
                {
                    holder_Name = Holder;
                    var user = UserAccountRepository.FindByWNR(Holder);
                    if (user != null)
                        holder_Name = user.ExternalUsername;
                }
                return holder_Name;
            }
        }

    }
}
