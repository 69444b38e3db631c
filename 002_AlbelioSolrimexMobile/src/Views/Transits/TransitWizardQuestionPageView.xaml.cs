/*
 * Presents one wizard question and collects the answer as free text, a picker choice, or a tapped
 * option, acting as a page in a paginated flow. The view is its own binding context, so the XAML
 * binds to the bindable properties declared here. Text and picker changes are passed to the host
 * through the Edited and PickerChanged callbacks. Picking an option or an option button fills the
 * text entry and raises toNextPage. The host calls OnAppearing when the page shows and
 * IsValidForNextPage before advancing.
 */
using Albelio.Solrimex.Mobile.Common;
using Albelio.Solrimex.Mobile.Controls;
using System.Collections.Generic;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitWizardQuestionPageView : ContentView, IAlbelioPaginationPage
{
    public Action UpdateOnAppearing;
    public event EventHandler toNextPage;
    public event EventHandler OnValidatingToNextPage;
    /// <summary>
    /// Cleared at the end of every OnAppearing, even when the picker-focus branch ran, so the text
    /// sync and UpdateOnAppearing happen at most once and only if the first appearance skips that
    /// branch.
    /// </summary>
    private bool isFirstTime = true;

    /// <summary>
    /// Defaults to 200 unless the host assigns another length.
    /// </summary>
    public static readonly BindableProperty MaxAnswerLengthProperty = BindableProperty.Create(nameof(MaxAnswerLength), typeof(int), typeof(TransitWizardQuestionPageView), 200);
    public static readonly BindableProperty QuestionTitleLabelProperty = BindableProperty.Create(nameof(QuestionTitle), typeof(string), typeof(TransitWizardQuestionPageView), AlbelioTranslations.AppResources.Question);
    public static readonly BindableProperty QuestionDescriptionLabelProperty = BindableProperty.Create(nameof(QuestionDescription), typeof(string), typeof(TransitWizardQuestionPageView), AlbelioTranslations.AppResources.General);
    public static readonly BindableProperty QuestionInputLabelProperty = BindableProperty.Create(nameof(QuestionInput), typeof(string), typeof(TransitWizardQuestionPageView), "");
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(TransitWizardQuestionPageView), "");
    /// <summary>
    /// The default is an empty list, so OnAppearing and IsValidForNextPage treat the page as a text
    /// question until a non-empty list is assigned.
    /// </summary>
    public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create(nameof(PickerItemSource), typeof(List<object>), typeof(TransitWizardQuestionPageView), new List<object>());
    public static readonly BindableProperty PickerItemSourceSelectedProperty = BindableProperty.Create(nameof(PickerItemSourceSelected), typeof(object), typeof(TransitWizardQuestionPageView), null);
    public static readonly BindableProperty HelpButtonVisibleProperty = BindableProperty.Create(nameof(HelpButtonVisible), typeof(bool), typeof(TransitWizardQuestionPageView), false);

    public TransitWizardQuestionPageView()
    {
        InitializeComponent();
        // Bindings in the XAML resolve against this view's own properties rather than an external
        // view model.
        BindingContext = this;
        // Required defaults to true, so a host must set it to false after construction to make the
        // question optional.
        Required = true;
        // This is one of two SelectedIndexChanged handlers. Both run, so each new selection
        // reaches PickerChanged as the item and Edited as its string. A null item, as when no
        // index is selected, is skipped.
        picker.SelectedIndexChanged += (sender, e) =>
        {
            if (picker.SelectedItem != null && PickerChanged != null)
            {
                PickerChanged(picker.SelectedItem);
            }
        };
        questionInput.Completed += (sender, e) =>
         {
             if (Edited != null)
             {
                 Edited(questionInput.Text);
             }
         };
        // Reporting the text on focus lets the host see a prefilled answer even if the user never
        // types.
        questionInput.Focused += (sender, e) =>
        {
            if (e.IsFocused && Edited != null)
            {
                Edited(questionInput.Text);
            }
        };
        // Entry raises TextChanged for programmatic changes too, so text set in OnAppearing or by
        // an option also reaches Edited.
        questionInput.TextChanged += (sender, e) =>
        {
            if (Edited != null)
            {
                Edited(questionInput.Text);
            }
        };
        picker.SelectedIndexChanged += (sender, e) =>
        {
            if (Edited != null && picker.SelectedItem != null)
            {
                Edited(picker.SelectedItem.ToString());
            }
        };
    }

    public bool Required { get; set; }
    public Action<string> Edited { get; set; }
    public bool ShowPrefllinOption { get; set; }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool IsValidForPrefPage()
    {
        return true;
    }

    public int MaxAnswerLength
    {
        get { return (int)GetValue(MaxAnswerLengthProperty); }
        set { SetValue(MaxAnswerLengthProperty, value); }
    }

    public string QuestionTitle
    {
        get { return (string)GetValue(QuestionTitleLabelProperty); }
        set { SetValue(QuestionTitleLabelProperty, value); }
    }

    public string QuestionDescription
    {
        get { return (string)GetValue(QuestionDescriptionLabelProperty); }
        set { SetValue(QuestionDescriptionLabelProperty, value); }
    }

    public string QuestionInput
    {
        get { return (string)GetValue(QuestionInputLabelProperty); }
        set { SetValue(QuestionInputLabelProperty, value); }
    }

    public string Placeholder
    {
        get { return (string)GetValue(PlaceholderProperty); }
        set { SetValue(PlaceholderProperty, value); }
    }

    public List<object> PickerItemSource
    {
        get { return (List<object>)GetValue(PickerItemSourceProperty); }
        // Assigning through this setter switches the view into picker mode. A binding writes
        // PickerItemSourceProperty directly and skips this setter, leaving the visibility
        // unchanged.
        set
        {
            questionInput.IsVisible = false;
            picker.IsVisible = true;
            optionsListView.IsVisible = false;
            SetValue(PickerItemSourceProperty, value);
            // A SelectedPickerItem assigned before the list is copied into the bound selection
            // here, so set SelectedPickerItem first.
            if (value != null && SelectedPickerItem != null)
            {
                PickerItemSourceSelected = SelectedPickerItem;
            }

        }
    }

    public object PickerItemSourceSelected
    {
        get { return GetValue(PickerItemSourceSelectedProperty); }
        set
        {
            // A null value is ignored, so this property cannot clear an existing selection.
            if (value != null)
            {
                SetValue(PickerItemSourceSelectedProperty, value);
            }
        }
    }

    public object SelectedPickerItem { get; set; }

    public List<string> Options
    {
        set
        {
            optionsListView.IsVisible = true;
            optionsListView.ItemsSource = value;
            // A tapped entry becomes the text answer, which also reaches Edited through
            // TextChanged, and then the host is asked to move on.
            optionsListView.ItemSelected += (sender, e) =>
             {
                 questionInput.Text = e.SelectedItem.ToString();
                 if (toNextPage != null)
                 {
                     toNextPage(this, new EventArgs());
                 }
             };
        }
    }

    public void SetKeyboard(Keyboard keyboard)
    {
        questionInput.Keyboard = keyboard;
    }

    /// <summary>
    /// Treats the pressed button's caption as the answer, in the same way as a tapped list option.
    /// </summary>
    private void handleOptionButton(object sender, EventArgs e)
    {
        questionInput.Text = ((Button)sender).Text;
        if (toNextPage != null)
        {
            toNextPage(this, new EventArgs());
        }
    }

    public void OnAppearing()
    {
        if (!Required)
        {
            questionGroup.Text = AlbelioTranslations.AppResources.NotRequiredField;
        }
        // Opens the picker when there are items, nothing is selected, and it isn't already
        // focused. The work runs off the UI thread so iOS can wait 250 ms first, then Focus is
        // marshalled back to the main thread.
        if (PickerItemSource != null && PickerItemSource.Count > 0 && PickerItemSourceSelected == null && !picker.IsFocused)
        {
            Task.Run(async () =>
            {
                if (Device.RuntimePlatform == Device.iOS)//its a workaround, but otherwise the keyboard doesnt".appear"
                {
                    await Task.Delay(250);
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    picker.Focus();
                });
            });
        }
        else if (isFirstTime)
        {
            // Writing the entry only when it differs avoids an extra TextChanged and Edited.
            if (QuestionInput != questionInput.Text)
            {
                questionInput.Text = QuestionInput;
            }
            if (UpdateOnAppearing != null)
            {
                UpdateOnAppearing();
            }
            // In prefill mode an existing selection is sent to PickerChanged again and the picker
            // is refocused.
            if (ShowPrefllinOption)
            {
                if (SelectedPickerItem != null)
                {
                    if (picker.SelectedItem != null && PickerChanged != null)
                    {
                        PickerChanged(picker.SelectedItem);
                    }
                    Task.Run(async () =>
                    {
                        if (Device.RuntimePlatform == Device.iOS)//its a workaround, but otherwise the keyboard doesnt".appear"
                        {
                            await Task.Delay(250);
                        }
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            picker.Focus();
                        });
                    });
                }
            }
        }
        isFirstTime = false;
    }

    public bool IsValidForNextPage()
    {
        // Unfocusing first closes the keyboard before the answer is checked.
        questionInput.Unfocus();
        if (Required)
        {
            // In picker mode the page is valid only with a selected item. OnValidatingToNextPage
            // is raised only on success.
            if (PickerItemSource != null && PickerItemSource.Count > 0)
            {
                if (picker.SelectedIndex > -1 && picker.SelectedItem != null)
                {
                    if (OnValidatingToNextPage != null)
                    {
                        OnValidatingToNextPage(this, new EventArgs());
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (PickerItemSource == null || PickerItemSource.Count == 0)
            {
                // In text mode the final text is sent to Edited before the check. For example, "
                // " is sent but returns false, while "a" returns true.
                if (Edited != null)
                {
                    Edited(questionInput.Text);
                }
                return !string.IsNullOrWhiteSpace(questionInput.Text);
            }
            return true;
        }
        else
        {
            // An optional question always passes and notifies nobody.
            return true;
        }
    }

    public Action<object> PickerChanged { get; set; }
    public Action HelpClicked { get; set; }

    public bool HelpButtonVisible
    {
        get { return (bool)GetValue(HelpButtonVisibleProperty); }
        set { SetValue(HelpButtonVisibleProperty, value); }
    }

    /// <summary>
    /// Forwards the help button press to HelpClicked when one is set.
    /// </summary>
    private void Handle_Clicked(object sender, EventArgs e)
    {
        if (HelpClicked != null)
        {
            HelpClicked();
        }
    }
}
