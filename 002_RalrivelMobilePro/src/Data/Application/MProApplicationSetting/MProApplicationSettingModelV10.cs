/*
 * Holds one application setting as public fields, with ValueBoolean and ValueInteger reading and
 * writing mstrValue in typed form.
 */
using Ralrivel.MobilePro.Core;
using System;

namespace Ralrivel.MobilePro.Data.Application.MProApplicationSetting
{
    public class MProApplicationSettingModelV10
    {
        #region Public Members

        public string mstrSettingKey;
        public string mstrValue;
        public ApplicationSettingDataType menmDataType;
        public string mstrComments;
        public string mstrSelectList;
        public bool mblnIsLocked;
        public int mintDisplayOrder;
        public string mstrTextValue;
        public string mstrLabel;
        /// <summary>
        /// The store sets this to the loaded Value along with mstrValue; InsertOrReplace does not
        /// save it.
        /// </summary>
        public string mstrOriginalValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Strings start empty, not null, so ValueInteger's getter throws on a fresh model until a
        /// value is set.
        /// </summary>
        public MProApplicationSettingModelV10()
        {
            mstrSettingKey = string.Empty;
            mstrValue = string.Empty;
            mstrOriginalValue = string.Empty;
            menmDataType = ApplicationSettingDataType.String;
            mstrComments = string.Empty;
            mstrSelectList = string.Empty;
            mblnIsLocked = false;
            mintDisplayOrder = 0;
            mstrTextValue = string.Empty;
            mstrLabel = string.Empty;
        }

        #endregion

        #region Non-Storage Methods
        public bool ValueBoolean
        {
            // Only the exact text "True" reads as true; any other text, including "true", reads as
            // false.
            get { return mstrValue == "True"; }
            set { mstrValue = value ? "True" : "False"; }
        }

        public int ValueInteger
        {
            get { return int.Parse(mstrValue); }
            set { mstrValue = value.ToString(); }
        }
        #endregion
    }         
}
