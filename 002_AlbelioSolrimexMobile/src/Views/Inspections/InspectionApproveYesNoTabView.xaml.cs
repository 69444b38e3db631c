/*
 * Yes/no approval tab for a paging host: two press handlers pass true or false to the Edited
 * callback when one is set, and nothing else happens on a press.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Common;

namespace Albelio.Solrimex.Mobile.Views.Inspections;

public partial class InspectionApproveYesNoTabView : ContentView, IAlbelioPaginationPage
{
	public InspectionApproveYesNoTabView()
	{
		InitializeComponent();
	}
    public event EventHandler? toNextPage;

    /// <summary>
    /// Always false, so the pager cannot advance from this tab by itself; toNextPage is never
    /// raised in this class.
    /// </summary>
    public bool IsValidForNextPage()
    {
        return false;
    }

    public void OnAppearing()
    {
        
    }

    public Action<bool> Edited { get; set; }
    
    public bool IsValidForPrefPage()
    {
        return true;
    }

    private void no_Pressed(object sender, EventArgs e)
    {
        if(Edited != null)
        {
            Edited(false);
        }
    }

    private void yes_Pressed(object sender, EventArgs e)
    {
        if(Edited != null)
        {
            Edited(true);
        }
    }
}
