using System;

namespace Ralrivel.MobilePro.Data.DeletedRecordLog
{
	///<summary>
	///
	///<para>Class:  DeletedRecordLogModelV23</para>
	///
	///<para>Description:  Model for DeletedRecordLog Table</para>
    ///
	///</summary>
    public class DeletedRecordLogModelV23
    {
        /// <summary>
        /// ID
        /// </summary>
        public Int32? mintID = null;

        /// <summary>
        /// CreateDate
        /// </summary>
        public DateTime mdatCreateDate = DateTime.UtcNow;

        /// <summary>
        /// DeletedRecordID
        /// </summary>
        public String mstrDeletedRecordID = String.Empty;

        /// <summary>
        /// RecordDescription
        /// </summary>
        public String mstrRecordDescription = String.Empty;

        /// <summary>
        /// RecordDeletionType
        /// </summary>
        public RecordDeletionType menmRecordDeletionType = RecordDeletionType.DeletedByMobileProUser;

        /// <summary>
        /// DeletedTable
        /// </summary>
        public String mstrDeletedTable = String.Empty;

        /// <summary>
        /// DeletedEntity
        /// </summary>
        public String mstrDeletedEntity = String.Empty;
    }
}
