/*
 * Shows one resource order on a page that closes by popping modal navigation. On first appearance
 * it fills a metadata area and the header title, then adds the order's lines in three sections by
 * order type. While the order has no number, each line view gets a double tap that zeroes its
 * quantity and hides it, and a single tap that prompts for a new quantity. Both handlers change
 * the line objects inside the bound order and then raise a change notification for the whole
 * property. The page is its own binding context, so the order must be set before the page appears.
 */
using System;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.Mobile.Views.ResourceOrder;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Pages.ResourceOrders;

public partial class ResourceOrderDetailPage : ContentPage
{
	public ResourceOrderDetailPage()
	{
		// XAML bindings resolve against this page's own properties, such as ApiResourceOrderFull.
		BindingContext = this;

		InitializeComponent();	
	} 

	/// <summary>
	/// The default order is one instance created when the property is registered, so every page
	/// that never sets the property reads that same object; two-way mode lets a binding write a new
	/// order back.
	/// </summary>
	public static readonly BindableProperty ApiResourceOrderFullProperty =
		BindableProperty.Create(propertyName: "ApiResourceOrderFull",
								returnType: typeof(ApiResourceOrderFull),
								declaringType: typeof(ResourceOrderDetailPage),
								defaultValue: new ApiResourceOrderFull(),
								defaultBindingMode: BindingMode.TwoWay);

	public ApiResourceOrderFull ApiResourceOrderFull
	{
		get => (ApiResourceOrderFull)GetValue(ApiResourceOrderFullProperty);
		set
		{
			SetValue(ApiResourceOrderFullProperty, value);
		}
	}

	/// <summary>
	/// Without this flag, each return to the page would append the sections and rows again.
	/// </summary>
	private bool rowsBuilt;

	protected override void OnAppearing()
	{
		// The rows and labels are built once; later appearances keep the existing ones.
		if (rowsBuilt)
		{
			return;
		}
		rowsBuilt = true;
		// An order without a number is treated as editable, with its metadata area collapsed: No
		// "" gives height 0 and taps on the rows, while No "A1" gives a 20 bottom margin and no
		// taps.
		if (String.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.No))
		{
			metaDataStackLayout.HeightRequest = 0;
		}
		else
		{
			metaDataStackLayout.Margin = new Thickness(0, 0, 0, 20);
			// Urgent orders get an orange label whose {Date} and {Time} placeholders are filled as
			// day-month-year and 24-hour time.
			if (ApiResourceOrderFull.Order.Urgent)
			{
				metaDataStackLayout.Children.Add(new Label()
				{
					Text = AppResources.DeliveryDateTime.Replace("{Date}", ApiResourceOrderFull.Order.Prefered_Date.ToString("dd-MM-yyyy")).Replace("{Time}", ApiResourceOrderFull.Order.Prefered_Before_Time.ToString("HH:mm")),
					TextColor = Microsoft.Maui.Graphics.Color.FromRgb(235, 114, 9)
				});
			}
		}

        header.TitleLabel = AppResources.OrderNumber.Replace("{OrderNumber}", ApiResourceOrderFull.Order.No);

		// One recognizer of each kind is shared by all rows, and the handlers tell the tapped row
		// apart by their sender.
		TapGestureRecognizer tapGestureRecognizerRemove = new TapGestureRecognizer();
		tapGestureRecognizerRemove.NumberOfTapsRequired = 2;
		tapGestureRecognizerRemove.Tapped += RemoveTapGestureRecognizer_Tapped;

		TapGestureRecognizer tapGestureRecognizerEdit = new TapGestureRecognizer();
		tapGestureRecognizerEdit.Tapped += changeAmountTapGestureRecognizer_Tapped;

		stackLayout.Children.Add(new ResourceOrderLineHeaderItem());
		// Matching is exact and case-sensitive, so a line with any other or empty type appears in
		// none of the three sections.
		var regularMaterials = ApiResourceOrderFull.Lines.FindAll(x => !String.IsNullOrWhiteSpace(x.Order_Type)
			 && x.Order_Type.Equals("MATERIAAL")
		);

		foreach (var line in regularMaterials)
		{
			ResouceOrderLineListItemView resouceOrderLineListItemView = new ResouceOrderLineListItemView();
			resouceOrderLineListItemView.ApiResourceLines = line;
			if (String.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.No))
			{
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerRemove);
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerEdit);
			}

			stackLayout.Children.Add(resouceOrderLineListItemView);
		}

		stackLayout.Children.Add(new ResourceOrderLineHeaderItem
		{
			Description = AppResources.SpecialMaterials
		});
		var specials = ApiResourceOrderFull.Lines.FindAll(x => !String.IsNullOrWhiteSpace(x.Order_Type)
			 && x.Order_Type.Equals("SPECIALS")
		);

		foreach (var line in specials)
		{
			ResouceOrderLineListItemView resouceOrderLineListItemView = new ResouceOrderLineListItemView();
			resouceOrderLineListItemView.ApiResourceLines = line;
			if (String.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.No))
			{
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerRemove);
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerEdit);
			}

			stackLayout.Children.Add(resouceOrderLineListItemView);
		}

		stackLayout.Children.Add(new ResourceOrderLineHeaderItem
		{
			Description = AppResources.SawList
		});
		var zagen = ApiResourceOrderFull.Lines.FindAll(x => !String.IsNullOrWhiteSpace(x.Order_Type)
			 && x.Order_Type.Equals("ZAGEN")
		);

		foreach (var line in zagen)
		{
			ResouceOrderLineListItemView resouceOrderLineListItemView = new ResouceOrderLineListItemView();
			resouceOrderLineListItemView.ApiResourceLines = line;
			if (String.IsNullOrWhiteSpace(ApiResourceOrderFull.Order.No))
			{
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerRemove);
				resouceOrderLineListItemView.GestureRecognizers.Add(tapGestureRecognizerEdit);
			}

			stackLayout.Children.Add(resouceOrderLineListItemView);
		}
	}

	private void RemoveTapGestureRecognizer_Tapped(object sender, EventArgs e)
	{
		var lineView = (ResouceOrderLineListItemView)sender;

		// The line object is looked up again in the bound list by Key, and its quantity is set to
		// zero rather than removing it from the list.
		var updateLine = ApiResourceOrderFull.Lines.Find(x => x.Key == lineView.ApiResourceLines.Key);
		updateLine.Order_Quantity = 0;

        lineView.HeightRequest = 0;
        lineView.IsVisible = false;

        // The property itself is unchanged, so this notification lets bindings on it re-read the
        // order after a line changed in place.
        OnPropertyChanged(nameof(ApiResourceOrderFull));
	}

	private async void changeAmountTapGestureRecognizer_Tapped(object sender, EventArgs e)
	{
        var lineView = (ResouceOrderLineListItemView)sender;
        var updateLine = ApiResourceOrderFull.Lines.Find(x => x.Key == lineView.ApiResourceLines.Key);

        // A cancelled prompt returns null, which the whitespace check below ignores.
        string result = await DisplayPromptAsync("Aantal", "Voer een aantal in:", "OK", "Cancel", initialValue: "");

		// A line removed meanwhile keeps its zero quantity.
		if (!lineView.IsVisible)
		{
			return;
		}

		if (!String.IsNullOrWhiteSpace(result))
		{
			int Order_Quantity = updateLine.Order_Quantity;
			// Text that is not an integer leaves the stored quantity as it was.
			if (int.TryParse(result, out Order_Quantity))
			{
                updateLine.Order_Quantity = Order_Quantity;

                OnPropertyChanged(nameof(ApiResourceOrderFull));
                lineView.ApiResourceLines = updateLine;
            }
		}
	}
	private async void closeButtonPressed(object sender, EventArgs args)
	{
        // The animated pop closes the page.
        await Navigation.PopModalAsync(true);
    }
}
