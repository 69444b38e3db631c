/*
 * Shows help text for one question in a modal page with optional yes and no buttons, and reports
 * through Success whether yes closed it. When the page appears, a background task waits half a
 * second and looks up the help text by question code and certification. It then sets the label on
 * the main thread, runs the LoadScrollView callback and finally sets appeared. The close handlers
 * do nothing until appeared is set.
 */
using System;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class HelpWizardPage : ContentPage
{
    public bool Success { get; set; }

    private string currentQuestionCode;
    private bool isFullyCertified;
    /// <summary>
    /// Stays false until the appearing work is queued, so the buttons and the back key cannot pop
    /// the page before then.
    /// </summary>
    private bool appeared;

    public HelpWizardPage()
    {
        InitializeComponent();
    }

    public HelpWizardPage(string questionCode, bool isFullyCertified, string yesButtonText, string noButtonText)
    {

        currentQuestionCode = questionCode;
        this.isFullyCertified = isFullyCertified;

        InitializeComponent();

        // A null or blank caption hides the button rather than showing it empty.
        if (!String.IsNullOrWhiteSpace(yesButtonText))
        {
            yesButton.Text = yesButtonText;
        }
        else
        {
            yesButton.IsVisible = false;
        }

        if (!String.IsNullOrWhiteSpace(noButtonText))
        {
            noButton.Text = noButtonText;
        }
        else
        {
            noButton.IsVisible = false;
        }
    }

    protected override void OnAppearing()
    {
        Task.Run(async () =>
        {
            await Task.Delay(500);

            if (!String.IsNullOrWhiteSpace(currentQuestionCode))
            {
                // get the specific help text for the current question based on certification
                var help = OptionRepository.FindHelpByCode(currentQuestionCode, isFullyCertified);

                if (help != null)
                {
                    // update UI on main thread
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        helpTextLabel.Text = help.textvalue;
                    });
                }
            }

            // The callback runs on the background task, not on the main thread.
            if(LoadScrollView != null)
                LoadScrollView();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                appeared = true;
            });

        });
    }

    public Action LoadScrollView { get; set; }

    public ListView ListView
    {
        get { return this.listView; }
    }

    private void no_Clicked(object sender, EventArgs e)
    {
        if (appeared)
            Navigation.PopModalAsync();
    }

    private void yes_Clicked(object sender, EventArgs e)
    {
        if (appeared)
        {
            // Only the yes path sets Success; no and back leave it unchanged.
            this.Success = true;
            Navigation.PopModalAsync();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        if (appeared)
            Navigation.PopModalAsync();

        // Returning true always blocks default back navigation, so the page closes only through
        // PopModalAsync once appeared is set.
        return true;
    }
}
