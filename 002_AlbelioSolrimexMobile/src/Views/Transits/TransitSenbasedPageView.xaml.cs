/*
 * Collects a MAC address and a port number from 1 to 4 for one step of a paged form. The port
 * buttons record the chosen port, and the MAC is read from the entry field. When the form moves
 * forward, both values and the worksheet's group are copied into the transit record.
 */
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using System;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitSenbasedPageView : ContentView, IAlbelioTabPage, IAlbelioPaginationPage
{
    /// <summary>
    /// Zero means no port has been picked yet, so IsValidForNextPage fails until a port button is
    /// pressed.
    /// </summary>
    int selectedPort = 0;
    public event EventHandler? toNextPage;

    public TransitSenbasedPageView()
	{
        this.BindingContext = this;

        InitializeComponent();
	}

    private bool isAppeared = false;
    public void OnAppearing()
    {
        if (isAppeared)
           return;

        isAppeared = true;
    }

    /// <summary>
    /// Worksheet and Transit must be set first. For example, " ab:cd " with port 2 stores "AB:CD"
    /// and 2.
    /// </summary>
    public bool IsValidForNextPage()
    {
        if (!string.IsNullOrWhiteSpace(macEntry.Text) && this.selectedPort > 0)
        {
            this.Transit.Transit.SenbasedGroup = this.Worksheet.SenbasedGroup;
            this.Transit.Transit.SenbasedMac = macEntry.Text.Trim().ToUpper();
            this.Transit.Transit.SenbasedPort = this.selectedPort;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Going back needs no checks.
    /// </summary>
    public bool IsValidForPrefPage()
    {
        return true;
    }

    public WorksheetViewModel? Worksheet { get; set; }
    public TransitInputViewModel Transit { get; set; }

    private void port1Button_Pressed(object sender, EventArgs e)
    {
        this.selectedPort = 1;
    }

    private void port2Button_Pressed(object sender, EventArgs e)
    {
        this.selectedPort = 2;
    }

    private void port3Button_Pressed(object sender, EventArgs e)
    {
        this.selectedPort = 3;
    }

    private void port4Button_Pressed(object sender, EventArgs e)
    {
        this.selectedPort = 4;
    }

    private void macEntry_Completed(object sender, EventArgs e)
    {
    }
}
