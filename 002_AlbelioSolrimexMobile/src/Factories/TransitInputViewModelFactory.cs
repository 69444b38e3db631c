/*
 * Builds the view model for one transit input by gathering its related unit inputs, pictures and
 * marker from the local repositories.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using AlbelioTranslations;

namespace Albelio.Solrimex.Mobile.Factories;

public class TransitInputViewModelFactory
{
    public static TransitInputViewModel Build(TransitInput transit)
    {
        TransitInputViewModel model = new TransitInputViewModel();
        model.Transit = transit;
        // All three lookups use the transit's LocalGuid, not its number, as the key.
        model.UnitsInputs = UnitRepository.FindInputByGuid(transit.LocalGuid);
        model.Pictures = TransitPictureRepository.FindInputByGuid(transit.LocalGuid);
        model.Marker = MarkerRepository.FindByGuid(transit.LocalGuid);
        return model;
    }
}
