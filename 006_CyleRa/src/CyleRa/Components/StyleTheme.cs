/*
 * Builds a ResourceDictionary of implicit styles that theme the controls that use it. The styles
 * chain through BasedOn from a transparent VisualElement base, and most colours are
 * DynamicResource keys. The palette can therefore change at runtime by replacing those resources,
 * while font sizes and text-entry flags stay fixed. Creating the dictionary is enough, because the
 * constructor creates every style and adds each one at the end.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyleRa.Components
{
    public class StyleTheme : ResourceDictionary
    {
        public StyleTheme()
        {
            // Root of every chain: any VisualElement without a closer style, such as a Switch,
            // gets a transparent background, because ApplyToDerivedTypes lets this style match
            // subclasses.
            Style vBase = new Style(typeof(VisualElement))
            {
                ApplyToDerivedTypes = true,
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent } }
            };
            
            // Overrides the base background with the PageBackgroundColor resource, so pages are
            // painted while the views on them stay transparent and let that colour show through.
            Style page = new Style(typeof(Page))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("PageBackgroundColor") } }
            };

            // Inherits the page background and colours the tab bar. Selected and unselected tabs
            // share NavigationBarTextColor, so colour does not show which tab is selected.
            Style tabbedPage = new Style(typeof(TabbedPage))
            {
                ApplyToDerivedTypes = true,
                BasedOn = page,
                Setters =
                {
                    new Setter { Property = TabbedPage.BarTextColorProperty, Value = new DynamicResource("NavigationBarTextColor") },
                    new Setter { Property = TabbedPage.SelectedTabColorProperty, Value = new DynamicResource("NavigationBarTextColor") },
                    new Setter { Property = TabbedPage.UnselectedTabColorProperty, Value = new DynamicResource("NavigationBarTextColor") },
                    new Setter { Property = TabbedPage.BarBackgroundColorProperty, Value = new DynamicResource("NavigationBarColor") }
                }
            };


            // Uses the same bar keys as the tabbed page, so navigation bars and tab bars look the
            // same.
            Style navigationStyle = new Style(typeof(NavigationPage))
            {
                ApplyToDerivedTypes = true,
                BasedOn = page,
                Setters =
                {
                    new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = new DynamicResource("NavigationBarColor") },
                    new Setter { Property = NavigationPage.BarTextColorProperty, Value = new DynamicResource("NavigationBarTextColor") }
                }
            };

            // Frames replace the transparent base with CardBackgroundColor, so they stand out from
            // the page as cards.
            Style frameStyle = new Style(typeof(Frame))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("CardBackgroundColor") }
                }
            };

            Style checkboxStyle = new Style(typeof(CheckBox))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = CheckBox.ColorProperty, Value = new DynamicResource("PrimaryTextColor") }
                }
            };

            // Picker titles share PlaceholderColor with input placeholders, so an empty picker
            // looks like an empty text field.
            Style pickerStyle = new Style(typeof(Picker))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = Picker.TextColorProperty, Value = new DynamicResource("PrimaryTextColor") },
                    new Setter { Property = Picker.TitleColorProperty, Value = new DynamicResource("PlaceholderColor") },
                    new Setter { Property = Picker.FontSizeProperty, Value = 14d }
                }
            };

            Style dateStyle = new Style(typeof(DatePicker))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = DatePicker.TextColorProperty, Value = new DynamicResource("PrimaryTextColor") },
                    new Setter { Property = DatePicker.FontSizeProperty, Value = 14d }
                }
            };

            // Shared parent of entryStyle and editorStyle. An Entry, for example, gets its colours
            // here, its font size and spell-check and prediction flags from entryStyle, and its
            // transparent background from vBase.
            Style inputStyle = new Style(typeof(InputView))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = InputView.TextColorProperty, Value = new DynamicResource("PrimaryTextColor") },
                    new Setter { Property = InputView.PlaceholderColorProperty, Value = new DynamicResource("PlaceholderColor") }
                }
            };

            // Turning off spell check and text prediction keeps the keyboard from altering typed
            // text.
            Style entryStyle = new Style(typeof(Entry))
            {
                ApplyToDerivedTypes = true,
                BasedOn = inputStyle,
                Setters =
                {
                    new Setter { Property = Entry.FontSizeProperty, Value = 14d },
                    new Setter { Property = InputView.IsSpellCheckEnabledProperty, Value = false },
                    new Setter { Property = Entry.IsTextPredictionEnabledProperty, Value = false }
                }
            };

            Style editorStyle = new Style(typeof(Editor))
            {
                ApplyToDerivedTypes = true,
                BasedOn = inputStyle,
                Setters =
                {
                    new Setter { Property = Editor.FontSizeProperty, Value = 14d },
                    new Setter { Property = InputView.IsSpellCheckEnabledProperty, Value = false },
                    new Setter { Property = Editor.IsTextPredictionEnabledProperty, Value = false }
                }
            };

            // Buttons are filled with PrimaryColor and use SecondaryTextColor for text, which is
            // the only place that key appears.
            Style buttonStyle = new Style(typeof(Button))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("PrimaryColor") },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("SecondaryTextColor") },
                    new Setter { Property = Button.FontSizeProperty, Value = 14d }
                }
            };

            // Undoes the filled button look: the background and border become transparent and the
            // text returns to PrimaryTextColor. The 14 font size still comes from buttonStyle.
            Style iconButtonStyle = new Style(typeof(IconButton))
            {
                ApplyToDerivedTypes = true,
                BasedOn = buttonStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Button.BorderColorProperty, Value = Color.Transparent },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("PrimaryTextColor") }
                }
            };

            // Default text look for labels. Views that set FontSize themselves, like the 10 and 14
            // sizes in ProgressoComponent, override it.
            Style labelStyle = new Style(typeof(Label))
            {
                ApplyToDerivedTypes = true,
                BasedOn = vBase,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("PrimaryTextColor") },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d }
                }
            };

            // Added without keys, each style becomes the implicit style for its TargetType.
            // Because BasedOn holds direct references, the order of these calls does not affect
            // inheritance.
            Add(vBase);
            Add(page);
            Add(tabbedPage);
            Add(navigationStyle);
            Add(frameStyle);
            Add(checkboxStyle);
            Add(pickerStyle);
            Add(dateStyle);
            Add(inputStyle);
            Add(entryStyle);
            Add(editorStyle);
            Add(buttonStyle);
            Add(iconButtonStyle);
            Add(labelStyle);
        }
    }
}
