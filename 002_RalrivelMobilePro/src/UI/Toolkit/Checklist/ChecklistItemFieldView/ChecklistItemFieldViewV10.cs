using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using Xamarin.Forms;

using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView
{
    /// <summary>
    /// One checklist item. The instance the checklist page creates and initializes holds the item
    /// (its ChecklistItem record, parent, children, step number); the page view shows it through a
    /// data template, whose view gets the item as BindingContext. That templated view mirrors the
    /// item's bindable properties and sends its commands to the item, so XAML may bind either to
    /// the item or to the templated view itself.
    /// </summary>
    public class ChecklistItemFieldViewV10 : ContentView
    {
        #region Variables

        /// <summary>
        /// Null until Initialize runs or a binding context hands one over. The value, notes and
        /// flag accessors read from it.
        /// </summary>
        public DynamicTableRecordV10 mdicDynamicChecklistItemV10;
        public ChecklistPageV10 mxamChecklistPageV10;
        public ChecklistPageViewV10 mxamParentChecklistPageViewV10;
        /// <summary>
        /// Stays Undefined until Initialize reads the record's AnswerFormat.
        /// </summary>
        public ChecklistItemAnswerFormatType menumChecklistItemAnswerFormatType = ChecklistItemAnswerFormatType.Undefined;

        /// <summary>
        /// While set, the item shows that a repeat waits for confirmation.
        /// </summary>
        public bool mblnRepeatConfirmationActive;

        /// <summary>
        /// Set only through ParentChecklistItemFieldViewV10, so that StepNumber is recomputed.
        /// </summary>
        private ChecklistItemFieldViewV10 mxamParentChecklistItemFieldViewV10;

        #endregion

        #region Events

        /// <summary>
        /// Raised for every edit of the item's value or notes; the checklist page stores it.
        /// </summary>
        public event EventHandler<ChecklistItemPropertyChangedEvent> ChecklistItemValueChangedEvent;

        #endregion

        #region Constructors

        public ChecklistItemFieldViewV10()
        {
            // Each command resolves BoundChecklistItemFieldViewV10 when it runs, not here. A tap
            // on a templated view therefore acts on the item it shows.
            XxamStackLayoutTappedCommand = new Command(() => BoundChecklistItemFieldViewV10.OnXxamStackLayout_Tapped());
            XxamNotesImageButtonCommand = new Command(() => BoundChecklistItemFieldViewV10.OnXxamNotesImageButton_Clicked());
            XxamHelpImageButtonCommand = new Command(() => BoundChecklistItemFieldViewV10.OnXxamHelpImageButton_Clicked());
            XxamClearResponseLabelCommmand = new Command(() => BoundChecklistItemFieldViewV10.OnXxamClearResponseLabel_Tapped());
            XxamRepeatableButtonCommand = new Command(() => BoundChecklistItemFieldViewV10.OnXxamRepeatableButton_Clicked());
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Changes raise OnValueChanged unless FieldValueChangeEventIsDisabled is set. Null old and
        /// new values are reported as empty strings.
        /// </summary>
        public static readonly BindableProperty DisplayValueStringProperty = BindableProperty.Create(nameof(DisplayValueString), typeof(string), typeof(ChecklistItemFieldViewV10), null, BindingMode.TwoWay, propertyChanged: OnDisplayValueStringProperty_Changed);
        public static readonly BindableProperty HasValueProperty = BindableProperty.Create(nameof(HasValue), typeof(bool), typeof(ChecklistItemFieldViewV10), false, BindingMode.TwoWay);
        public static readonly BindableProperty StepNumberProperty = BindableProperty.Create(nameof(StepNumber), typeof(string), typeof(ChecklistItemFieldViewV10), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsRepeatableProperty = BindableProperty.Create(nameof(IsRepeatable), typeof(bool), typeof(ChecklistItemFieldViewV10), false, BindingMode.TwoWay);
        public static readonly BindableProperty RepeatLabelProperty = BindableProperty.Create(nameof(RepeatLabel), typeof(string), typeof(ChecklistItemFieldViewV10), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ChecklistItemFieldViewV10), false, BindingMode.TwoWay, propertyChanged: OnIsSelectedProperty_Changed);
        public static readonly BindableProperty NotesImageSourceProperty = BindableProperty.Create(nameof(NotesImageSource), typeof(ImageSource), typeof(ChecklistItemFieldViewV10), null, BindingMode.TwoWay);
        public static readonly BindableProperty FrameColorProperty = BindableProperty.Create(nameof(FrameColor), typeof(Color), typeof(ChecklistItemFieldViewV10), Color.Default, BindingMode.TwoWay);
        public static readonly BindableProperty FrameBorderColorProperty = BindableProperty.Create(nameof(FrameBorderColor), typeof(Color), typeof(ChecklistItemFieldViewV10), Color.Default, BindingMode.TwoWay);

        /// <summary>
        /// The value as shown and edited. An edit raises OnValueChanged unless
        /// FieldValueChangeEventIsDisabled is set.
        /// </summary>
        public virtual string DisplayValueString
        {
            get { return (string)GetValue(DisplayValueStringProperty); }
            set { SetValue(DisplayValueStringProperty, value); }
        }

        private static void OnDisplayValueStringProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = (ChecklistItemFieldViewV10)pxamBindableObject;

            // Templated views keep this flag set, so an edit there travels over the two-way
            // binding and is raised once, by the item.
            if (!xamChecklistItemFieldViewV10.FieldValueChangeEventIsDisabled)
            {
                xamChecklistItemFieldViewV10.OnValueChanged(new ChecklistItemPropertyChangedEvent()
                {
                    FieldType = EditableChecklistFieldType.Value,
                    NewValue = pobjNewValue ?? string.Empty,
                    OldValue = pobjOldValue ?? string.Empty
                });
            }
        }

        public virtual bool HasValue
        {
            get { return (bool)GetValue(HasValueProperty); }
            set { SetValue(HasValueProperty, value); }
        }

        /// <summary>
        /// The dotted step number: the parent's step number, a dot, and this item's own step
        /// (TierStepNumber), e.g. "2.1".
        /// </summary>
        public string StepNumber
        {
            get { return (string)GetValue(StepNumberProperty); }
            set { SetValue(StepNumberProperty, value); }
        }

        public bool IsRepeatable
        {
            get { return (bool)GetValue(IsRepeatableProperty); }
            set { SetValue(IsRepeatableProperty, value); }
        }

        public string RepeatLabel
        {
            get { return (string)GetValue(RepeatLabelProperty); }
            set { SetValue(RepeatLabelProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = (ChecklistItemFieldViewV10)pxamBindableObject;

            // GoToState does nothing when no state of that name is defined for the view.
            VisualStateManager.GoToState(xamChecklistItemFieldViewV10, (bool)pobjNewValue ? "Selected" : "Normal");
            xamChecklistItemFieldViewV10.RefreshFrameColors();
        }

        public ImageSource NotesImageSource
        {
            get { return (ImageSource)GetValue(NotesImageSourceProperty); }
            set { SetValue(NotesImageSourceProperty, value); }
        }

        public Color FrameColor
        {
            get { return (Color)GetValue(FrameColorProperty); }
            set { SetValue(FrameColorProperty, value); }
        }

        public Color FrameBorderColor
        {
            get { return (Color)GetValue(FrameBorderColorProperty); }
            set { SetValue(FrameBorderColorProperty, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// While set, changes of the shown value raise no OnValueChanged.
        /// </summary>
        public bool FieldValueChangeEventIsDisabled { get; set; }

        public ICommand XxamStackLayoutTappedCommand { get; set; }
        public ICommand XxamNotesImageButtonCommand { get; set; }
        public ICommand XxamHelpImageButtonCommand { get; set; }
        public ICommand XxamClearResponseLabelCommmand { get; set; }
        public ICommand XxamRepeatableButtonCommand { get; set; }

        /// <summary>
        /// The item this view stands for: the item it shows when it is a templated view, else itself.
        /// </summary>
        protected ChecklistItemFieldViewV10 BoundChecklistItemFieldViewV10
        {
            // A templated view has the item as its BindingContext; an item has none, so it
            // resolves to itself.
            get { return BindingContext as ChecklistItemFieldViewV10 ?? this; }
        }

        /// <summary>
        /// The stored value of the item (ChecklistItem.Value). Setting it also shows it, without
        /// raising OnValueChanged.
        /// </summary>
        public string ValueString
        {
            get { return mdicDynamicChecklistItemV10?["Value"].ValueString; }
            set
            {
                // Unlike the getter, the setter needs a record; it does not tolerate a null one.
                if (mdicDynamicChecklistItemV10["Value"].ValueString != value)
                {
                    mdicDynamicChecklistItemV10["Value"].ValueString = value;
                }

                // The caller's flag is saved and restored, so when Initialize has already set it,
                // it stays set.
                bool blnFieldValueChangeEventIsDisabled = FieldValueChangeEventIsDisabled;
                FieldValueChangeEventIsDisabled = true;
                DisplayValueString = value;
                FieldValueChangeEventIsDisabled = blnFieldValueChangeEventIsDisabled;

                // A value that is only whitespace counts as no value.
                HasValue = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// The item's notes (ChecklistItem.Notes); the notes button shows whether there are any.
        /// </summary>
        public string NotesValueString
        {
            get { return mdicDynamicChecklistItemV10?["Notes"].ValueString; }
            set
            {
                if (mdicDynamicChecklistItemV10["Notes"].ValueString != value)
                {
                    mdicDynamicChecklistItemV10["Notes"].ValueString = value;
                }
                NotesImageSource = string.IsNullOrWhiteSpace(value) ? "ic_note_add_48pt.png" : "ic_note_48pt.png";
            }
        }

        public bool IsCompleted
        {
            // Without a record, RecordInt gives 0, so this reads false.
            get { return RecordInt("IsCompleted") > 0; }
            set
            {
                if (IsCompleted != value)
                {
                    mdicDynamicChecklistItemV10["IsCompleted"].ValueInt = value ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Deleted items and items with any changed field are saved.
        /// </summary>
        public virtual bool IsModified
        {
            get
            {
                // With no record there is nothing to save. A deleted record is saved even if no
                // field changed.
                if (mdicDynamicChecklistItemV10 == null)
                {
                    return false;
                }
                if (mdicDynamicChecklistItemV10.mblnIsDeleted)
                {
                    return true;
                }
                foreach (DynamicTableFieldV10 fptDynamicTableFieldV10 in mdicDynamicChecklistItemV10.Values)
                {
                    if (fptDynamicTableFieldV10.IsModified())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Holds a value that differs from the one last received from the server, so it is still
        /// to be sent.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (mdicDynamicChecklistItemV10 != null)
                {
                    foreach (DynamicTableFieldV10 fptDynamicTableFieldV10 in mdicDynamicChecklistItemV10.Values)
                    {
                        if (fptDynamicTableFieldV10.IsDirty())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public string ItemID { get { return mdicDynamicChecklistItemV10?["ID"].ValueString; } }
        public string ChecklistPageID { get { return mdicDynamicChecklistItemV10?["ChecklistPageID"].ValueString; } }
        public string ParentChecklistItemID { get { return mdicDynamicChecklistItemV10?["ParentChecklistItemID"].ValueString; } }
        public string TaskDescription { get { return mdicDynamicChecklistItemV10?["TaskDescription"].ValueString; } }
        public string CategoryCode { get { return mdicDynamicChecklistItemV10?["CategoryCode"].ValueString; } }
        public bool HasCategoryCode { get { return !string.IsNullOrWhiteSpace(CategoryCode); } }
        public bool IsRequired { get { return RecordInt("IsRequired") > 0; } }
        public bool IsDeliverable { get { return RecordInt("IsDeliverable") > 0; } }
        public bool IsRejected { get { return RecordInt("IsRejected") > 0; } }

        public bool HasHelpContent
        {
            // Help exists when the help text is not blank or a help document index above 0 is set.
            get { return !string.IsNullOrWhiteSpace(mdicDynamicChecklistItemV10?["HelpText"].ValueString) || RecordInt("HelpDocumentIndex") > 0; }
        }

        /// <summary>
        /// This item's own step among its siblings (ChecklistItem.StepNumber).
        /// </summary>
        public int TierStepNumber { get { return RecordInt("StepNumber"); } }

        public ChecklistItemFieldViewV10 ParentChecklistItemFieldViewV10
        {
            get { return mxamParentChecklistItemFieldViewV10; }
            set
            {
                mxamParentChecklistItemFieldViewV10 = value;
                // Only this item's StepNumber is recomputed. Children keep their old prefix until
                // their own CalculateStepNumber runs.
                CalculateStepNumber();
            }
        }

        /// <summary>
        /// Adding or removing here does not set the child's parent or recompute any step number.
        /// </summary>
        public List<ChecklistItemFieldViewV10> ChildChecklistItems { get; } = new List<ChecklistItemFieldViewV10>();

        /// <summary>
        /// The page view the item is on; when none was given, the one its ChecklistPageID names.
        /// </summary>
        public ChecklistPageViewV10 ParentChecklistPageViewV10
        {
            get
            {
                // This lookup runs on every read while no page view was given, and yields null if
                // the page has no view for this ID.
                if (mxamParentChecklistPageViewV10 == null && mxamChecklistPageV10 != null && ChecklistPageID != null && mxamChecklistPageV10.mdicChecklistPageViewV10s.ContainsKey(ChecklistPageID))
                {
                    return mxamChecklistPageV10.mdicChecklistPageViewV10s[ChecklistPageID];
                }
                return mxamParentChecklistPageViewV10;
            }
        }

        /// <summary>
        /// Items under a smart answer are templates: they are copied under the question when that
        /// answer is chosen, and are not shown themselves.
        /// </summary>
        public bool IsTemplateItem
        {
            get
            {
                // Walks every ancestor, not only the parent. An item anywhere below a smart answer
                // counts as a template. The parent chain must not loop.
                for (ChecklistItemFieldViewV10 xamAncestor = ParentChecklistItemFieldViewV10; xamAncestor != null; xamAncestor = xamAncestor.ParentChecklistItemFieldViewV10)
                {
                    if (xamAncestor.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.SmartAnswer)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ItemVisible
        {
            get { return mdicDynamicChecklistItemV10 != null && !mdicDynamicChecklistItemV10.mblnIsDeleted && !IsTemplateItem; }
        }

        /// <summary>
        /// Radio answers of a page with only radio items are laid out in a row that wraps.
        /// </summary>
        public FlexDirection CompactViewRadioGroupFlexDirection
        {
            // Row plus wrap applies only in compact view; otherwise answers stack in a column
            // without wrapping.
            get { return ParentChecklistPageViewV10 != null && ParentChecklistPageViewV10.mblnIsCompactView ? FlexDirection.Row : FlexDirection.Column; }
        }

        public FlexWrap CompactViewRadioGroupWrap
        {
            get { return ParentChecklistPageViewV10 != null && ParentChecklistPageViewV10.mblnIsCompactView ? FlexWrap.Wrap : FlexWrap.NoWrap; }
        }

        #endregion

        #region Methods

        public virtual void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10, DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            mxamChecklistPageV10 = pxamChecklistPageV10;
            mxamParentChecklistPageViewV10 = pxamParentChecklistPageViewV10;
            mdicDynamicChecklistItemV10 = pdicDynamicChecklistItemV10;
            // Needs a record with an AnswerFormat field; the record is not checked for null here.
            menumChecklistItemAnswerFormatType = ChecklistItemStoreV10.GetChecklistItemAnswerFormatType(pdicDynamicChecklistItemV10["AnswerFormat"].ValueString);

            // Events stay off while stored values are pushed to the display, so loading an item
            // reports no edits.
            bool blnFieldValueChangeEventIsDisabled = FieldValueChangeEventIsDisabled;
            FieldValueChangeEventIsDisabled = true;

            // The self-assignment sends the stored value through the setter, which fills
            // DisplayValueString and HasValue. The same goes for the notes icon below.
            ValueString = ValueString;
            NotesValueString = NotesValueString;
            RepeatLabel = pdicDynamicChecklistItemV10["RepeatLabel"].ValueString;
            // No parent is set yet, so this gives the item's own step alone. Setting the parent
            // later recomputes it.
            CalculateStepNumber();
            CalculateIsRepeatable();
            RefreshFrameColors();

            FieldValueChangeEventIsDisabled = blnFieldValueChangeEventIsDisabled;
        }

        public void CalculateStepNumber()
        {
            // Example: parent "2" with TierStepNumber 1 gives "2.1", and its child with step 3
            // gives "2.1.3". With no parent it is just "1".
            StepNumber = (ParentChecklistItemFieldViewV10 != null ? ParentChecklistItemFieldViewV10.StepNumber + "." : "") + TierStepNumber;
        }

        /// <summary>
        /// A repeatable item offers the repeat only on its newest copy: the item is repeatable
        /// when its ChecklistItem.IsRepeatable is set and no sibling copied from the same item
        /// comes after it.
        /// </summary>
        public void CalculateIsRepeatable()
        {
            // Example: item A at step 3, with copies of A at steps 4 and 5 under the same parent.
            // Only the copy at step 5 stays repeatable.
            bool blnIsRepeatable = RecordInt("IsRepeatable") > 0;

            if (blnIsRepeatable && mxamChecklistPageV10 != null)
            {
                string strOriginalChecklistItemID = OriginalChecklistItemID(this);

                // Reads the record of every item in the page's dictionary, so each must have one.
                // Deleted siblings are ignored, so deleting the newest copy makes the previous one
                // repeatable again.
                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mxamChecklistPageV10.mdicChecklistItemFieldViewV10s.Values)
                {
                    if (xamChecklistItemFieldViewV10 != this &&
                        !xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10.mblnIsDeleted &&
                        xamChecklistItemFieldViewV10.ParentChecklistItemID == ParentChecklistItemID &&
                        xamChecklistItemFieldViewV10.TierStepNumber > TierStepNumber &&
                        OriginalChecklistItemID(xamChecklistItemFieldViewV10) == strOriginalChecklistItemID)
                    {
                        blnIsRepeatable = false;
                        break;
                    }
                }
            }

            IsRepeatable = blnIsRepeatable;
        }

        /// <summary>
        /// An item that was never copied is its own original, so it groups with its copies.
        /// </summary>
        private static string OriginalChecklistItemID(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            string strCopiedFromChecklistItemID = pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["CopiedFromChecklistItemID"].ValueString;
            return string.IsNullOrWhiteSpace(strCopiedFromChecklistItemID) ? pxamChecklistItemFieldViewV10.ItemID : strCopiedFromChecklistItemID;
        }

        public virtual void AddChildChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            ChildChecklistItems.Add(pxamChecklistItemFieldViewV10);
        }

        public virtual void RemoveChildChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            ChildChecklistItems.Remove(pxamChecklistItemFieldViewV10);
        }

        /// <summary>
        /// Tells the page about an edit of the value or the notes, then marks the item completed
        /// when it holds a value.
        /// </summary>
        public virtual void OnValueChanged(ChecklistItemPropertyChangedEvent e)
        {
            // Handlers run before HasValue and IsCompleted are updated below, so they see the
            // flags as they were before the edit.
            ChecklistItemValueChangedEvent?.Invoke(this, e);

            // Completion follows the value: clearing it also clears IsCompleted. A notes edit
            // changes neither flag.
            if (e.FieldType == EditableChecklistFieldType.Value && mdicDynamicChecklistItemV10 != null)
            {
                HasValue = !string.IsNullOrWhiteSpace(ValueString);
                IsCompleted = HasValue;
            }
        }

        /// <summary>
        /// A changed note goes to the page like any other edit.
        /// </summary>
        public virtual void UpdateNoteValue(string pstrNotesValue)
        {
            // Null and empty count as the same note. This only reports the change; the record
            // holds the new note only once a handler stores it.
            if ((NotesValueString ?? "") != (pstrNotesValue ?? ""))
            {
                OnValueChanged(new ChecklistItemPropertyChangedEvent()
                {
                    FieldType = EditableChecklistFieldType.Notes,
                    NewValue = pstrNotesValue ?? string.Empty,
                    OldValue = NotesValueString ?? string.Empty
                });
            }
        }

        public void ClearRepeatableStyling()
        {
            mblnRepeatConfirmationActive = false;
            // Puts back the label stored in the record.
            RepeatLabel = mdicDynamicChecklistItemV10["RepeatLabel"].ValueString;
            RefreshFrameColors();
        }

        /// <summary>
        /// Selects the shown item on its page view.
        /// </summary>
        protected void SetSelectedItemFromTemplatedView()
        {
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = BoundChecklistItemFieldViewV10;

            // Skips the call when the item is already selected on its page view.
            if (xamChecklistItemFieldViewV10.ParentChecklistPageViewV10 != null && xamChecklistItemFieldViewV10.ParentChecklistPageViewV10.SelectedItem != xamChecklistItemFieldViewV10)
            {
                xamChecklistItemFieldViewV10.ParentChecklistPageViewV10.SetSelectedItem(xamChecklistItemFieldViewV10, false);
            }
        }

        private void RefreshFrameColors()
        {
            FrameColor = ResourceColor("BGColorLight", Color.White);
            // The selected border wins over the repeat-confirmation border, which wins over the
            // default separator color.
            FrameBorderColor = IsSelected ? ResourceColor("PrimaryColor", Color.Accent) :
                               mblnRepeatConfirmationActive ? ResourceColor("AccentColor", Color.Accent) :
                               ResourceColor("SeperatorColor", Color.Gray);
        }

        private static Color ResourceColor(string pstrKey, Color pclrDefault)
        {
            object objColor = null;
            // A missing Application, a missing key, or a value that is not a Color all give the
            // default.
            Application.Current?.Resources.TryGetValue(pstrKey, out objColor);
            return objColor is Color ? (Color)objColor : pclrDefault;
        }

        private int RecordInt(string pstrFieldName)
        {
            // With no record, this gives 0, so every flag read through it is false.
            return mdicDynamicChecklistItemV10?[pstrFieldName].ValueInt ?? 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A templated view takes the item it shows: it shares the item's record and pages, shows
        /// the item's bindable properties (both ways), and leaves raising value changes to the item.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = BindingContext as ChecklistItemFieldViewV10;

            if (xamChecklistItemFieldViewV10 != null && xamChecklistItemFieldViewV10 != this)
            {
                // Nothing shown here clears this again, so a templated view never raises value
                // changes itself.
                FieldValueChangeEventIsDisabled = true;
                mdicDynamicChecklistItemV10 = xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10;
                mxamChecklistPageV10 = xamChecklistItemFieldViewV10.mxamChecklistPageV10;
                mxamParentChecklistPageViewV10 = xamChecklistItemFieldViewV10.mxamParentChecklistPageViewV10;
                menumChecklistItemAnswerFormatType = xamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType;

                // Walks from the runtime type up to, but not including, ContentView. Bindable
                // properties declared in subclasses are therefore mirrored too.
                for (Type sysType = GetType(); sysType != typeof(ContentView); sysType = sysType.BaseType)
                {
                    foreach (FieldInfo sysFieldInfo in sysType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        if (sysFieldInfo.GetValue(null) is BindableProperty xamBindableProperty && xamBindableProperty.PropertyName != nameof(IsSelected))
                        {
                            // Two-way, so edits on the templated view reach the item, and changes
                            // the item makes show here.
                            SetBinding(xamBindableProperty, new Binding(xamBindableProperty.PropertyName, BindingMode.TwoWay, source: xamChecklistItemFieldViewV10));
                        }
                    }
                }
                // Selection flows only from the item to the templated view. Its visual state and
                // border follow the item's selection.
                SetBinding(IsSelectedProperty, new Binding(nameof(IsSelected), BindingMode.OneWay, source: xamChecklistItemFieldViewV10));

                // What is read from the shared record is shown again, now that the record is there.
                foreach (string strPropertyName in new[] { nameof(TaskDescription), nameof(CategoryCode), nameof(HasCategoryCode), nameof(IsRequired), nameof(IsDeliverable), nameof(IsRejected), nameof(HasHelpContent), nameof(CompactViewRadioGroupFlexDirection), nameof(CompactViewRadioGroupWrap) })
                {
                    // These are computed from the record and are not bindable properties, so each
                    // is re-announced for bindings to read again.
                    OnPropertyChanged(strPropertyName);
                }
            }
        }

        protected virtual void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            // Runs only when StartUIEvent returns true. EndUIEvent then always follows, even when
            // an exception is thrown.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    SetSelectedItemFromTemplatedView();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to select item.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Has no catch, so an exception from selecting leaves this handler after EndUIEvent.
        /// </summary>
        private void OnXxamStackLayout_Tapped()
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    SetSelectedItemFromTemplatedView();
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Clears the value as an edit, so the page stores the empty value.
        /// </summary>
        protected virtual void OnXxamClearResponseLabel_Tapped()
        {
            // The old value is read before clearing. The ValueString setter raises no event, so
            // the edit is reported explicitly below.
            string strOldValue = ValueString ?? string.Empty;

            ValueString = string.Empty;

            OnValueChanged(new ChecklistItemPropertyChangedEvent()
            {
                FieldType = EditableChecklistFieldType.Value,
                NewValue = string.Empty,
                OldValue = strOldValue
            });
        }

        /// <summary>
        /// Invoked on the item through the commands, so this is the item and its page. EndUIEvent
        /// waits until the overlay task completes.
        /// </summary>
        private async void OnXxamNotesImageButton_Clicked()
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    SetSelectedItemFromTemplatedView();
                    await mxamChecklistPageV10.ShowEditorOverlay(NotesValueString, true, mdicDynamicChecklistItemV10["ModifyDate"].ValueString, this);
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to show notes.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async void OnXxamHelpImageButton_Clicked()
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    SetSelectedItemFromTemplatedView();
                    // A help document index is passed only when above 0; otherwise -1 is passed.
                    await mxamChecklistPageV10.ShowHelpText(mdicDynamicChecklistItemV10["HelpText"].ValueString, this, RecordInt("HelpDocumentIndex") > 0 ? RecordInt("HelpDocumentIndex") : -1);
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to show help.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Repeats the item on its page; the copy becomes the one that offers the repeat.
        /// </summary>
        private void OnXxamRepeatableButton_Clicked()
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Styling is cleared on this item before the copy is added.
                    ClearRepeatableStyling();
                    mxamChecklistPageV10.AddRepeatableChecklistItem(this, ParentChecklistPageViewV10);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        #endregion
    }
}
