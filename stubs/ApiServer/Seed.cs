// Stand-in for the app's REST server: the shape of the seed file it starts from. The seed is plain JSON in the
// shape of the Api models (Albelio.Solrimex.Api), read with System.Text.Json (fields included, names matched
// without regard to case). Store.Normalize fills in what the seed may leave out: keys ("prefix;id"), the
// back-references between records (location, transit, plan, service order, price book) and empty lists.
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.ApiStandIn
{
    public class Seed
    {
        /// <summary>Sent as ApiMyBaseData.LastAppVersion. The app compares it with decimal.Parse against its
        /// own version and asks to update when it is higher, so "1" (or null) asks nothing.</summary>
        public string LastAppVersion { get; set; }

        public List<SeedUser> Users { get; set; } = new();
        public List<ApiLanguage> Languages { get; set; } = new();
        /// <summary>Per language (ApiG3TextValue.Language = ApiLanguage.No); the wizard's question and
        /// answer numbers are looked up here by Index.</summary>
        public List<ApiG3TextValue> TextValues { get; set; } = new();
        public List<ApiOption> Options { get; set; } = new();
        public List<ApiProduct> Products { get; set; } = new();
        public List<ApiUrenBuitendienst> UrenBuitendienst { get; set; } = new();
        public List<ApiInspectionCategory> InspectionCategories { get; set; } = new();
        public List<ApiNonWorking> NonWorking { get; set; } = new();
        public List<ApiSolution> Solutions { get; set; } = new();
        public List<ApiSolutionDescriptions> SolutionDescriptions { get; set; } = new();
        public List<ApiSolutionTextValues> SolutionTextValues { get; set; } = new();
        /// <summary>Each with its transits (definition, units, pictures, last inspection) and its component
        /// tree of plans and markers.</summary>
        public List<ApiServiceLocationFull> ServiceLocations { get; set; } = new();
        public List<ApiServiceOrderFull> ServiceOrders { get; set; } = new();
        /// <summary>Source_No = the service order, Resource_No = the user's ResourceNo. ServiceOrder is
        /// filled in from ServiceOrders when sent.</summary>
        public List<ApiWorkOrder> WorkOrders { get; set; } = new();
        public List<SeedPriceBook> PriceBooks { get; set; } = new();
        public List<ApiResourceOrderItems> ResourceOrderItems { get; set; } = new();
        /// <summary>Orders already placed (Order.Resource_No = the user's); PUT Api/ResourceOrders adds to
        /// these.</summary>
        public List<ApiResourceOrderFull> ResourceOrders { get; set; } = new();
        /// <summary>PoC rows; GET Api/PoC sends those whose POC_Manager is the user's ResourceNo.</summary>
        public List<ApiG3PoC> PoC { get; set; } = new();
    }

    /// <summary>A user: login name and password, plus what Session/Login and Session/My answer (Token is
    /// made at login).</summary>
    public class SeedUser : ApiAuthenticationResult
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
    }

    /// <summary>One price book at one index date: the wizard's items (served as
    /// Content/sqlite/{code}_{yyyyMMdd}.sqlite.zip), its units and the products each unit uses.</summary>
    public class SeedPriceBook
    {
        public string Code { get; set; }
        public DateTime IndexDate { get; set; }
        /// <summary>ApiWizardDate.LastModified: the app downloads the wizard again when this changes.</summary>
        public DateTime LastModified { get; set; }
        /// <summary>Listed by Api/UnitWizardItem/Survey, the price books a survey uses.</summary>
        public bool Survey { get; set; }
        public List<ApiUnitPricebook> UnitPriceBooks { get; set; } = new();
        public List<ApiInternalBudgetLine> InternalBudgetLines { get; set; } = new();
        public List<ApiUnitWizardItem> WizardItems { get; set; } = new();
    }
}
