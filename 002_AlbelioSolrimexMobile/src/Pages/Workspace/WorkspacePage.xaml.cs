/*
 * Shows a tile for each workspace the signed-in user may open, and lets the user switch workspace
 * or log off. When the page appears, a background task asks the server for the current session and
 * caches it through LoginHelper. If the server returns null, the cached session is used instead.
 * The session's flags choose which view models become tiles, and these are laid out two per row on
 * the main thread. Tapping a tile sends "switch_environment" with that tile's environment. Logging
 * off is allowed only when no construction worksheets are open; it clears preferences, rebuilds
 * the local database and sends "show_login".
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using AlbelioTranslations;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Albelio.Solrimex.Mobile.Controls;
using Microsoft.Maui.Storage;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Pages.Workspace
{
    public partial class WorkspacePage : ContentPage
    {
        /// <summary>
        /// Holds every workspace the page can show. loadWorkspaces picks entries with List.Find by
        /// Environment, which returns the first match.
        /// </summary>
        private List<WorkSpaceAppViewModel> workspaceViewModels = new List<WorkSpaceAppViewModel>();
        public WorkspacePage()
        {
            InitializeComponent();
            // The order of these entries does not set the tile order; the tiles follow the order
            // of the flag checks in loadWorkspaces.
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.Contruction, ImageSource = "construction", Title = AppResources.Construction });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.Declarations, ImageSource = "declaration", Title = "Declaraties" });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.Inspection, ImageSource = "inspection", Title = AppResources.Inspection });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.Markers, ImageSource = "markers", Title = "Markers" });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.PoC, ImageSource = "poc", Title = "PoC" });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.ResourceOrder, ImageSource = "resourceorder", Title = AppResources.Order });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.Survey, ImageSource = "survey", Title = AppResources.Survey });
            workspaceViewModels.Add(new WorkSpaceAppViewModel() { Environment = AppEnvironment.WorkOrders, ImageSource = "agenda", Title = "Agenda" });
        }
        protected override void OnAppearing()
        {
            envLabel.Text = "Workspace " + ServiceSettings.Version; ;
            // A single child means no tiles have been added yet, so returning to the page does not
            // add the tiles twice. If the load added no tiles, because there was no session or no
            // flags were set, the next appearance tries again.
            if (tileGrid.Children.Count == 1)
            {
                loadWorkspaces();
            }
        }

        #region Tile Grid

        private void loadWorkspaces()
        {
            // Runs off the UI thread so the network call does not block the page; all grid changes
            // are sent back to the main thread further down.
            Task.Run(async () =>
            {
               var result = await SessionService.My();
              // A null result from the server falls back to the cached session. If that is also
              // null, nothing is built.
              if (result != null)
              {
                  LoginHelper.Save(result);
              }
              else
              {
                  result = LoginHelper.Load();
              }
              if (result != null)
              {
                      App.CurrentAuthenticationResult = result;
                      List<WorkSpaceAppViewModel> vmToEnable = new List<WorkSpaceAppViewModel>();
                      List<Tile> tiles = new List<Tile>();
                      // The order of these checks sets the tile order, so Construction, when
                      // enabled, is always the first tile.
                      if (result.Construction)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.Contruction));
                      }
                      if (result.ResourceOrder)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.ResourceOrder));
                      }
                      if (result.Agenda)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.WorkOrders));
                      }
                      if (result.Expenses)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.Declarations));
                      }
                      if (result.PoC)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.PoC));
                      }
                      if (result.Inspection)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.Inspection));
                      }
                      if (result.Survey)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.Survey));
                      }
                      if (result.Markers)
                      {
                          vmToEnable.Add(workspaceViewModels.Find(x => x.Environment == AppEnvironment.Markers));
                      }

                      foreach (var vm in vmToEnable)
                      {
                          Tile tile = new Tile();
                          tile.Source = vm.ImageSource;
                          tile.Title = vm.Title;
                          // The environment is stored by its enum name so that Tgr_Tapped can turn
                          // it back into the value with Enum.Parse.
                          tile.Tag = vm.Environment.ToString();
                          tiles.Add(tile);
                      }

                      Device.BeginInvokeOnMainThread(async () =>
                      {
                          // create all rows for tile grid
                          int numRows = (int)Math.Ceiling(vmToEnable.Count / 2.0);
                          // Two rows are added per pair of tiles: a 100-high tile row and a
                          // 35-high row that no tile is placed in. For example, 5 tiles give
                          // Ceiling(2.5) = 3 pairs, which is 6 new rows.
                          for (int i = 0; i < numRows; i++)
                          {
                              // Each row is inserted before the current last row definition, so
                              // the grid's original last row stays at the bottom.
                              tileGrid.RowDefinitions.Insert(tileGrid.RowDefinitions.Count - 1, new RowDefinition { Height = new GridLength(100) });
                              tileGrid.RowDefinitions.Insert(tileGrid.RowDefinitions.Count - 1, new RowDefinition { Height = new GridLength(35) });
                          }
                          int column = 0;
                          int row = 0;
                          
                          // One recognizer is shared by all tiles; the handler tells them apart
                          // through the sender.
                          var tgr = new TapGestureRecognizer();
                          tgr.Tapped += Tgr_Tapped;
                          foreach (var tile in tiles)
                          {
                              tile.GestureRecognizers.Add(tgr);
                              Grid.SetRow(tile, row);
                              Grid.SetColumn(tile, column);
                              column++;
                              // After column 1, the row jumps by 2 to skip the 35-high row. For
                              // example, the third tile goes to row 2, column 0, and the fifth to
                              // row 4, column 0.
                              if (column == 2 )
                              {
                                  row += 2;
                                  column = 0;
                              }
                              tileGrid.Children.Add(tile);
                          }
                          int lastRow = tileGrid.RowDefinitions.Count - 1;
                          // Puts the logout button in the grid's last row, below all the inserted
                          // tile rows.
                          Grid.SetRow(logoutButton, lastRow);

                      });
              }
            });
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            var tile = (Tile)sender;
            var env = (AppEnvironment)Enum.Parse(typeof(AppEnvironment),tile.Tag.ToString());
            MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "switch_environment", env);
        }

        #endregion

        #region Logoff

        private async void logoff()
        {
            // Logoff is refused while construction worksheets are still open, and the user is
            // shown an alert instead.
            if (WorksheetRepository.FindOpenConstructionWorksheets().Count == 0)
            {
                var result = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Remove, AppResources.LogoutQuestion, AppResources.Yes, AppResources.No);
                if (result)
                {
                    Preferences.Clear();

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        App.CurrentAuthenticationResult = null;
                        Preferences.Clear();
                        // The connection is closed before LocalDatabase.Rebuild, and the database
                        // is reopened only after the rebuild. Then the login screen is requested.
                        App.Database.Connection.Close();
                        LocalDatabase.Rebuild();
                        App.ReopenDatabase();
                        MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, "show_login");
                    });
                }
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.Remove, AppResources.UnsentWorksheetsExist, AppResources.Ok);
            }
        }

        /// <summary>
        /// Starts logoff without awaiting it, because logoff is async void and handles its own
        /// dialogs.
        /// </summary>
        private  async void Button_Pressed(object sender, EventArgs e)
        {
            logoff();
        }
        #endregion
    }
}
