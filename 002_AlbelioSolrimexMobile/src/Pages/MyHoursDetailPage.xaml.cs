/*
 * Code-behind for a XAML page that only builds its markup-defined layout.
 */
#region


#endregion

namespace Albelio.Solrimex.Mobile.Pages {
  public partial class MyHoursDetailPage : ContentPage {
    public MyHoursDetailPage() {
      // Named XAML elements stay null until this runs.
      this.InitializeComponent();
    }
  }
}
