/*
 * Renders a transit definition as a read-only list of AlbelioInput rows inside inputList.
 * Assigning the Transit property stores the value in its bindable property and then builds the
 * rows at once. First come fixed rows for code, reference, floor, room and construction data, then
 * optional rows driven by the extra-field logbooks of the transit's location, then a closing
 * comment row. OnAppearing does nothing, so the rows exist only after Transit is assigned through
 * its setter.
 */
using AlbelioTranslations;
using Albelio.Solrimex.Mobile.Controls;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;

namespace Albelio.Solrimex.Mobile.Views.Transits;

public partial class TransitEditTabView : ContentView, IAlbelioTabPage
{
    public TransitDefViewModel Transit
    {
        get { return (TransitDefViewModel)GetValue(TransitProperty); }
        set
        {
            // The rows are built here rather than in a property-changed callback, so they are
            // built only when this CLR setter is called; a binding that writes TransitProperty
            // through SetValue skips this code.
            SetValue(TransitProperty, value);
            // Every row is created with InputIsEnabled false, so values are shown but cannot be
            // edited. Rows are appended in the order they are created, which fixes their order on
            // screen.
            var inputCode = new AlbelioInput()
            {
                QuestionTitle = AppResources.QRCode,
                QuestionValue = value.Transit.Code,
                InputIsEnabled = false,
                Edited = (obj) =>
                {

                },
            };
            inputList.Children.Add(inputCode);
            var inputRef = new AlbelioInput()
            {
                QuestionTitle = AppResources.TransitNumbers,
                QuestionValue = value.Transit.Reference,
                InputIsEnabled = false,
                Edited = (obj) =>
                {

                },
            };

            inputList.Children.Add(inputRef);

            var inputLevel = new AlbelioInput()
            {
                QuestionTitle = AppResources.Floor,
                QuestionValue = value.Transit.Floor,
                InputIsEnabled = false,
                Edited = (obj) =>
                {

                },
            };
            inputList.Children.Add(inputLevel);

            var inputRoom = new AlbelioInput()
            {
                QuestionTitle = AppResources.Room,
                QuestionValue = value.Transit.Room,
                InputIsEnabled = false,
                Edited = (obj) =>
                {

                },
            };
            inputList.Children.Add(inputRoom);

            var inputFireFactor = new AlbelioInput()
            {
                QuestionTitle = AppResources.FireRetardancy,
                InputIsEnabled = false,
                QuestionValue = value.Transit.Fire_Retardancy_Factor
            };

            inputList.Children.Add(inputFireFactor);

            var inputConstructionCategory = new AlbelioInput()
            {
                QuestionTitle = AppResources.ConstructionCategory,
                InputIsEnabled = false,
                QuestionValue = value.Transit.Construction_Category
            };

            inputList.Children.Add(inputConstructionCategory);

            var inputConstruction = new AlbelioInput()
            {
                QuestionTitle = AppResources.Construction,
                InputIsEnabled = false,
                QuestionValue = value.Transit.Construction
            };

            inputList.Children.Add(inputConstruction);


            // Extra-field definitions are looked up by the transit's Location_code; a null or
            // empty result leaves only the fixed rows plus the comment row.
            var extraFieldsLogbooks = ExtraFieldsLogbookRepository.FindBySo(value.Transit.Location_code);

            if (extraFieldsLogbooks != null && extraFieldsLogbooks.Count > 0)
            {
                // Type is matched as a substring and only the first match in list order is used.
                // The row takes its caption from the logbook entry and its value from
                // Transit.Indication.
                var indication = extraFieldsLogbooks.FindAll(x => x.Type.Contains("INDICATIE")).FirstOrDefault();

                if (indication != null)
                {
                    var inputIndication = new AlbelioInput()
                    {
                        QuestionTitle = indication.Caption,
                        QuestionValue = value.Transit.Indication,
                        InputIsEnabled = false,
                    };

                    inputList.Children.Add(inputIndication);
                }

                // Because Contains is a substring test, a Type such as "EXTRA12" also passes this
                // check; if that entry comes before an "EXTRA1" entry, its caption is the one
                // shown for Extra1.
                var extra1 = extraFieldsLogbooks.FindAll(x => x.Type.Contains("EXTRA1")).FirstOrDefault();

                if (extra1 != null)
                {
                    var input = new AlbelioInput()
                    {
                        QuestionTitle = extra1.Caption,
                        QuestionValue = value.Transit.Extra1,
                        InputIsEnabled = false,
                    };
                    inputList.Children.Add(input);
                }

                var extra2 = extraFieldsLogbooks.FindAll(x => x.Type.Contains("EXTRA2")).FirstOrDefault();

                if (extra2 != null)
                {
                    var input = new AlbelioInput()
                    {
                        QuestionTitle = extra2.Caption,
                        QuestionValue = value.Transit.Extra2,
                        InputIsEnabled = false,
                    };
                    inputList.Children.Add(input);
                }
            }


            // The comment row is added after any extra-field rows, so it always ends the list.
            var inputComment = new AlbelioInput()
            {
                QuestionTitle = AppResources.Comment,
                QuestionValue = value.Transit.Comment,
                InputIsEnabled = false,
                Edited = (obj) =>
                {

                },
            };

            inputList.Children.Add(inputComment);

        }
    }

    public static readonly BindableProperty TransitProperty =
BindableProperty.Create(propertyName: "Transit",
  returnType: typeof(TransitDefViewModel),
  declaringType: typeof(TransitEditTabView),
  defaultValue: new TransitDefViewModel(), defaultBindingMode: BindingMode.TwoWay);
    public TransitEditTabView()
    {
        // BindingContext is set to the view itself before InitializeComponent, so bindings
        // declared in the XAML resolve against this view's own properties.
        BindingContext = this;
        InitializeComponent();
    }


    /// <summary>
    /// Nothing is prepared on appearance, because all rows are built when Transit is assigned.
    /// </summary>
    public void OnAppearing()
    {

    }
}
