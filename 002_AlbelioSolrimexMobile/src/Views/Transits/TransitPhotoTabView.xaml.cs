/*
 * Lays out a transit's pictures in a two-column grid when the tab appears. Pictures whose document
 * type contains "before" fill column 0 and all others fill column 1, one photo view per row from
 * row 1. Navigation checks never block paging.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Text.Json;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitPhotoTabView : ContentView, IAlbelioTabPage, IAlbelioPaginationPage
{
    public TransitDefViewModel Transit { get; set; }

    public TransitPhotoTabView()
	{
        // Set before InitializeComponent so the XAML bindings resolve against this view.
        BindingContext = this;
        InitializeComponent();
    }

    public event EventHandler toNextPage;

    public void OnAppearing()
    {
        // A count of 2 means no photos have been added yet, so a later appearance does not add
        // them again.
        if(Transit != null && Transit.Pictures != null && photoGrid.Children.Count == 2)
        {
            // Matching ignores case, and a null type counts as not "before", so it lands in column
            // 1.
            var pictB = Transit.Pictures.FindAll(x => { return (x.Document_Type ?? "").ToLower().Contains("before"); });
            int r = pictB.Count;
            var pictA = Transit.Pictures.FindAll(x => { return !(x.Document_Type ?? "").ToLower().Contains("before"); });
            int c = pictA.Count;
            var max = (r > c)?r:c;
            // Row 1 already exists, so max-1 rows are added with its height. For example, 3
            // "before" pictures and 1 other give max 3, which adds rows 2 and 3.
            for (int i = 0; i < max-1; ++i)
            {
                photoGrid.RowDefinitions.Add(new RowDefinition { Height = photoGrid.RowDefinitions[1].Height });
            }
            for (int i = 0; i < r; ++i)
            {
                var picrow = pictB[i];
                var v = new PhotoElementView();
                v.StorageFolder = Transit.Transit.Location_code;
                Grid.SetRow(v, i + 1);
                Grid.SetColumn(v, 0);
                photoGrid.Children.Add(v);
                v.LoadImage(picrow);
            }
            for (int i = 0; i < c; ++i)
            {
                var picrow = pictA[i];
                var v = new PhotoElementView();
                v.StorageFolder = Transit.Transit.Location_code;
                Grid.SetRow(v, i + 1);
                Grid.SetColumn(v, 1);
                photoGrid.Children.Add(v);                
                v.LoadImage(picrow);
            }
        }
    }

    public bool IsValidForNextPage()
    {
        // No checks are made, so paging forward is always allowed.
        return true;
    }

    public bool IsValidForPrefPage()
    {
        return true;
    }
}
