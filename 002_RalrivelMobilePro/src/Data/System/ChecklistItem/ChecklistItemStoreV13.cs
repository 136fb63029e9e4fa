namespace Ralrivel.MobilePro.Data.System.ChecklistItem
{
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Core;
    using global::System.Collections.Generic;
    using global::System.IO;

    /// <summary>
    /// Database interaction class for Checklist Item v13
    /// Version Number - 161, 165, 167, 168, 169, 171, 173, 177, 179, 183, 185, v192, v195, v196, v197, v202
    /// Version Note - Version 160, added SmartAnswer to unsupported answer Items from Query Spec
    /// Version Note - Version 167, Added SmartAnswerTemplate clause to all queries.
    /// Version Note - Version 179, Add parameter to filter the query for a given field and value
    /// Version Note - Version 185, Added SortOrder, IsSkipped fields to payload
    /// Version Note - Version 192, Added SubQuestionCaption field to payload
    /// Version Note - Version 195, Added AnswerValidationModel fields to payload
    /// Version Note - Version 196, Added AnswerDefault field to payload
    /// Version Note - Version 197, Added children json field to payload
    /// Version Note - Version 202, Added SkippedReason field to payload
    /// </summary>
    internal class ChecklistItemStoreV13 : ChecklistItemStoreV10
    {
        /// <summary>
        /// Fetch the number of incomplete required Checklist Items by Checklist Page ID.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnection">database connection</param>
        /// <param name="pstrChecklistPageID">the Checklist Page this Checklist Item belongs to</param>
        /// <param name="pstrFilterClause">filter clause; if not null, the field and value to filter the checklist items query</param>
        /// <param name="pstrFilterParameter">filter parameter, used when filter clause is not null</param>
        /// <returns>the number of incomplete required Checklist Items</returns>
        public override int FetchIncompletRequiredCountByPage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrChecklistPageID, string pstrFilterClause=null, string pstrFilterParameter = null)
        {
            // Label and SmartAnswer rows are never counted, nor are SmartAnswerTemplate rows,
            // because none of them can be answered on the page. The filter parameter is ignored on
            // this path.
            if (pstrFilterClause == null)
                return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND IsRequired = 1 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID AND SmartAnswerTemplate = 0 ", pstrChecklistPageID);
            else
                return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND IsRequired = 1 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID AND SmartAnswerTemplate = 0 " + (pstrFilterClause == null ? "" : " AND " + pstrFilterClause), pstrChecklistPageID, pstrFilterParameter, pstrFilterParameter, pstrFilterParameter, pstrFilterParameter);
        }

        /// <summary>
        /// Fetch the number of incomplete Checklist Items by Checklist Page ID.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnection">database connection</param>
        /// <param name="pstrChecklistPageID">the Checklist Page this Checklist Item belongs to</param>
        /// <param name="pstrFilterClause">filter clause; if not null, the field and value to filter the checklist items query</param>
        /// <param name="pstrFilterParameter">filter parameter, used when filter clause is not null</param>
        /// <returns>the number of incomplete Checklist Items</returns>
        public override int FetchIncompleteCountByPage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrChecklistPageID, string pstrFilterClause = null, string pstrFilterParameter = null)
        {
            // Only IsCompleted is tested here, so optional items count as well. Label, SmartAnswer
            // and template rows are still left out, matching the required count.
            if (pstrFilterClause == null)
                return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID AND SmartAnswerTemplate = 0 ", pstrChecklistPageID);
            else
                return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID AND SmartAnswerTemplate = 0 " + (pstrFilterClause == null ? "" : " AND " + pstrFilterClause), pstrChecklistPageID, pstrFilterParameter, pstrFilterParameter, pstrFilterParameter, pstrFilterParameter);
        }
    }
}
