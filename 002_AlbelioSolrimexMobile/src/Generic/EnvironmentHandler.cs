/*
 * Serves as the base for per-mode app behaviour, with lifecycle and initial-page hooks that do
 * nothing by default. A static cache keeps at most one handler per listed AppEnvironment value.
 * Init returns the cached handler for a mode and creates it with the given App on first use. Clear
 * drops every cached handler, so the next Init builds new ones.
 */
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Generic;

public class EnvironmentHandler
{
    private static ConstructionEnvironment? constructionEnvironment;
    private static InspectionEnvironment? inspectionEnvironment;
    private static ResourceOrderEnvironment? resourceOrderEnvironment;
    private static SurveyEnvironment? surveyEnvironment;
    private static MarkerEnvironment? markerEnvironment;
    private static DeclarationEnvironment? declarationEnvironment;
    private static PoCEnvironment? pocEnvironment;
    private static WorkOrdersEnvironment? workOrdersEnvironment;
    /// <summary>
    /// Each cached handler keeps the App it was created with, even if Init is later called with a
    /// different App.
    /// </summary>
    private App app { get; set; }

    public EnvironmentHandler(App app)
    {
        this.app = app;
    }

    /// <summary>
    /// Lifecycle hooks are empty here and are virtual so that a handler type can add behaviour.
    /// </summary>
    public virtual void OnStart()
    {

    }
    public virtual void OnSleep()
    {

    }
    public virtual void OnResume()
    {

    }
    public virtual void OnSyncPressed()
    {

    }

    /// <summary>
    /// The base handler supplies no page and returns null.
    /// </summary>
    public virtual Microsoft.Maui.Controls.Page? GetInitialPage()
    {
        return null;    
    }

    public String? EnvironmentName { get; set; }

    /// <summary>
    /// GC.Collect forces a collection after the references are dropped. A handler that is still
    /// referenced elsewhere stays alive.
    /// </summary>
    public static void Clear()
    {
        constructionEnvironment = null;
        inspectionEnvironment = null;
        resourceOrderEnvironment = null;
        surveyEnvironment = null;
        markerEnvironment = null;
        declarationEnvironment = null;
        pocEnvironment = null;
        workOrdersEnvironment = null;
        GC.Collect();
    }

    /// <summary>
    /// Each case checks its own static field, so Init(Survey, a) followed by Init(Survey, b)
    /// returns the same handler, bound to a.
    /// </summary>
    public static EnvironmentHandler? Init(AppEnvironment appEnvironment, App app)
    {
        switch (appEnvironment)
        {
            case AppEnvironment.Contruction:            
                if (constructionEnvironment == null)
                {
                    constructionEnvironment = new ConstructionEnvironment(app);
                }
                return constructionEnvironment;
            case AppEnvironment.Survey:
                if (surveyEnvironment == null)
                {
                    surveyEnvironment = new SurveyEnvironment(app);
                }
                return surveyEnvironment;
            case AppEnvironment.Inspection:                
                if (inspectionEnvironment == null)
                {
                    inspectionEnvironment = new InspectionEnvironment(app);
                }
                return inspectionEnvironment;
            case AppEnvironment.ResourceOrder:
                if (resourceOrderEnvironment == null)
                {
                    resourceOrderEnvironment = new ResourceOrderEnvironment(app);
                }
                return resourceOrderEnvironment;
            case AppEnvironment.Markers:
                if (markerEnvironment == null)
                {
                    markerEnvironment = new MarkerEnvironment(app);
                }
                return markerEnvironment;
            case AppEnvironment.Declarations:
                if (declarationEnvironment == null)
                {
                    declarationEnvironment = new DeclarationEnvironment(app);
                }
                return declarationEnvironment;
            case AppEnvironment.PoC:
                if (pocEnvironment == null)
                {
                    pocEnvironment = new PoCEnvironment(app);
                }
                return pocEnvironment;
            case AppEnvironment.WorkOrders:
                if (workOrdersEnvironment == null)
                {
                    workOrdersEnvironment = new WorkOrdersEnvironment(app);
                }
                return workOrdersEnvironment;
        }
        // Reached for any AppEnvironment value that has no case above.
        return null;
    }       
}
