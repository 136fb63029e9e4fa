/*
 * Holds one table definition as public fields with no logic: identity, title, source and update
 * tables, default sort and filter, tab settings, permission flags, timestamps and related strings.
 * TableDefModelV20 derives from this class and TableDefModelV25 from that, so each of them carries
 * every field declared here and only adds fields.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public class TableDefModelV10
    {
        public string mstrTableName;
        /// <summary>
        /// The global:: prefix is needed here: inside this namespace, a bare System would resolve
        /// to Ralrivel.MobilePro.Data.System instead of the framework namespace.
        /// </summary>
        public global::System.Guid mguidID;
        public string mstrIDField;
        public string mstrTitle;
        public string mstrBaseTable;
        public string mstrUpdateTable;
        public string mstrDefaultSortField;
        public SortOrder menmDefaultSortOrder;
        public int mintRows;
        public Alignment menmAlign;
        public string mstrLinkField;
        public string mstrDefaultFilter;
        public int mintDefaultTab;
        public string mstrFirstTabLabel;
        public bool mblnSearchable;
        public string mstrNewRecordForm;
        public string mstrUpdateExpression;
        public string mstrDeleteProcedure;
        public string mstrLabelField;
        public string mstrWorkFlowProcessCode;
        public bool mblnAllowAdd;
        public bool mblnAllowModify;
        public bool mblnAllowDelete;
        public global::System.DateTime mdatCreateDate;
        public global::System.DateTime mdatModifyDate;
        public string mstrAdvancedSearchForm;
        public string mstrSecondarySortField;
        public int mintRefreshInterval;
        public int mintTimeZoneField;
        public string mstrWebResourceUri;
        public string mstrEntity;
        public string mstrCodeBehindAssembly;
        public string mstrClientType;
        public string mstrApplicationFeatureActiveMode;
        public bool mblnTableFeatureIsActive;
        public bool mblnIsCore;
        public bool mblnIsActive;
        public bool mblnIsCustomized;
        public string mstrWorkFlowStatusField;
        /// <summary>
        /// These Security flags are separate fields from the Allow flags above, and nothing in this
        /// class combines them.
        /// </summary>
        public bool mblnSecurityAllowAdd;
        public bool mblnSecurityAllowDelete;
        public bool mblnSecurityAllowModify;
        public bool mblnSecurityAllowRead;
        public bool mblnSecurityAllowTabs;
        public bool mblnSecurityApplySessionFilter;
        public string mstrDependentEntities;
    }
}
