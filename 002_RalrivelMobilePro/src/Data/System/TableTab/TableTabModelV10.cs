namespace Ralrivel.MobilePro.Data.System.TableTab
{
    using global::System;


    /// <summary>
    /// Table Tab Model class
    /// </summary>
    public class TableTabModelV10
    {
        #region Members
        #region ExposedFields

        /// <summary>
        /// Guid id of the table tab
        /// </summary>
        public Guid mguidID { get; set; } = Guid.Empty;

        /// <summary>
        /// The object name mapped to the tab
        /// </summary>
        public string mstrObjectName { get; set; }

        /// <summary>
        /// Tab name
        /// </summary>
        public string mstrTabName { get; set; }

        /// <summary>
        /// The query to run to get the tab data
        /// </summary>
        public string mstrQuery { get; set; } = string.Empty;

        /// <summary>
        /// Apply the session filter.
        /// </summary>
        public bool mblnApplySessionFilter { get; set; }

        /// <summary>
        /// The display label
        /// </summary>
        public string mstrDisplayLabel { get; set; } = "All Records";

        /// <summary>
        /// Record create date
        /// </summary>
        public DateTime mdatCreateDate { get; set; }

        /// <summary>
        /// Record modified date
        /// </summary>
        public DateTime mdatModifyDate { get; set; }

        /// <summary>
        /// Hidden flag
        /// </summary>
        public bool mblnHidden { get; set; }

        /// <summary>
        /// Tab order
        /// </summary>
        public int mintTabOrder { get; set; }

        /// <summary>
        /// The codebehind assembly
        /// </summary>
        public string mstrCodeBehindAssembly { get; set; }

        /// <summary>
        /// Active flag
        /// </summary>
        public bool mblnIsActive { get; set; }

        /// <summary>
        /// Core flag
        /// </summary>
        public bool mblnIsCore { get; set; }

        /// <summary>
        /// Customized flag
        /// </summary>
        public bool mblnIsCustomized { get; set; }
        #endregion
        #endregion

    }
}
