/*
 * Carries a form field's previous and new values as untyped objects, filled together by Initialize
 * after construction, with typed getters that cast the stored object each time they are read.
 */
using System;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView
{
    public class FormFieldViewEventArgsV10 : EventArgs
    {
        public void Initialize(object pobjOldValue, object pobjNewValue)
        {
            OldValue = pobjOldValue;
            NewValue = pobjNewValue;
        }



        public object OldValue { get; protected set; }
        /// <summary>
        /// The typed getters only cast and never convert, so a boxed int read through
        /// OldValueDouble throws InvalidCastException; on null, the string getter returns null
        /// while the DateTime, int and double getters throw.
        /// </summary>
        public string OldValueString { get { return (string)OldValue; } }
        public DateTime OldValueDateTime { get { return (DateTime)OldValue; } }
        public int OldValueInt { get { return (int)OldValue; } }
        public double OldValueDouble { get { return (double)OldValue; } }

        public object NewValue { get; protected set; }
        public string NewValueString { get { return (string)NewValue; } }
        public DateTime NewValueDateTime { get { return (DateTime)NewValue; } }
        public int NewValueInt { get { return (int)NewValue; } }
        public double NewValueDouble { get { return (double)NewValue; } }

    }
}
