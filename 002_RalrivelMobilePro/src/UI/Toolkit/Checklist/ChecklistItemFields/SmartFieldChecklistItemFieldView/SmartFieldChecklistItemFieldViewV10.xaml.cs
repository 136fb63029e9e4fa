/*
 * Shows a checklist field whose answer is chosen from its child smart-answer items. It keeps two
 * parallel lists, the child item IDs and their answer strings, and exposes the strings through a
 * two-way bindable property. Base add and remove calls are extended to keep both lists in step and
 * to refresh the displayed value from the record's "Value" field. Clearing and value changes go to
 * the parent page view, each inside a StartUIEvent/EndUIEvent pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SmartFieldChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartFieldChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        /// <summary>
        /// Holds child item IDs in the same order as SmartAnswerValues, so index i in one list
        /// matches index i in the other. RemoveChildChecklistItem relies on this pairing.
        /// </summary>
        private List<string> mlstSmartAnswerIDs = new List<string>();
        private ObservableCollection<string> mlstSmartAnswerValues = new ObservableCollection<string>();
        /// <summary>
        /// The default value is null, so SmartAnswerValues stays null until Initialize assigns the
        /// backing collection.
        /// </summary>
        public static readonly BindableProperty SmartAnswerValuesProperty = BindableProperty.Create(nameof(SmartAnswerValues), typeof(ObservableCollection<string>), typeof(SmartFieldChecklistItemFieldViewV10), null, BindingMode.TwoWay);
        
        public SmartFieldChecklistItemFieldViewV10()
        {            
            InitializeComponent();
        }

        public override void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10, DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10, pdicDynamicChecklistItemV10, null);

            // Later adds and removes change this same collection, so anything bound to the
            // property sees each change through ObservableCollection notifications.
            SmartAnswerValues = mlstSmartAnswerValues;
        }

        protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            base.OnXxamEntryField_Focused(sender, e);
        }

        public override void AddChildChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            base.AddChildChecklistItem(pxamChecklistItemFieldViewV10);

            if (pxamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.SmartAnswer)
            {
                // A smart answer reponse component was added
                mlstSmartAnswerIDs.Add(pxamChecklistItemFieldViewV10.ItemID);
                // Reads the child's "SmartAnswer" column. For example, adding children A then B
                // gives IDs [A, B] and values [a, b].
                SmartAnswerValues.Add(pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SmartAnswer"].ValueString);

                // The displayed value is reread from this field's own "Value" column, not from the
                // child.
                DisplayValueString = mdicDynamicChecklistItemV10["Value"].ValueString;
            }
        }

        public override void RemoveChildChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            base.RemoveChildChecklistItem(pxamChecklistItemFieldViewV10);

            if (pxamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.SmartAnswer)
            {
                // A smart answer response component was removed
                var i = mlstSmartAnswerIDs.IndexOf(pxamChecklistItemFieldViewV10.ItemID);
                // IndexOf returns -1 for an ID that is not tracked, such as a non-smart child or
                // one already removed. In that case both lists are left unchanged.
                if (i > -1)
                {
                    mlstSmartAnswerIDs.RemoveAt(i);
                    // Removing at the same index keeps the lists paired. Removing B from [A, B]
                    // leaves IDs [A] and values [a].
                    SmartAnswerValues.RemoveAt(i);
                }

                DisplayValueString = mdicDynamicChecklistItemV10["Value"].ValueString;
            }
        }

        protected override async void OnXxamClearResponseLabel_Tapped()
        {
            // If StartUIEvent returns false, the tap is ignored. Otherwise the finally block
            // always calls EndUIEvent.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The base clear runs only when the parent view reports that it cleared the
                    // smart field value.
                    if (await mxamParentChecklistPageViewV10.ClearSmartFieldValue(this))
                    {
                        base.OnXxamClearResponseLabel_Tapped();
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only logged. A failed selection in OnValueChanged shows an
                    // error dialogue instead.
                    ErrorLogger.LogError(ErrorSeverity.Error, "Failed to clear Smart Field.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        
        public override async void OnValueChanged(ChecklistItemPropertyChangedEvent e)
        {
            // The parent is called only when the stored value differs from the displayed one.
            // base.OnValueChanged below runs in every case.
            if ((ValueString != DisplayValueString) && MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Select the Smart Answer
                    await mxamParentChecklistPageViewV10.SetSmartAnswerSelected(this, DisplayValueString);         

                    // After the parent selects the answer, the displayed value is set to
                    // ValueString, and that value is passed on to the base handler through
                    // e.NewValue.
                    if (DisplayValueString != ValueString)
                    {
                        DisplayValueString = ValueString;               
                    }

                    e.NewValue = DisplayValueString;
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to select Smart Answer.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }

            base.OnValueChanged(e);
        }

        public ObservableCollection<string> SmartAnswerValues
        {
            // This cast reads the value stored in the bindable property, which is the collection
            // that Initialize assigned.
            get { return (ObservableCollection<string>)GetValue(SmartAnswerValuesProperty); }
            set { SetValue(SmartAnswerValuesProperty, value); }
        }

        private void SelectedAnswer_Changed(object sender, EventArgs e)
        {
        }
    }
}
