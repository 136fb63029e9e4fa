using System;
using System.Globalization;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;

namespace Ralrivel.MobilePro.Data.DynamicTable
{
    /// <summary>
    /// One field of a DynamicTableRecordV10. It holds three values:
    /// <para>Value: the current value, as edited.</para>
    /// <para>UnmodifiedValue: the value when the field was loaded or last committed; the field is
    /// modified (IsModified) while Value differs from it.</para>
    /// <para>OriginalValue: the value last received from the server (the column's _OV copy); the
    /// field is dirty (IsDirty), i.e. holds a change the server has not got, while Value differs
    /// from it.</para>
    /// </summary>
    public class DynamicTableFieldV10
    {
        #region fields
        /// <summary>
        /// Column of the MobileDBSchema table the field belongs to (data type, ID field); null for
        /// fields that are not columns.
        /// </summary>
        public MobileDBSchemaColumnModelV10 msqlMobileDBSchemaColumnModelV10 = null;

        /// <summary>
        /// False for fields that are written to no SQLite column (e.g. signature parts).
        /// </summary>
        public Boolean mblnSaveToSqliteDB = true;

        /// <summary>
        /// False for fields whose change is not sent to the Ralrivel server.
        /// </summary>
        public Boolean mblnSyncToRalrivel = true;

        private Object mobjValue = null;
        private Object mobjUnmodifiedValue = null;
        private Object mobjOriginalValue = null;
        #endregion

        #region methods
        /// <summary>
        /// Sets the current value and the original (server) value; the current value also becomes
        /// the unmodified value, so the field is not modified afterwards.
        /// </summary>
        public void Initialize(Object pobjValue, Object pobjOriginalValue)
        {
            this.mobjValue = pobjValue;
            this.mobjUnmodifiedValue = pobjValue;
            this.mobjOriginalValue = pobjOriginalValue;
        }

        /// <summary>
        /// Makes the current value the unmodified value, so the field is no longer modified.
        /// </summary>
        public void CommitModifiedValue()
        {
            this.mobjUnmodifiedValue = this.mobjValue;
        }

        /// <summary>
        /// True when the value was changed since it was loaded or last committed.
        /// </summary>
        public Boolean IsModified()
        {
            return !ValuesAreEqual(this.mobjValue, this.mobjUnmodifiedValue);
        }

        /// <summary>
        /// True when the value differs from the value last received from the server.
        /// </summary>
        public Boolean IsDirty()
        {
            return !ValuesAreEqual(this.mobjValue, this.mobjOriginalValue);
        }

        public Boolean IsValueNull()
        {
            return this.mobjValue == null || this.mobjValue is DBNull;
        }

        /// <summary>
        /// Equal when both are null, or equal as given, or equal once the second is converted to
        /// the type of the first (an Int64 1 read back equals an Int32 1).
        /// </summary>
        private static Boolean ValuesAreEqual(Object pobjValue1, Object pobjValue2)
        {
            if (pobjValue1 == null || pobjValue2 == null)
            {
                return pobjValue1 == null && pobjValue2 == null;
            }
            if (pobjValue1.Equals(pobjValue2))
            {
                return true;
            }
            if (pobjValue1.GetType() != pobjValue2.GetType() && pobjValue1 is IConvertible && pobjValue2 is IConvertible)
            {
                try
                {
                    return pobjValue1.Equals(Convert.ChangeType(pobjValue2, pobjValue1.GetType(), CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region value accessors
        public Object Value
        {
            get { return this.mobjValue; }
            set { this.mobjValue = value; }
        }

        public String ValueString
        {
            get { return ToStringValue(this.mobjValue); }
            set { this.mobjValue = value; }
        }

        public Int32? ValueInt
        {
            get { return ToIntValue(this.mobjValue); }
            set { this.mobjValue = value; }
        }

        public Double? ValueDouble
        {
            get { return ToDoubleValue(this.mobjValue); }
            set { this.mobjValue = value; }
        }

        public DateTime? ValueDateTime
        {
            get { return ToDateTimeValue(this.mobjValue); }
            set { this.mobjValue = value; }
        }

        public Object UnmodifiedValue
        {
            get { return this.mobjUnmodifiedValue; }
        }

        public String UnmodifiedValueString
        {
            get { return ToStringValue(this.mobjUnmodifiedValue); }
        }

        public Int32? UnmodifiedValueInt
        {
            get { return ToIntValue(this.mobjUnmodifiedValue); }
        }

        public Double? UnmodifiedValueDouble
        {
            get { return ToDoubleValue(this.mobjUnmodifiedValue); }
        }

        public DateTime? UnmodifiedValueDateTime
        {
            get { return ToDateTimeValue(this.mobjUnmodifiedValue); }
        }

        public Object OriginalValue
        {
            get { return this.mobjOriginalValue; }
            set { this.mobjOriginalValue = value; }
        }

        public String OriginalValueString
        {
            get { return ToStringValue(this.mobjOriginalValue); }
            set { this.mobjOriginalValue = value; }
        }

        public Int32? OriginalValueInt
        {
            get { return ToIntValue(this.mobjOriginalValue); }
            set { this.mobjOriginalValue = value; }
        }

        public Double? OriginalValueDouble
        {
            get { return ToDoubleValue(this.mobjOriginalValue); }
            set { this.mobjOriginalValue = value; }
        }

        public DateTime? OriginalValueDateTime
        {
            get { return ToDateTimeValue(this.mobjOriginalValue); }
            set { this.mobjOriginalValue = value; }
        }

        /// <summary>
        /// True when the column refers to a column of another table (its ReferencedColumn is set).
        /// </summary>
        public Boolean IsReferenceToAnIDField
        {
            get { return this.msqlMobileDBSchemaColumnModelV10 != null && !String.IsNullOrWhiteSpace(this.msqlMobileDBSchemaColumnModelV10.mstrReferencedColumn); }
        }

        private static String ToStringValue(Object pobjValue)
        {
            return (pobjValue == null || pobjValue is DBNull) ? null : Convert.ToString(pobjValue, CultureInfo.InvariantCulture);
        }

        private static Int32? ToIntValue(Object pobjValue)
        {
            return (pobjValue == null || pobjValue is DBNull) ? (Int32?)null : Convert.ToInt32(pobjValue, CultureInfo.InvariantCulture);
        }

        private static Double? ToDoubleValue(Object pobjValue)
        {
            return (pobjValue == null || pobjValue is DBNull) ? (Double?)null : Convert.ToDouble(pobjValue, CultureInfo.InvariantCulture);
        }

        private static DateTime? ToDateTimeValue(Object pobjValue)
        {
            return (pobjValue == null || pobjValue is DBNull) ? (DateTime?)null : Convert.ToDateTime(pobjValue, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
