using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;

namespace Albelio.Solrimex.Mobile.Views.Dashboard
{
    /// <summary>
    /// This list shows my hours grouped per day. The data
    /// is based on the time spent per day (and the corresponding
    /// percentages).
    /// 
    /// Ideally, there should be only one way to display a collection
    /// of items in a list, but the item collection view is too much
    /// "not working the way you would expect", so default views
    /// are used and the items are added manually.
    /// </summary>
    public partial class MyHoursTabView : IAlbelioTabPage
    {
        public MyHoursTabView()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Load the collection async and add the items.
		/// When we do this in a xaml binding, the view animates
		/// the opening view (this must be avoided)
		/// </summary>
		public void OnAppearing()
		{
			// Each appearance rebuilds the list, so clearing first keeps days from being listed
			// twice.
			hoursList.Children.Clear();

			// The service call runs off the UI thread so the tab can open without waiting for the
			// data.
			Task.Run(async () =>
			{
				var hours = await MyHoursService.All();

                // A null result adds nothing, leaving the list empty.
                if (hours != null)
				    MainThread.BeginInvokeOnMainThread(() =>
				    {
					    foreach (var hour in hours)
					    {
						    MyHoursItemView hourItemView = new MyHoursItemView();
						    hourItemView.Load(hour);
						    hoursList.Children.Add(hourItemView);
					    }
				    });
			});
		}
	}
}
