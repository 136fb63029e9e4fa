/*
 * Plain data holder for one form tab row, filled field by field by
 * FormTabStoreV10.FetchFormTabsByFormName. Each field matches one selected column; the bools come
 * from integer columns where only 1 means true, and the initial state is parsed from text.
 */
using System;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.System.FormTab
{
    /// <summary>
    /// Represents an object container of the Form Tab data of the App.
    /// </summary>
    public class FormTabModelV10
    {
        public Guid mguidID = Guid.Empty;
        public string mstrFormName = null;
        public string mstrTabName = null;
        public int mintTabOrder;
        public string mstrDisplayLabel = null;
        public bool mblnHidden = false;
        public int mintNumberOfColumns;
        /// <summary>
        /// These are five fixed width slots and five column-count slots, read from Column1Width
        /// through Column5Columns whatever NumberOfColumns says.
        /// </summary>
        public int mintColumn1Width;
        public int mintColumn2Width;
        public int mintColumn3Width;
        public int mintColumn4Width;
        public int mintColumn5Width;
        public int mintColumn1Columns;
        public int mintColumn2Columns;
        public int mintColumn3Columns;
        public int mintColumn4Columns;
        public int mintColumn5Columns;
        /// <summary>
        /// Set through a case-insensitive Enum.Parse of the stored text.
        /// </summary>
        public ExpandCollapseState menmInitialState;
        public DateTime mdatCreateDate = DateTime.MinValue;
        public DateTime mdatModifyDate = DateTime.MinValue;
        public bool mblnTabFeatureIsActive = false;
        public bool mblnIsCore = false;
        public bool mblnIsActive = false;
        public bool mblnIsCustomized = false;
        #region Constructors

        public FormTabModelV10()
        {
        }

        #endregion
    }
}
