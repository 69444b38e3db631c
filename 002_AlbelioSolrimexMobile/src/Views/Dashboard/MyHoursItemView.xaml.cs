using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Views.Worksheet;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;

namespace Albelio.Solrimex.Mobile.Views.Dashboard
{
    /// <summary>
    /// A custom list view that displays a single item of the
    /// my hours list.
    /// </summary>
    public partial class MyHoursItemView
    {
        public MyHoursItemView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Load the view with the items.
		/// </summary>
		/// <param name="dayItem">The day item to display</param>
		public void Load(ApiHoursPerDay dayItem)
		{
			titleLabel.Text = dayItem.Date.ToString("dddd, dd MMMMM yyyy");
			// The format keeps at least one integer digit and two decimals, e.g. 7.5 becomes
			// "7.50" and 0.25 becomes "0.25".
			hoursLabel.Text = dayItem.NormalHours.ToString("#0.00");

			foreach(var hour in dayItem.Lines)
			{
				var item = new WorkHoursListItem();
                item.Description = hour.Title;
                item.Hours = hour.Hours.ToString("#0.00");
				hoursList.Children.Add(item);

				if(hour.IsOverTime)
					item.StateColor = Color.FromRgb(219, 219, 219);
            }

			// This runs after the loop, so the red state color replaces the grey overtime shading
			// on incomplete days.
			if (dayItem.Completed == false)
				incomplete();
		}

		private void incomplete()
		{
			titleLabel.TextColor = Color.FromRgb(156, 39, 39);
			hoursLabel.TextColor = titleLabel.TextColor;

			// The cast assumes every child is a WorkHoursListItem, which holds while Load is the
			// only code adding to hoursList.
			foreach (WorkHoursListItem child in hoursList.Children)
				child.StateColor = titleLabel.TextColor;
		}
	}
}
