using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Pages.Workspace;

/// <summary>
/// Represents the view model for a workspace app.
/// </summary>
public class WorkSpaceAppViewModel
{
    /// <summary>
    /// Gets or sets the image source for the workspace app.
    /// </summary>
    /// <value>
    /// The image source.
    /// </value>
    public string ImageSource { get; set; }
    /// <summary>
    /// Gets or sets the environment for the workspace app.
    /// </summary>
    /// <value>
    /// The environment.
    /// </value>
    public AppEnvironment Environment { get; set; }
    /// <summary>
    /// Gets or sets the title of the workspace app.
    /// </summary>
    /// <value>
    /// The title of the workspace app.
    /// </value>
    public string Title { get; set; }
}
