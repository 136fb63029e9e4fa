/*
 * Shows one form field as a text entry, or as a read-only label when the field is read-only or
 * filled through a lookup, and keeps the entry text, the label and the stored field value in step.
 * Initialize picks a keyboard from the field's data type and, for Duration and Time only, attaches
 * a keystroke handler that rewrites the text into a colon-separated form while keeping the cursor
 * in place. The DisplayValue setters write formatted text with FieldValueChangeEventIsDisabled
 * raised, so the focus and keystroke handlers leave those writes alone. On focus loss the typed
 * text is reformatted, and FieldValueChanged is raised only when the result differs from the
 * stored value. The keystroke handler shares mblnIgnoreNextOnXxamFieldValueEntry_TextChanged,
 * mintPendingCursorPosition and mstrValueWhenGotFocus with the focus handlers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TextFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextFormFieldViewV10
	{
        public TextFormFieldViewV10()
		{
			this.InitializeComponent();
            // Focus handlers are wired here for every data type, unlike TextChanged, which
            // Initialize adds only for Duration and Time.
            xxamFieldValueEntry.Focused += OnXxamFieldValueEntry_Focused;
            xxamFieldValueEntry.Unfocused += OnXxamFieldValueEntry_Unfocused;
		}

        //  Properties
        public override void Initialize( SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10 )
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
            // The browse button's Clicked handler is wired here, once per Initialize call, and the
            // button's visibility is left to the IsReadOnly setter.
            xxamLookupFieldBrowseButton.Clicked += OnXxamLookupFieldBrowseButton_Clicked;
            // A data type with no case here keeps whatever keyboard the entry already had.
            switch( msqlFormFieldModelV10.menmDataType )
            {
                case FieldDataType.Boolean:
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.Integer:
                case FieldDataType.Money:
                case FieldDataType.Number:
                case FieldDataType.Timer:
                case FieldDataType.MonthYear:  
                    xxamFieldValueEntry.Keyboard = Keyboard.Numeric;
                    break;
                case FieldDataType.Duration:
                case FieldDataType.Time:
                    // Only these two types get live reformatting on each keystroke; every other
                    // type is reformatted only when the entry loses focus.
                    xxamFieldValueEntry.TextChanged += OnXxamFieldValueEntry_TextChanged;
                    xxamFieldValueEntry.Keyboard = Keyboard.Numeric;
                    break;
                case FieldDataType.Guid:
                case FieldDataType.Text:
                case FieldDataType.UCaseString:
                case FieldDataType.String:
                    xxamFieldValueEntry.Keyboard = Keyboard.Default;
                    break;
                case FieldDataType.Phone:
                    xxamFieldValueEntry.Keyboard = Keyboard.Telephone;
                    break;
            }
        }

        /// <summary>
        /// Visibility is recomputed on each assignment. When the field has no lookup form field, is
        /// editable and has no lookup table, the browse button is left as it was.
        /// </summary>
        public override bool IsReadOnly 
        { 
            set
            {
                base.IsReadOnly = value;
                if( !string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpFormField) )
                {
                    // A lookup driven by another form field shows the browse button exactly when
                    // that other field's view is editable, whatever this field's own read-only
                    // state.
                    xxamLookupFieldBrowseButton.IsVisible = !ActiveSystemFormPageV10.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField).IsReadOnly;
                }
                else if( IsReadOnly )
                {
                    xxamLookupFieldBrowseButton.IsVisible = false;
                }
                else if( !string.IsNullOrEmpty(msqlFormFieldModelV10.mstrLookUpTable) )
                {
                    xxamLookupFieldBrowseButton.IsVisible = true;
                }

                // Any lookup, table or form field, hides the entry even when the field is
                // editable, so lookup values can only be set through the browse button.
                if( IsReadOnly ||
                    !string.IsNullOrEmpty(msqlFormFieldModelV10.mstrLookUpTable) ||
                    !string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpFormField) )
                {
                    xxamFieldValueEntry.IsVisible = false;
                }
                else
                {
                    xxamFieldValueEntry.IsVisible = true;
                }

                // The label is the exact complement of the entry, so one of the two is always
                // visible.
                xxamFormFieldReadonlyValueLabel.IsVisible = !xxamFieldValueEntry.IsVisible;
            }
        }

        protected override string DisplayValueString
        {
            // Null only when both the stored value and the entry text are empty. A temporary
            // integer primary key is shown with a "NEW " prefix, which is stripped here so callers
            // get only the number.
            get { return ( IsValueNull() && string.IsNullOrEmpty(xxamFieldValueEntry.Text) ) ? null : ( mblnIsTemporaryIntegerPrimaryKey ) ? xxamFieldValueEntry.Text.Substring("NEW ".Length) : xxamFieldValueEntry.Text; }
            set
            {   FieldValueChangeEventIsDisabled = true;
                // The event flag is raised around the write so focus-loss and keystroke handling
                // skip this programmatic change. The label copy is a separate statement and always
                // runs.
                xxamFieldValueEntry.Text = (value == null)? string.Empty : SysUtilsV10.FormatValue(value, msqlFormFieldModelV10.menmDataType); xxamFormFieldReadonlyValueLabel.Text = xxamFieldValueEntry.Text;
                FieldValueChangeEventIsDisabled = false;
            }
        }

        protected override int? DisplayValueInt
        {
            // An empty entry with a non-null stored value reads as 0. Otherwise the text, minus
            // any "NEW " prefix, goes to int.Parse, which throws on text that is not a plain
            // integer.
            get { return ( IsValueNull() && string.IsNullOrEmpty(xxamFieldValueEntry.Text) ) ? (int?)null : ( string.IsNullOrEmpty(xxamFieldValueEntry.Text) ) ? 0 : ( mblnIsTemporaryIntegerPrimaryKey ) ? int.Parse(xxamFieldValueEntry.Text.Substring("NEW ".Length)) : int.Parse(xxamFieldValueEntry.Text); }
            set
            {   FieldValueChangeEventIsDisabled = true;
                // Because the if/else sits on one line, the label assignment after the else
                // statement runs in both branches, so the label also gets the "NEW " text.
                if( mblnIsTemporaryIntegerPrimaryKey )
                     xxamFieldValueEntry.Text = "NEW " + Convert.ToInt32(value);
                else xxamFieldValueEntry.Text = ( value == null )? string.Empty : SysUtilsV10.FormatValue(value, msqlFormFieldModelV10.menmDataType); xxamFormFieldReadonlyValueLabel.Text = xxamFieldValueEntry.Text;
                FieldValueChangeEventIsDisabled = false;
            }
        }

        protected override double? DisplayValueDouble
        {
            // Same null and empty rules as DisplayValueInt, but without "NEW " handling, so
            // double.Parse receives the raw entry text.
            get { return ( IsValueNull() && string.IsNullOrEmpty(xxamFieldValueEntry.Text) ) ? (double?)null : ( string.IsNullOrEmpty(xxamFieldValueEntry.Text) ) ? 0d : double.Parse(xxamFieldValueEntry.Text); }
            set
            {   FieldValueChangeEventIsDisabled = true;
                // As in the other setters, the flag keeps handlers from treating this write as
                // user input.
                xxamFieldValueEntry.Text = ( value == null )? string.Empty : SysUtilsV10.FormatValue(value, msqlFormFieldModelV10.menmDataType); xxamFormFieldReadonlyValueLabel.Text = xxamFieldValueEntry.Text;
                FieldValueChangeEventIsDisabled = false;
            }
        }

        //  Events
        private void OnXxamFieldValueEntry_Focused( object sender, FocusEventArgs e )
        {
            // When the event reports the entry as not focused, focus is requested again before the
            // snapshot is taken.
            if( !e.IsFocused )
            {
                ((Entry)sender).Focus();
            }
            // The snapshot lets the keystroke handler recognise the first character typed at the
            // end of the text after focusing, and start a fresh value from it.
            mstrValueWhenGotFocus = DisplayValueString;
        }

        /// <summary>
        /// Defaults allow a call without arguments. Everything, including Validate, is skipped
        /// while FieldValueChangeEventIsDisabled is set.
        /// </summary>
        private void OnXxamFieldValueEntry_Unfocused( object sender = null, FocusEventArgs e = null )
        {             
            if( !FieldValueChangeEventIsDisabled )
            {
                // The snapshot is cleared so a later focus starts without a leftover value.
                mstrValueWhenGotFocus = string.Empty;
                // The flag stays raised while the text is rewritten below, so those writes are not
                // handled as typing, and is lowered just before Validate.
                FieldValueChangeEventIsDisabled = true;

                 //   IOS hack, ios no longer displays trailing zeros in timer or duration fields 
                int lintColonIndex = xxamFieldValueEntry.Text.IndexOf(":");
                // A single digit after the colon is padded, so "2:5" becomes "2:50" before
                // parsing.
                if( lintColonIndex > -1 && xxamFieldValueEntry.Text.Substring(lintColonIndex + 1).Length == 1 )
                {
                    xxamFieldValueEntry.Text = xxamFieldValueEntry.Text + "0";
                }
                
                // A lone "-" and any text that fails the unformat-then-format round trip leave the
                // entry as typed and raise no change. Validate still runs afterwards.
                if( !xxamFieldValueEntry.Text.Equals("-") && 
                    SysUtilsV10.TryUnformatValue(xxamFieldValueEntry.Text, msqlFormFieldModelV10.menmDataType, out object lobjFormatedFieldValue) &&
                    SysUtilsV10.TryFormatValue(lobjFormatedFieldValue, msqlFormFieldModelV10.menmDataType, out string lstrFormattedInputValue) )
                {
                    // The stored value and the unmodified value are formatted the same way as the
                    // input, so the comparisons below are text against text.
                    string lstrFormattedValue = SysUtilsV10.FormatValue(msqlDynamicTableFieldV10.Value, msqlFormFieldModelV10.menmDataType);
                    string lstrFormattedUnmodifiedValue = SysUtilsV10.FormatValue(msqlDynamicTableFieldV10.UnmodifiedValue, msqlFormFieldModelV10.menmDataType);

                    //  Don't allow to clear any value unless specified
                    if( ( DataType == FieldDataType.Integer ||
                          DataType == FieldDataType.Money ||
                          DataType == FieldDataType.Number ||
                          DataType == FieldDataType.Time ||
                          DataType == FieldDataType.Timer ||
                          DataType == FieldDataType.Duration ||
                          DataType == FieldDataType.Integer ) && string.IsNullOrWhiteSpace(xxamFieldValueEntry.Text))
                    {
                        // For the numeric and time types, blank text compares as empty, whatever
                        // the round trip produced.
                        lstrFormattedInputValue = string.Empty;
                    }

                    //  Update value on screen to be truely formatted
                    if( xxamFieldValueEntry.Text != null && !xxamFieldValueEntry.Text.Equals(lstrFormattedInputValue) )
                    {
                        // The entry is overwritten with the canonical form, so "2:50" and similar
                        // inputs settle into the format the stored value would show.
                        xxamFieldValueEntry.Text = lstrFormattedInputValue;
                    }

                    // A change is raised only when the formatted input differs from the formatted
                    // stored value. An empty input also counts when the unmodified value formatted
                    // to non-null.
                    if( !lstrFormattedInputValue.Equals(lstrFormattedValue) && (lstrFormattedUnmodifiedValue != null || lstrFormattedInputValue != string.Empty) )
                    {
                        // The previous Value is passed first, and the new value comes from
                        // unformatting the text just written back.
                        FieldValueChanged(Value, SysUtilsV10.UnformatValue(xxamFieldValueEntry.Text, msqlFormFieldModelV10.menmDataType));
                    }
                }

                FieldValueChangeEventIsDisabled = false;
                // Validate runs after the flag is lowered, on every focus loss not suppressed by
                // the flag.
                Validate();
            }
        }

        /// <summary>
        /// Rewrites Duration and Time input on each keystroke. Each text replacement sets the
        /// ignore flag and a pending cursor, so the pass raised by that replacement skips
        /// formatting and only moves the cursor, at the bottom of the try block.
        /// </summary>
        private void OnXxamFieldValueEntry_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Work happens only when StartUIEvent returns true. The finally block pairs it with
            // EndUIEvent, whatever the path out.
            if( e != null && MobileProApp.Instance.StartUIEvent() )
            {
                try
                {
                    // Both copies start equal. lintOldCursorPosition stays fixed for revert and
                    // overwrite arithmetic, while lintCursorPosition is moved as characters are
                    // inserted.
                    int lintOldCursorPosition = xxamFieldValueEntry.CursorPosition;
                    int lintCursorPosition = xxamFieldValueEntry.CursorPosition;
                    string lstrNewText = e.NewTextValue;
                    int lintColonIndex;

                    // Check if the value has changed from the database, not just the text values
                    if( !FieldValueChangeEventIsDisabled )
                    {
                        if( !mblnIgnoreNextOnXxamFieldValueEntry_TextChanged )
                        {
                            // Formatting is skipped when the entry already shows the stored
                            // integer formatted as a Duration, for Time fields as well.
                            if( DisplayValueString == null || !DisplayValueString.Equals(SysUtilsV10.FormatValue(ValueInt, FieldDataType.Duration)) )
                            {
                                //  See if the text contains any invalid characters
                                lintColonIndex = e.NewTextValue.IndexOf(":");
                                int lintSecondsPlaces = e.NewTextValue.Length - lintColonIndex - 1;
                                // Only digits, commas, colons and minus signs pass, with at most
                                // one colon and at most one minus, which must be first. For
                                // example, "1:2:3" or "5-" is rejected.
                                if( Regex.Replace(e.NewTextValue, "[^0-9,:-]", "").Length != e.NewTextValue.Length || 
                                    e.NewTextValue.Count(lchar => lchar == ':') > 1 ||
                                    e.NewTextValue.Count(lchar => lchar == '-') > 1 ||
                                   (e.NewTextValue.Count(lchar => lchar == '-') == 1 && e.NewTextValue[0] != '-') )
                                {
                                    // The typed character is undone by restoring the old text and
                                    // cursor.
                                    xxamFieldValueEntry.Text = e.OldTextValue;
                                    mintPendingCursorPosition = lintOldCursorPosition;
                                    mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = true;
                                    return;
                                }

                                //  If the cursor is at the end and they just added a character (2:5 becomes 2:56, etc) we need to switch our base value to represent building at the end
                                //  This only works for Time and Duration
                                if( lintOldCursorPosition == e.OldTextValue.Length && lstrNewText.Length > e.OldTextValue.Length && e.OldTextValue.Equals(mstrValueWhenGotFocus) )
                                {
                                    // The first character typed at the end after focusing starts a
                                    // new value. For example, with "2:30" focused and "5"
                                    // appended, the text restarts as "5", and the no-colon branch
                                    // below handles it.
                                    lstrNewText = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                                    lintColonIndex = -1;
                                    mstrValueWhenGotFocus = string.Empty;
                                }
                                else if( lintOldCursorPosition == e.OldTextValue.Length && lstrNewText.Length < e.OldTextValue.Length)
                                {
                                    // Deleting at the end clears the whole field: with "2:30" and
                                    // a backspace, "2:3" is replaced by an empty entry.
                                    lstrNewText = string.Empty;
                                    lintColonIndex = -1;
                                }

                                //  Format the value (Add 0's if needed and remove 0's if needed)
                                if ( lintColonIndex > -1 )
                                {
                                    //  Add a character
                                    if( lintOldCursorPosition == e.OldTextValue.Length && lstrNewText.Length > e.OldTextValue.Length )
                                    {
                                        // Appending with a colon present shifts digits leftward
                                        // through the colon, like a calculator display.
                                        string lstrHours = lstrNewText.Substring(0, lintColonIndex);
                                        // A zero hour part such as "0" or "-0" loses its zeros, so
                                        // "0:123" yields hours "" before the shift.
                                        lstrHours = Math.Abs(int.Parse(lstrHours)) == 0 ? lstrHours.Replace("0", string.Empty) : lstrHours;
                                        string lstrMinutes = lstrNewText.Substring(lintColonIndex + 1);
                                        if( lstrMinutes.Length > 2)
                                        {
                                            // With three minute digits the first one moves into
                                            // the hours: "0:123" becomes "1:23".
                                            lstrHours += lstrMinutes.Substring(0, 1);
                                            lstrMinutes = lstrMinutes.Substring(1);
                                            lstrNewText = lstrHours + ":" + lstrMinutes;
                                        }

                                        lintColonIndex = lstrNewText.IndexOf(":");
                                        lintSecondsPlaces = lstrNewText.Length - lintColonIndex - 1;
                                        // A leading minute digit of 6 or more also moves across
                                        // the colon. "1:75" becomes "17:5", and "1:77" becomes
                                        // "17:7" and then "177:", because the remaining digit is
                                        // also 6 or more.
                                        if( lstrMinutes.Length == 2 && int.Parse(lstrMinutes.Substring(0, 1)) >= 6 )
                                        {
                                            lstrNewText = lstrHours + lstrMinutes.Substring(0, 1) + ":" + lstrMinutes.Substring(1);
                                            lintColonIndex = lstrNewText.IndexOf(":");
                                            lintSecondsPlaces = lstrNewText.Length - lintColonIndex - 1;
                                            lstrHours = lstrNewText.Substring(0, lintColonIndex);
                                            lstrMinutes = lstrNewText.Substring(lintColonIndex+1);
                                            if(lstrMinutes.Length == 1 && int.Parse(lstrMinutes) >= 6)
                                            {
                                                lstrNewText = lstrHours + lstrMinutes+ ":";
                                            }
                                        }
                                        else if( lstrMinutes.Length == 1 && int.Parse(lstrMinutes) >= 6 )
                                        {
                                            // A single minute digit of 6 or more moves into the
                                            // hours, leaving a trailing colon: "1:7" becomes
                                            // "17:".
                                            lstrNewText = lstrHours + lstrMinutes + ":";
                                        }

                                        // A leading zero is dropped once the hour part has two or
                                        // more characters, so "01:23" becomes "1:23".
                                        if( lstrNewText.IndexOf(":") > 1 && lstrNewText.StartsWith("0") )
                                        {
                                            lstrNewText = lstrNewText.Substring(1);
                                        }
                                        lintColonIndex = lstrNewText.IndexOf(":");
                                        lintSecondsPlaces = lstrNewText.Length - lintColonIndex - 1;
                                    }
                                    //  Cursor is in middle, user typed a character
                                    else if( lstrNewText.Length > e.OldTextValue.Length )
                                    {
                                        //  If user replaced the : with a number that pushes it off, turn 33:33 into 333:3 and pad the 3
                                        if( lintColonIndex == 4 && lintSecondsPlaces == 2 && Char.IsNumber(lstrNewText, 0) )
                                        {
                                            // With four characters before the colon and two after,
                                            // the colon is removed and the digit after the
                                            // insertion point is dropped, so typing overwrites
                                            // instead of inserting. The colon-free text is
                                            // reformatted from its parsed value below.
                                            lstrNewText = lstrNewText.Replace(":", string.Empty);
                                            // Keeps the first lintOldCursorPosition + 1 characters
                                            // and then skips one. Any text past that point is
                                            // kept.
                                            lstrNewText = lstrNewText.Substring(0, lintOldCursorPosition + 1) + (lintOldCursorPosition + 2 < lstrNewText.Length ? lstrNewText.Substring(lintOldCursorPosition + 2, (lstrNewText.Length - lintOldCursorPosition - 2)) : string.Empty);
                                            if( lintCursorPosition == 3 && lintSecondsPlaces > 0 )
                                            {
                                                lintCursorPosition = 5;
                                            }
                                            else if( lintCursorPosition < lintColonIndex )
                                            {
                                                lintCursorPosition++;
                                            }
                                        }
                                        else if( lintColonIndex == 5 && lintSecondsPlaces == 2 )
                                        {
                                            lstrNewText = lstrNewText.Replace(":", string.Empty);
                                            lstrNewText = lstrNewText.Substring(0, lintOldCursorPosition + 1) + (lintOldCursorPosition + 2 < lstrNewText.Length ? lstrNewText.Substring(lintOldCursorPosition + 2, (lstrNewText.Length - lintOldCursorPosition - 2)) : string.Empty);
                                            if( lintCursorPosition == 4 && lintSecondsPlaces > 0 )
                                            {
                                                lintCursorPosition = 6;
                                            }
                                            else if( lintCursorPosition < lintColonIndex )
                                            {
                                                lintCursorPosition++;
                                            }
                                        }
                                        else if( lintSecondsPlaces == 3 )
                                        {
                                            // Three digits after the colon means a digit was typed
                                            // among the minutes, and the next digit is
                                            // overwritten. For example, "12:34" with the cursor
                                            // read as 3 and "5" typed gives "12:534", which
                                            // becomes "12:54" with the cursor moved to 4.
                                            lstrNewText = lstrNewText.Substring(0, lintOldCursorPosition + 1) + (lintOldCursorPosition + 2 < lstrNewText.Length ? lstrNewText.Substring(lintOldCursorPosition + 2, (lstrNewText.Length - lintOldCursorPosition - 2)) : string.Empty);
                                            lintCursorPosition++;
                                        }
                                    }
                                    else if ( lstrNewText.Length < e.OldTextValue.Length )
                                    {
                                        // After deleting, the minute part is padded back to two
                                        // places: "12:" becomes "12:00".
                                        if( lintSecondsPlaces == 0 )
                                        {
                                            lstrNewText += "00";
                                        }
                                        else if( lintSecondsPlaces == 1 )
                                        {
                                            lstrNewText += "0";
                                        }                                        
                                    }
                                    
                                    // The rewritten text must parse, and its unformatted integer
                                    // must lie within ±59999 (59 * 1000 + 999). Anything else
                                    // falls through to the revert below.
                                    if( SysUtilsV10.TryUnformatValue(lstrNewText, msqlFormFieldModelV10.menmDataType, out object lobjValue) && 
                                        Math.Abs((int)lobjValue) <= 59 *1000 + 999 )
                                    {
                                        // Text that lost its colon in the overwrite branches is
                                        // rebuilt by formatting the parsed integer.
                                        if( lstrNewText.Contains(":") || SysUtilsV10.TryFormatValue((int)lobjValue, msqlFormFieldModelV10.menmDataType, out lstrNewText) )
                                        {
                                            if( !e.NewTextValue.Equals(lstrNewText) )
                                            {
                                                xxamFieldValueEntry.Text = lstrNewText;
                                                if( lstrNewText.Length > e.OldTextValue.Length )
                                                {
                                                    if( lintCursorPosition > lintColonIndex || lstrNewText.Length == lstrNewText.Length )
                                                    {
                                                        if( lintCursorPosition < lstrNewText.Length )
                                                        {
                                                            lintCursorPosition++;
                                                        }
                                                    }
                                                }

                                                // The cursor moves by the growth in length, clamped
                                                // to the text. For example, a cursor of 3 with old
                                                // length 4 and new length 5 gives 4.
                                                mintPendingCursorPosition = lintCursorPosition + lstrNewText.Length - e.OldTextValue.Length;
                                                mintPendingCursorPosition = Math.Min(mintPendingCursorPosition, lstrNewText.Length);
                                                mintPendingCursorPosition = Math.Max(0, mintPendingCursorPosition);
                                                
                                                // The replacement raises another TextChanged. The
                                                // flag makes that pass skip formatting and apply
                                                // mintPendingCursorPosition.
                                                mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = true;
                                            }

                                            // An accepted value returns here, even when the text
                                            // needed no change.
                                            return;
                                        }
                                    }

                                    // Reached when the colon-bearing text fails to parse or is out
                                    // of range, and the previous text and cursor are restored.
                                    xxamFieldValueEntry.Text = e.OldTextValue;
                                    mintPendingCursorPosition = lintOldCursorPosition;
                                    mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = true;
                                    return;
                                }
                                //  Complete new values, just add a leading 0 so 123 is entered mm:12:30 so it's not ready to save the value yet but allow the OnTextChange event to leave this method and run again
                                else
                                {
                                    // Without a colon, a two-digit entry, or three characters with
                                    // a minus sign, is turned into colon form.
                                    bool lblnIsNegative = lstrNewText.Contains("-");
                                    if( lstrNewText.Length == (lblnIsNegative ? 3 : 2) )
                                    {
                                        // A first digit of 6 or more moves before the colon: "75"
                                        // becomes "7:5" and "77" becomes "77:", and the cursor
                                        // moves by 2.
                                        if( int.Parse(lstrNewText.Substring(lstrNewText.Length - 2, 1)) >= 6 )
                                        {
                                            lstrNewText = int.Parse(lstrNewText.Substring(lstrNewText.Length - 1, 1)) < 6 ? ( lblnIsNegative ? "-" : string.Empty ) + lstrNewText.Substring(lstrNewText.Length - 2, 1) + ":" + lstrNewText.Substring(lstrNewText.Length - 1, 1) : lstrNewText + ":";
                                            lintCursorPosition += 2;
                                        }
                                        else 
                                        {
                                            // Otherwise both digits become minutes: "12" becomes
                                            // "0:12" and "-12" becomes "-0:12", and the cursor
                                            // moves by 3.
                                            lstrNewText = ( lblnIsNegative ? "-" : string.Empty) + "0:" + lstrNewText.Replace("-", "");
                                            lintCursorPosition += 3;
                                        }
                                    }

                                    // The new form is written back with the pending cursor, and
                                    // formatting continues on the following keystroke.
                                    if( !lstrNewText.Equals(e.NewTextValue) )
                                    {
                                        xxamFieldValueEntry.Text = lstrNewText;
                                        mintPendingCursorPosition = lintCursorPosition;
                                        mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = true;
                                        return;
                                    }
                                    //  Check if it's parsable still and if not revert back to the old value
                                    else if( !lstrNewText.Equals("-") && !SysUtilsV10.TryUnformatValue(lstrNewText, msqlFormFieldModelV10.menmDataType, out object lobjValue) )
                                    {
                                        // Unchanged text that does not parse is reverted, except a
                                        // lone "-", which is kept so a negative value can be
                                        // started.
                                        xxamFieldValueEntry.Text = e.OldTextValue;
                                        mintPendingCursorPosition = lintCursorPosition;
                                        mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // This is the pass raised by one of the text replacements above. It only
                    // applies the saved cursor position and clears the flag for the next
                    // keystroke.
                    if( mblnIgnoreNextOnXxamFieldValueEntry_TextChanged )
                    {
                        xxamFieldValueEntry.CursorPosition = mintPendingCursorPosition;
                        mblnIgnoreNextOnXxamFieldValueEntry_TextChanged = false;
                    }
                }
                catch( Exception lexcException )
                {
                    // Exceptions are shown in a dialogue rather than rethrown, with the field name
                    // and the current, old and new text when they are available.
                    if( msqlFormFieldModelV10 != null && e != null )
                        ErrorLogger.ShowErrorDialogue( ErrorSeverity.Error, "Error formatting duration field '" + msqlFormFieldModelV10.mstrFieldName + "'\nCurrent Value: " + DisplayValueString + "Old Value: " + e.OldTextValue + "New Value: " + e.NewTextValue, lexcException );
                    else ErrorLogger.ShowErrorDialogue( ErrorSeverity.Error, "Error formatting duration field" , lexcException );
                }
                finally
                {
                    // Always paired with the StartUIEvent call that let this pass run.
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Set just before this class rewrites the entry text, so the next TextChanged pass only
        /// restores the cursor.
        /// </summary>
        private bool mblnIgnoreNextOnXxamFieldValueEntry_TextChanged;
        /// <summary>
        /// The cursor position to apply on that next pass, already clamped to the new text where it
        /// was derived from length changes.
        /// </summary>
        private int mintPendingCursorPosition;
        /// <summary>
        /// The display text captured on focus. It is compared with the old text in TextChanged, and
        /// cleared after the first end-of-text keystroke and on focus loss.
        /// </summary>
        private string mstrValueWhenGotFocus;
	}
}
