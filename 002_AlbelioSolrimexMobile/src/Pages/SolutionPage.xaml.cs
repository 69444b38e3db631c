/*
 * A MAUI page that shows one unit and the solution linked to it. Setting Unit looks up the
 * solution by its code, fills the quantity and status labels, and assigns Solution. The Solution
 * setter starts two background tasks: one caches and shows the solution image, the other builds
 * the detail list. Each task hands its control updates back to the main thread. Both setters write
 * to named controls, so they only work after the constructor has run InitializeComponent.
 */
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Pages;

public partial class SolutionPage : ContentPage
{

    public static readonly BindableProperty UnitProperty =
        BindableProperty.Create("Unit", typeof(UnitDef), typeof(SolutionPage),
            new UnitDef(), BindingMode.TwoWay
        );

    public static readonly BindableProperty SolutionProperty =
        BindableProperty.Create("Solution", typeof(Models.Solution), typeof(SolutionPage),
            new Models.Solution(), BindingMode.TwoWay
        );

    public ServiceOrder ServiceOrder { get; set; }

    public UnitDef Unit
    {
        get => (UnitDef)GetValue(UnitProperty);
        set
        {
            SetValue(UnitProperty, value);

            // Assigning through the property, not the field, is what starts the image load and the
            // detail-list rebuild.
            Solution = SolutionRepository.FindSolutionByCode(value.Solution_Code);
            amountLabel.Text = $"{value.Quantity} {value.Unit_of_Measure}";
            // The raw status code is shown first; setUnitStatus replaces it with readable text
            // only when an option matches.
            statusLabel.Text = value.Status;
            setUnitStatus(value.Status);
        }
    }
    private void setUnitStatus(string code)
    {
        // Only options of type UNITSTATUS with Kind "APP" are considered. Find returns the first
        // matching Code, so if codes repeat, the first one wins.
        var statuses = OptionRepository.FindByType("UNITSTATUS").FindAll(x => x.Kind == "APP").ToList();
        var option = statuses.Find(x => x.Code == code);
        if(option != null) statusLabel.Text = option.textvalue;
    }

    public SolutionPage()
    {
        // The page is its own binding context, so XAML bindings resolve against Unit and Solution.
        BindingContext = this;

        InitializeComponent();

        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (s, e) =>
        {
            // Solution is read when the tap happens, so the image page gets whatever solution is
            // current then.
            Navigation.PushModalAsync(new SolutionImagePage
            {
                Solution = Solution
            }, true);
        };

        implementationImage.GestureRecognizers.Add(tapGestureRecognizer);
    }

    public Models.Solution Solution
    {
        get => (Models.Solution)GetValue(SolutionProperty);
        set
        {
            SetValue(SolutionProperty, value);

            if (!string.IsNullOrEmpty(value.image_name))
            {
                _ = Task.Run(async () =>
                {
                    var path = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/solutions";
                    // The cached file lives at
                    // AppDataDirectory/AlbelioCache/solutions/<image_name>. If it already exists,
                    // it is reused without downloading again.
                    string filePath = Path.Combine(path, Solution.image_name);

                    // download the image if it doesn't exist.
                    if (!File.Exists(filePath))
                    {
                        // The download goes into the same folder that filePath points to, so the
                        // Source assignment below finds the file.
                        await DownloadService.GetNavFile("/Solutions/" + Solution.image_name,
                            Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/solutions", false);
                    }

                    // Control properties must be changed on the UI thread, not on the pool thread
                    // running this task.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        implementationImage.Source = filePath;
                    });
                });

            }
            
            _ = Task.Run(async () =>
            {
                // The lookup runs off the UI thread, and its result is kept in the
                // solutionViewModel field.
                solutionViewModel = SolutionRepository.FindBySolution(value);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Clearing first stops the lines of a previous solution from piling up; if the
                    // lookup returns null, the list stays empty.
                    detailsStackLayout.Children.Clear();

                    if (solutionViewModel != null)
                    {
                        foreach (var line in solutionViewModel.DetailLines)
                        {
                            // Detail lines keep their order. Header lines become bold labels and
                            // all other lines become DynamicLineControlView rows.
                            if (line.IsHeader == false)
                            {
                                var albelioLine = new DynamicLineControlView
                                {
                                    SolutionDetailLine = line
                                };
                                detailsStackLayout.Children.Add(albelioLine);
                            }
                            else
                            {
                                detailsStackLayout.Children.Add(new Label
                                {
                                    Text = line.Text,
                                    FontAttributes = FontAttributes.Bold
                                });
                            }                            
                        }
                    }
                });
            });

        }
    }

    SolutionViewModel solutionViewModel;

    void Handle_Clicked(object sender, System.EventArgs e)
    {
        // Pops the topmost modal page with animation; the returned task is not awaited.
        Navigation.PopModalAsync(true);
    }
}
