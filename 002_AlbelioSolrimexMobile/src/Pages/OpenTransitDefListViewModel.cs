/*
 * Pairs a TransitDef with an Icon string; it holds data only and has no behaviour of its own.
 */
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Microsoft.Maui.ApplicationModel;

namespace Albelio.Solrimex.Mobile.Pages;

public class OpenTransitDefListViewModel
{

    public TransitDef TransitDef { get; set; }

    public string Icon { get; set; }

}
