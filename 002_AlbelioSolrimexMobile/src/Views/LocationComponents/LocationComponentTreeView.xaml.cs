/*
 * Builds an indented, collapsible list of location components and their plans for one slNumber, as
 * a flat stack of tagged labels. LoadLocationComponents clears the stack and reads the components
 * and plans. It then walks the component hierarchy depth first from its roots, on the main thread.
 * Each row stores its parent's Id, and openCloseTree uses that Id to find a row's children and
 * show or hide them through their height. Plan taps are passed on through TaggedLabelPressed,
 * while taps on component rows only toggle their children, and only when there are more than ten
 * plans.
 */
using Albelio.Solrimex.Mobile.Interfaces;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;

namespace Albelio.Solrimex.Mobile.Views.LocationComponents;

public partial class LocationComponentTreeView : ContentView
{
    /// <summary>
    /// Raised only by rows wired to the tapGestureRecognizer field, which addComponents attaches to
    /// plan rows.
    /// </summary>
    public event EventHandler<TaggedLabelPressedEventArgs> TaggedLabelPressed;

    /// <summary>
    /// One recognizer instance shared by every plan row; its Tapped handler is attached once, in
    /// the constructor.
    /// </summary>
    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

    public LocationComponentTreeView()
    {
        InitializeComponent();

        tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;

    }

    /// <summary>
    /// The sender is cast to TaggedLabel, so this handler only suits TaggedLabel rows. ScrollTo
    /// carries the row's Y within the stack.
    /// </summary>
    void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        var element = (Controls.TaggedLabel)sender;

        if (TaggedLabelPressed != null)
        {
            TaggedLabelPressed(sender, new TaggedLabelPressedEventArgs { Key = element.TagName, Obj = element.TagObject, ScrollTo = element.Y });
        }
    }

    /// <summary>
    /// Replaced on every LoadLocationComponents call; its count also decides whether the tree
    /// starts expanded.
    /// </summary>
    public List<Plan> Plans { get; set; }

    public void LoadLocationComponents(string slNumber)
    {
        // Clearing first lets the same view be reloaded for another number without keeping old
        // rows.
        if (labelsStackLayout.Children.Count > 0)
        {
            labelsStackLayout.Children.Clear();
        }

        var locationComponents = LocationComponentRepository.FindBySl(slNumber);
        Plans = LocationComponentRepository.FindPlansBySl(slNumber);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Only components with Parent_Id 0 are roots, so a component whose parent Id matches
            // no component is never shown.
            addComponents(locationComponents.FindAll(x => x.Parent_Id == 0), locationComponents, Plans, 0, null);
        });
    }

    /// <summary>
    /// Depth first: each component's row is followed by all its descendants, then by its own plan
    /// rows. As a result, a plan appears after its component's whole subtree. dept sets the indent
    /// at 15 units per level, so level 2 gets a left margin of 30.
    /// </summary>
    void addComponents(List<LocationComponent> componentsToAdd, List<LocationComponent> allAvailableComponents, List<Plan> allPlans, int dept, LocationComponent parentComponent)
    {
        foreach (var component in componentsToAdd)
        {
            // Root rows start at height 20 and child rows at 0, so at first only the top level is
            // visible.
            var taggedLabel = new Controls.TaggedLabel()
            {
                TagName = "LocationComponent",
                TagObject = component,
                Margin = new Thickness(dept * 15, 0, 0, 4),
                Parent_Id = parentComponent?.Id ?? 0,
                HeightRequest = (parentComponent?.Id ?? 0) == 0 ? 20 : 0,
                FontSize = 16,
                Text = component.Name
            };

            if (dept == 0)
            {
                taggedLabel.FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold;
            }

            labelsStackLayout.Children.Add(taggedLabel);

            // With more than ten plans the tree starts collapsed, and each component row toggles
            // its own children when tapped. The lambda reads the row's State anew on every tap.
            if (allPlans.Count > 10)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (object sender, TappedEventArgs e) => openCloseTree(taggedLabel, component, taggedLabel.State == ItemState.Open ? ItemState.Close : ItemState.Open);

                taggedLabel.GestureRecognizers.Add(tapGestureRecognizer);
            }

            addComponents(allAvailableComponents.FindAll(x => x.Parent_Id == component.Id), allAvailableComponents, allPlans, dept + 1, component);

            foreach (var plan in allPlans.FindAll(x => x.LocationComponent_Id == component.Id))
            {
                // Plan rows start hidden and sit one level deeper than their component. Their
                // Parent_Id is the component's Id, which is how openCloseTree finds them.
                var taggedplanLabel = new Controls.TaggedLabel()
                {
                    TagName = "plan",
                    TagObject = plan,
                    HeightRequest = 0,
                    Margin = new Thickness((dept + 1) * 15, 0, 0, 3),
                    FontSize = 16,
                    Text = plan.Name,
                    TextColor = Color.FromRgb(255, 0, 0),
                    Parent_Id = component.Id
                };

                // This is the shared field recognizer, not the toggle recognizer from the block
                // above, so tapping a plan raises TaggedLabelPressed.
                taggedplanLabel.GestureRecognizers.Add(tapGestureRecognizer);

                labelsStackLayout.Children.Add(taggedplanLabel);
            }

            // With ten or fewer plans, each component opens itself after its subtree is built. Its
            // children have not been laid out yet, so their Height is 0 and they get height 20,
            // leaving the whole tree expanded.
            if (allPlans.Count <= 10)
            {
                openCloseTree(taggedLabel, component, ItemState.Open, true);
            }
        }
    }

    /// <summary>
    /// Shows or hides the child rows of a component, closing deeper levels too; plan rows follow
    /// the state, while component rows are hidden on close and otherwise flip between heights 0
    /// and 20 based on their current height.
    /// </summary>
    void openCloseTree(Controls.TaggedLabel label, LocationComponent component, ItemState state, bool force = false)
    {
        label.State = state;

        // Only component rows whose Parent_Id equals this component's Id are touched, so each call
        // moves one level down.
        foreach (Controls.TaggedLabel tLabel in labelsStackLayout.Children.Where(x => x is Controls.TaggedLabel && ((x as Controls.TaggedLabel).TagObject is LocationComponent) && (x as Controls.TaggedLabel).Parent_Id == component.Id))
        {
            // Otherwise this depends on the measured Height, so a row not yet laid out counts as
            // hidden and is set to 20.
            tLabel.HeightRequest = state == ItemState.Close ? 0 : (tLabel.Height == 0 ? 20 : 0);

            // On Close the recursion runs for every child, so all deeper levels are closed too.
            if (state == ItemState.Close)
            {
                tLabel.State = state;
                openCloseTree(tLabel, tLabel.TagObject as LocationComponent, state);
            }
        }
        // Plan rows just follow the requested state: 20 on Open, 0 on Close.
        foreach (Controls.TaggedLabel tLabel in labelsStackLayout.Children.Where(x => x is Controls.TaggedLabel && (x as Controls.TaggedLabel).TagObject is Plan && (x as Controls.TaggedLabel).Parent_Id == component.Id))
        {
            tLabel.HeightRequest = state == ItemState.Open ? 20 : 0;
            tLabel.State = state;
        }
    }
}

/// <summary>
/// Payload of TaggedLabelPressed: Key holds the row's TagName ("plan" for plan rows) and Obj the
/// Plan behind it.
/// </summary>
public class TaggedLabelPressedEventArgs
{
    public string Key { get; set; }

    public object Obj { get; set; }

    public double ScrollTo { get; set; }
}
