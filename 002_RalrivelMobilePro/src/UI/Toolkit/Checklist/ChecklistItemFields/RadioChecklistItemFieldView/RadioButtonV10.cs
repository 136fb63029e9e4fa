using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView
{
    /// <summary>
    /// One answer of a RadioButtonControlGroupV10. A click reports the button's Text through
    /// RadioButton_Clicked; the group decides which button is selected.
    /// </summary>
    public class RadioButtonV10 : Button
    {
        #region Events
        public event EventHandler<string> RadioButton_Clicked;
        #endregion

        #region Properties
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create("IsSelected", typeof(bool), typeof(RadioButtonV10), false, BindingMode.OneWay, propertyChanged: OnIsSelectedPropertyChanged);

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        #endregion

        #region Constructors
        public RadioButtonV10()
        {
            Margin = new Thickness(0, 0, 6, 6);
            // Needed in the constructor because the property-changed callback does not fire for
            // the default value false, so nothing else would colour an unselected button.
            ApplySelectedColors();
            // The event carries only the Text, and clicking never changes IsSelected here, so a
            // button stays unselected until the group sets IsSelected.
            Clicked += (sender, e) => RadioButton_Clicked?.Invoke(this, Text);
        }
        #endregion

        private static void OnIsSelectedPropertyChanged(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            ((RadioButtonV10)pxamBindableObject).ApplySelectedColors();
        }

        /// <summary>
        /// A selected answer is drawn in the primary colour, the others plain.
        /// </summary>
        private void ApplySelectedColors()
        {
            object objPrimaryColor = null;
            // Falls back to Color.Accent when there is no current Application, no PrimaryColor
            // resource, or a resource that is not a Color.
            Application.Current?.Resources.TryGetValue("PrimaryColor", out objPrimaryColor);
            Color clrSelected = objPrimaryColor is Color ? (Color)objPrimaryColor : Color.Accent;

            BackgroundColor = IsSelected ? clrSelected : Color.Transparent;
            TextColor = IsSelected ? Color.White : clrSelected;
            BorderColor = clrSelected;
            BorderWidth = 1;
        }
    }
}
