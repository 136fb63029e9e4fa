/*
 * Plain data holder for one form section row, made of public fields with no logic of its own.
 * Null, false, Guid.Empty and DateTime.MinValue are the values a field keeps until something
 * assigns it.
 */
using System;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.FormTab;

namespace Ralrivel.MobilePro.Data.System.FormSection
{
    /// <summary>
    /// Represents an object container of the Form Section data of the App.
    /// </summary>
    public class FormSectionModelV10
    {
        public Guid mguidID = Guid.Empty;
        public string mstrFormName = null;
        public Guid mguidFormTabID;
        /// <summary>
        /// The int fields have no initializer, so they start at 0.
        /// </summary>
        public int mintTabColumn;
        public int mintDisplayOrder;
        public bool mblnShowTitle = false;
        public string mstrTitle = null;
        public int mintColumnSpan;
        public int mintNumberOfColumns;
        /// <summary>
        /// DateTime.MinValue stays in place when no date has been assigned, which lets callers tell
        /// a missing date from a real one.
        /// </summary>
        public DateTime mdatCreateDate = DateTime.MinValue;
        public DateTime mdatModifyDate = DateTime.MinValue;
        public bool mblnCollapsible = false;
        /// <summary>
        /// With no initializer, this starts at the enum's zero value.
        /// </summary>
        public ExpandCollapseState menmInitialState;
        public int mintMaximumWidth;
        public int mintLabelWidth;
        public bool mblnSectionFeatureIsActive = false;
        public bool mblnIsCore = false;
        public bool mblnIsActive = false;
        public bool mblnHidden = false;
        public bool mblnIsCustomized = false;
        #region Constructors

        public FormSectionModelV10()
        {
        }

        #endregion
    }
}
