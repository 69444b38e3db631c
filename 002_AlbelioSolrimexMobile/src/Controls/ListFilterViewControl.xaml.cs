/*
 * Lets the user build a filter from a list of fields: tapping add offers each field's title in an
 * action sheet, and the chosen field becomes a row in the list view. Typing a search value into a
 * row rebuilds a LIKE condition for every row that has a value and raises QueryChanged with the
 * result. The selectedFields list feeds the list view and sets the height of the collapsible
 * content row.
 */
using Albelio.Solrimex.Mobile.Common;
using AlbelioTranslations;
using System;
using System.Collections.Generic;


namespace Albelio.Solrimex.Mobile.Controls;

public partial class ListFilterViewControl : ContentView
{
    private List<SelectedFilterField> selectedFields = new List<SelectedFilterField>();
    
    public event EventHandler<string> QueryChanged;

    public List<FilterField> FilterFields { get; set; }

    public ListFilterViewControl()
    {
        BindingContext = this;
      
        InitializeComponent();
     
        FilterFields = new List<FilterField>();       
    }

    private void toggleTapped(object sender, EventArgs args)
    {
        if (contentRow.Height.Value > 0)
        {
            contentRow.Height = new GridLength(0);
            iconPlusImage.IsVisible = false;
        }
        else
        {
            // Sizes the row one row taller than the selected fields, e.g. two fields at row height
            // 40 give 120.
            contentRow.Height = new GridLength((selectedFields.Count + 1) * listView.RowHeight);
            iconPlusImage.IsVisible = true;
        }
    }

    private async void addTapped(object sender, EventArgs args)
    {
        if (FilterFields != null)
        {
            var action = await Application.Current.MainPage.DisplayActionSheet(AppResources.MakeYourChoice, AppResources.Cancel, null, FilterFields.Select(x => x.Title).ToArray());

            if (action != null && !action.Equals(AppResources.Cancel))
            {
                var item = FilterFields.Find(x => x.Title.Equals(action));
                selectedFields.Add(new SelectedFilterField { Field = item });
             
                contentRow.Height = new GridLength((selectedFields.Count + 1) * listView.RowHeight);
                // The list is not observable, so clearing and reassigning ItemsSource makes the
                // view read it again.
                listView.ItemsSource = null;
                listView.ItemsSource = selectedFields;
            }
        }
    }

    private void minusTapped(object sender, EventArgs args)
    {
        var item = (SelectedFilterField)((Image)sender).BindingContext;
        selectedFields.Remove(item);

        contentRow.Height = new GridLength((selectedFields.Count + 1) * listView.RowHeight);
        listView.ItemsSource = null;
        listView.ItemsSource = selectedFields;
    }

    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        var query = "";
        foreach (var field in selectedFields)
        {
            if (!String.IsNullOrWhiteSpace(field.SearchValue))
            {
                // Conditions are joined with AND only after the first one with a value; fields
                // with blank values add nothing.
                if (query.Length > 0)
                {
                    query += " AND ";
                }
                // Doubling single quotes turns O'Brien into '%O''Brien%'.
                query += $" {field.Field.DatabaseField} LIKE '%{field.SearchValue.Replace("'", "''")}%'";
            }
        }

        // Raised on every text change, with an empty string when no field has a value.
        if(QueryChanged != null)
            QueryChanged(this, query);
    }
}
