/*
 * A list of transit definitions sharing one location label.
 */
using Albelio.Solrimex.Mobile.Models;

namespace Albelio.Solrimex.Mobile.Pages;

	public class GroupedTransits : List<TransitDef>
	{
		public string Location { get; set; }

		/// <summary>
		/// Returns this same list, not a copy.
		/// </summary>
		public List<TransitDef> Transits => this;
	}
