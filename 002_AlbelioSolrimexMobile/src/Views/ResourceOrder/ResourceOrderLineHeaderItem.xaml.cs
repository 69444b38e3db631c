using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Views.ResourceOrder;

/// <summary>
/// Column header above a section of order lines: the section's description, then the ordered and
/// picked amounts as ResouceOrderLineListItemView shows them. Without a description it heads the
/// regular materials.
/// </summary>
public partial class ResourceOrderLineHeaderItem : ContentView
{
    public ResourceOrderLineHeaderItem()
    {
        InitializeComponent();
        Description = AppResources.Material;
    }

    public string Description
    {
        get => descriptionLabel.Text;
        set => descriptionLabel.Text = value;
    }
}
