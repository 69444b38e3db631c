/*
 * Shows one transit as a list row whose label colours and state image follow its status. The view
 * binds to itself, and assigning Transit recolours the four labels and picks the image: Delivered
 * or Completed transits get ok.png, and any other status gets minus.png.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.ViewModels;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using System;

namespace Albelio.Solrimex.Mobile.Views.Worksheet;

public partial class FacilityListItem : ContentView
{
	public FacilityListItem()
	{
		// Set so that the XAML bindings resolve against this view's own Transit and StateImage
		// properties rather than an inherited context.
		BindingContext = this;
		InitializeComponent();
	}

	void Handle_Tapped(object sender, EventArgs e)
	{
	}

	public static readonly BindableProperty TransitProperty = BindableProperty.Create(
		nameof(Transit),
		typeof(TransitGeneralViewModel),
		typeof(FacilityListItem),
		new TransitGeneralViewModel(),
		BindingMode.OneWay);

	/// <summary>
	/// Defaults to ok.png, the same image the Transit setter picks for Delivered or Completed
	/// transits.
	/// </summary>
	public static readonly BindableProperty StateImageProperty = BindableProperty.Create(
		nameof(StateImage),
		typeof(string),
		typeof(FacilityListItem),
		"ok.png",
		BindingMode.OneWay);


	public TransitGeneralViewModel Transit
	{
		get => (TransitGeneralViewModel)GetValue(TransitProperty);
		set
		{
			SetValue(TransitProperty, value);

			// Any status other than Delivered or Completed falls to the else branch.
			if (value.Status == TransitStatus.Delivered || value.Status == TransitStatus.Completed)
			{
				codeLabel.TextColor = Color.FromHex("#004C00");
				referenceLabel.TextColor = Color.FromHex("#004C00");
				roomLabel.TextColor = Color.FromHex("#004C00");
				floorLabel.TextColor = Color.FromHex("#004C00");

				StateImage = "ok.png";
			}
			else
			{
				codeLabel.TextColor = Color.FromHex("#600000");
				referenceLabel.TextColor = Color.FromHex("#600000");
				roomLabel.TextColor = Color.FromHex("#600000");
				floorLabel.TextColor = Color.FromHex("#600000");

				// Assigned through the bindable property, so a bound image in the XAML updates
				// with it.
				StateImage = "minus.png";
			}
		}
	}



	public string StateImage
	{
		get => (string)GetValue(StateImageProperty);
		set => SetValue(StateImageProperty, value);
	}
}
