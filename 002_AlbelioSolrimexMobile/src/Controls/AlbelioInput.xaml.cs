
/*
 * A reusable question field that shows a title and either a text entry or a picker, with its
 * title, value, enabled state, keyboard and picker choices held in bindable properties. Finishing
 * the entry, focusing it or changing the picker selection each report the current text or chosen
 * item through the Edited callback.
 */
namespace Albelio.Solrimex.Mobile.Controls;

public partial class AlbelioInput : ContentView
{
    public static readonly BindableProperty QuestionTitleLabelProperty = BindableProperty.Create(nameof(QuestionTitle), typeof(string), typeof(AlbelioInput), "Vraag?");
    public static readonly BindableProperty QuestionValueEntrylProperty = BindableProperty.Create(nameof(QuestionValue), typeof(string), typeof(AlbelioInput), "");
    public static readonly BindableProperty InputIsEnabledProperty = BindableProperty.Create(nameof(InputIsEnabled), typeof(bool), typeof(AlbelioInput), true);
    public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(AlbelioInput), Keyboard.Default);
    public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create(nameof(PickerItemSource), typeof(List<string>), typeof(AlbelioInput), new List<string>());
    /// <summary>
    /// A default of -1 means no item is selected, which matches the Picker convention.
    /// </summary>
    public static readonly BindableProperty PickerItemSourceSelectedProperty = BindableProperty.Create(nameof(PickerItemSourceSelected), typeof(int), typeof(AlbelioInput), -1);

    public AlbelioInput()
    {
        // This runs before InitializeComponent so bindings in the markup resolve against this
        // control's own properties rather than an inherited context.
        BindingContext = this;
        InitializeComponent();

        this.questionInput.Completed += (sender, e) =>
        {
            Edited?.Invoke(this.questionInput.Text);
        };

        // Edited also fires when the entry gains focus, so listeners receive the unchanged value
        // on entry as well as on completion.
        this.questionInput.Focused += (sender, e) =>
        {
            if (e.IsFocused)
            {
                Edited?.Invoke(this.questionInput.Text);
            }
        };
        
        this.picker.SelectedIndexChanged += (sender, e) =>
        {
            // If the selected index is -1, SelectedItem is null and Edited receives null.
            Edited?.Invoke(this.picker.SelectedItem?.ToString());
        };
    }

    public string QuestionTitle
    {
        get => (string)GetValue(QuestionTitleLabelProperty);
        set => SetValue(QuestionTitleLabelProperty, value);
    }
    
    public string QuestionValue
    {
        get => (string)GetValue(QuestionValueEntrylProperty);
        set => SetValue(QuestionValueEntrylProperty, value);
    }

    public bool InputIsEnabled
    {
        get => (bool)GetValue(InputIsEnabledProperty);
        set => SetValue(InputIsEnabledProperty, value);
    }

    public Keyboard Keyboard
    {
        get => (Keyboard)GetValue(KeyboardProperty);
        set => SetValue(KeyboardProperty, value);
    }
    public List<string> PickerItemSource
    {
        get => (List<string>)GetValue(PickerItemSourceProperty);
        // This setter only runs when the property is assigned in code; a binding or a direct
        // SetValue skips the switch from entry to picker.
        set
        {
            questionInput.IsVisible = false;
            picker.IsVisible = true;

            SetValue(PickerItemSourceProperty, value);
            // This preselects the existing answer: with items ["A","B"] and QuestionValue "B", the
            // index becomes 1, while an unlisted value gives -1.
            if (value != null && string.IsNullOrWhiteSpace(QuestionValue) == false)
            {
                PickerItemSourceSelected = value.IndexOf(QuestionValue);
            }
        }
    }
    public int PickerItemSourceSelected
    {
        get => (int)GetValue(PickerItemSourceSelectedProperty);
        set => SetValue(PickerItemSourceSelectedProperty, value);
    }

    /// <summary>
    /// This is a single delegate rather than an event, so assigning it replaces any earlier
    /// handler.
    /// </summary>
    public Action<string> Edited { get; set; }
}
