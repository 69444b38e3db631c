/*
 * Builds one shared AutoMapper configuration that converts between API types, local model types
 * and view models, and hands out a single mapper from it. The private constructor registers every
 * map once. Instance creates the object on first use, and Mapper compiles the configuration into
 * an IMapper on first use. Callers therefore go through MapperInstance.Instance.Mapper, and later
 * reads reuse the same objects. Each map is declared with ReverseMap, so conversion works in both
 * directions.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile
{
    public class MapperInstance
    {
        /// <summary>
        /// Holds the only instance and stays null until Instance is first read.
        /// </summary>
        private static MapperInstance instance;
        private AutoMapper.MapperConfiguration configuration;
        /// <summary>
        /// Created lazily from configuration and stays null until Mapper is first read.
        /// </summary>
        private AutoMapper.IMapper mapper;

        private MapperInstance()
        {
            // configure automapper
            configuration = new AutoMapper.MapperConfiguration(cfg =>
            {
                // AutoMapper maps only public fields by default, so returning true for every field
                // also lets non-public fields be copied alongside properties.
                cfg.ShouldMapField = fi => true;

                // ReverseMap registers the opposite direction too, so a Models.ServiceOrder can
                // also be mapped back to an ApiServiceOrder.
                cfg.CreateMap<ApiServiceOrder, Models.ServiceOrder>().ReverseMap();
                cfg.CreateMap<ApiTransitIndication, Models.TransitIndication>().ReverseMap();
                cfg.CreateMap<ApiTransitDef, Models.TransitDef>().ReverseMap();
                cfg.CreateMap<ApiUnitsDef, Models.UnitDef>().ReverseMap();
                cfg.CreateMap<ApiSolution, Models.Solution>().ReverseMap();
                cfg.CreateMap<ApiSolutionDescriptions, Models.SolutionDescription>().ReverseMap();
                cfg.CreateMap<ApiSolutionTextValues, Models.SolutionTextValue>().ReverseMap();
                cfg.CreateMap<ApiOption, Models.Option>().ReverseMap();
                cfg.CreateMap<ApiTransitPicture, Models.TransitPicture>().ReverseMap();
                cfg.CreateMap<ApiFSWorksheet, Models.FSWorksheet>().ReverseMap();
                cfg.CreateMap<ApiFSWHourline, Models.FSWorksheetHourline>().ReverseMap();
                cfg.CreateMap<ApiWorkOrder, Models.Workorder>().ReverseMap();
                cfg.CreateMap<ApiUrenBuitendienst, Models.UrenBuitendienst>().ReverseMap();
                cfg.CreateMap<ApiUnitWizardItem, Models.UnitWizardItem>().ReverseMap();
                cfg.CreateMap<ApiG3TextValue, Models.TextValue>().ReverseMap();
                cfg.CreateMap<ApiTransitInput, Models.TransitInput>().ReverseMap();
                cfg.CreateMap<ApiUnitInput, Models.UnitInput>().ReverseMap();
                cfg.CreateMap<ApiFSWItemLines, Models.FSWItemLine>().ReverseMap();
                cfg.CreateMap<ApiProduct, Models.Product>().ReverseMap();
                cfg.CreateMap<ApiUnitPricebook, Models.UnitPricebook>().ReverseMap();
                cfg.CreateMap<ApiInternalBudgetLine, Models.InternalBudgetLine>().ReverseMap();
                cfg.CreateMap<ApiDocument, Models.Document>().ReverseMap();
                cfg.CreateMap<ApiExtraFieldsLogbook, Models.ExtraFieldsLogbook>().ReverseMap();
                cfg.CreateMap<ApiServiceLocation, Models.ServiceLocation>().ReverseMap();
                cfg.CreateMap<ApiInspectionCategory, Models.InspectionCategory>().ReverseMap();
                cfg.CreateMap<ApiInspectionLine, Models.InspectionLine>().ReverseMap();
                cfg.CreateMap<ApiLocationComponent, Models.LocationComponent>().ReverseMap();
                cfg.CreateMap<ApiPlan, Models.Plan>().ReverseMap();
                cfg.CreateMap<ApiMarker, Models.Marker>().ReverseMap();
                cfg.CreateMap<ApiUnbindedSenbasedSensor, Models.UnbindedSenbasedSensor>().ReverseMap();
                cfg.CreateMap<ApiUserAccount, Models.UserAccount>().ReverseMap();
                cfg.CreateMap<ApiG3Tools, Models.Tool>().ReverseMap();
                // A same-type map lets Map(source, destination) copy one ApiWorkOrder's values
                // onto another existing instance, and the TransitInput-to-TransitInput map further
                // down does the same for that type.
                cfg.CreateMap<ApiWorkOrder, ApiWorkOrder>().ReverseMap();

                // for setting transit
                cfg.CreateMap<Models.TransitDef, TransitGeneralViewModel>().ReverseMap();
                // TransitDef and TransitInput both feed the same view model, and the reverse maps
                // let its values be written back to either type.
                cfg.CreateMap<Models.TransitInput, TransitGeneralViewModel>().ReverseMap();

                // for setting transit from surveyline
                cfg.CreateMap<Models.SurveyLine, Models.TransitInput>().ReverseMap();
                // SurveyLine maps to both the local and the API transit input, so either one can
                // be filled from a survey line.
                cfg.CreateMap<Models.SurveyLine, ApiTransitInput>().ReverseMap();

                // for WorkSheet
                cfg.CreateMap<WorksheetViewModel, Models.FSWorksheet>().ReverseMap();
                cfg.CreateMap<ApiResourceOrderItems, ResourceOrderItemViewModel>().ReverseMap();

                //For markers
                cfg.CreateMap<ApiG3PoC, PocViewModel>().ReverseMap();
                cfg.CreateMap<Models.Marker, MarkerViewModel>().ReverseMap();
                cfg.CreateMap<MarkerViewModel, ExtendedMarkerViewModel>().ReverseMap();
                cfg.CreateMap<Models.UnitDef, Models.UnitInput>().ReverseMap();
                cfg.CreateMap<Models.TransitDef, Models.TransitInput>().ReverseMap();
                cfg.CreateMap<Models.TransitInput, Models.TransitInput>().ReverseMap();
                cfg.CreateMap<Models.SurveyLine, Models.TransitDef>().ReverseMap();
            });
        }

        public AutoMapper.IMapper Mapper
        {
            get
            {
                if (mapper is null)
                {
                    // The first read compiles the configuration, and every later read returns this
                    // same mapper.
                    mapper = configuration.CreateMapper();
                }
                return mapper;
            }
        }

        public static MapperInstance Instance
        {
            get
            {
                if (instance is null)
                {
                    // The constructor is private, so this first read is the only place where the
                    // object, and with it the whole map configuration, gets built.
                    instance = new MapperInstance();
                }
                return instance;
            }
        }
    }
}
