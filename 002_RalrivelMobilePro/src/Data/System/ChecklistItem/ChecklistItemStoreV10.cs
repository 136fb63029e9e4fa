/*
 * Reads checklist item rows from the ChecklistItem table over a supplied SQLite connection. Rows
 * come back either as dynamic records through the inherited Fetch and FetchMultiple helpers, or as
 * counts and flags from direct SQL. Task and page queries return items in SortSequence order, the
 * count queries report unfinished work on a page, and the sync queries check per-row error and
 * pending-sync columns for a task. Two helpers need no connection: one maps answer format text to
 * its enum, and the other turns a sort sequence into a dotted step number.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Core;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using System.Linq;

namespace Ralrivel.MobilePro.Data.System.ChecklistItem
{
    internal class ChecklistItemStoreV10 : DynamicTableStoreV10
	{
		private const string cstrChecklistItemTableName = "ChecklistItem";

		/// <summary>
		/// Looks up one item by ID through the inherited Fetch and returns its fields keyed by
		/// string.
		/// </summary>
		public Dictionary<string, DynamicTableFieldV10> FetchByID(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistItemID)
		{
			return Fetch(psqlMobileProSqliteConnectionV10, "ChecklistItem", pstrChecklistItemID);
		}

		public List<DynamicTableRecordV10> FetchByIncidentTaskID(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrIncidentTaskID)
		{
			// Sorting by SortSequence returns the task's items in checklist order.
			return FetchMultiple(psqlMobileProSqliteConnectionV10, "ChecklistItem", null, "IncidentTaskID = @IncidentTaskID", new object[]
			{
				pstrIncidentTaskID
			}, "SortSequence ASC");
		}

		public List<DynamicTableRecordV10> FetchByChecklistPageID(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistPageID)
		{
			return FetchMultiple(psqlMobileProSqliteConnectionV10, "ChecklistItem", null, "ChecklistPageID = @ChecklistPageID", new object[]
			{
				pstrChecklistPageID
			}, "SortSequence ASC");
		}

		public static ChecklistItemAnswerFormatType GetChecklistItemAnswerFormatType(string pstrChecklistItemAnswerFromatType)
		{
			// IsDefined with a string matches member names exactly, so different casing or numeric
			// text such as "1" gives Undefined instead of letting Parse throw; a null argument
			// throws.
			if (!Enum.IsDefined(typeof(ChecklistItemAnswerFormatType), pstrChecklistItemAnswerFromatType))
			{
				return ChecklistItemAnswerFormatType.Undefined;
			}
			return (ChecklistItemAnswerFormatType)Enum.Parse(typeof(ChecklistItemAnswerFormatType), pstrChecklistItemAnswerFromatType);
		}

		public bool SyncErrorExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrIncidentTaskID)
		{
			// SUM is NULL when the task has no rows, so the result is read as a nullable int and
			// NULL counts as no error.
			int? valueOfAllReturnedRows = psqlMobileProSqliteConnection.ExecuteScalar<int?>("SELECT SUM(MOBILEPROSYNCERROROCCURRED) FROM ChecklistItem WHERE IncidentTaskID = @ID", new object[]
			{
				pstrIncidentTaskID
			});
			bool result;
			if (valueOfAllReturnedRows.HasValue)
			{
				// For example, flags 0, 1, 0 sum to 1, which gives true.
				result = valueOfAllReturnedRows.Value > 0;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public string FetchSyncErrorMessage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrIncidentTaskID)
		{
			// NULL and empty texts fail the <> '' test; with no ORDER BY, it is not fixed which
			// matching row is returned first.
			return psqlMobileProSqliteConnection.ExecuteScalar<string>("SELECT MOBILEPROSYNCERRORTEXT FROM ChecklistItem WHERE IncidentTaskID = @ID AND MOBILEPROSYNCERRORTEXT <> '' LIMIT 1", new object[]
			{
				pstrIncidentTaskID
			});
		}

		public virtual int FetchIncompletRequiredCountByPage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrChecklistPageID, string pstrFilterClause = null, string pstrFilterParameter = null)
		{
			if (pstrFilterClause == null)
			{
				// Counts the items on a page that are required and not completed, leaving out the
				// Label and SmartAnswer formats.
				return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND IsRequired = 1 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID", new object[]
				{
					pstrChecklistPageID
				});
			}
			// With a filter, the clause is appended after AND and the filter value is passed four
			// times after the page ID, so the clause can use up to four placeholders for it.
			return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND IsRequired = 1 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID" + ((pstrFilterClause == null) ? "" : (" AND " + pstrFilterClause)), new object[]
			{
				pstrChecklistPageID,
				pstrFilterParameter,
				pstrFilterParameter,
				pstrFilterParameter,
				pstrFilterParameter
			});
		}

		public virtual int FetchIncompleteCountByPage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, string pstrChecklistPageID, string pstrFilterClause = null, string pstrFilterParameter = null)
		{
			if (pstrFilterClause == null)
			{
				// Same as the required count but without IsRequired = 1, so optional unfinished
				// items are counted too.
				return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID", new object[]
				{
					pstrChecklistPageID
				});
			}
			return psqlMobileProSqliteConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IsCompleted = 0 AND AnswerFormat <> 'Label' AND AnswerFormat <> 'SmartAnswer' AND ChecklistPageID = @ChecklistPageID" + ((pstrFilterClause == null) ? "" : (" AND " + pstrFilterClause)), new object[]
			{
				pstrChecklistPageID,
				pstrFilterParameter,
				pstrFilterParameter,
				pstrFilterParameter,
				pstrFilterParameter
			});
		}

		public bool IsChecklistDirty(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrIncidentTaskID)
		{
			// A task is dirty when at least one of its items still has MOBILEPROISPENDINGSYNC = 1.
			return psqlMobileProSqliteConnectionV10.ExecuteScalar<int>("SELECT COUNT(*) FROM ChecklistItem WHERE IncidentTaskID = @IncidentTaskID and MOBILEPROISPENDINGSYNC = 1", new object[]
			{
				pstrIncidentTaskID
			}) > 0;
		}

		public List<DynamicTableRecordV10> FetchDirtyChecklistItems(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistPageIDs, string pstrChecklistItemsToExcludeIDs)
		{
			// Both arguments are spliced into IN lists as they are, so callers must pass ID lists
			// already formatted for SQL.
			return FetchMultiple(psqlMobileProSqliteConnectionV10, "ChecklistItem", null, "ChecklistPageID in (" + pstrChecklistPageIDs + ") and ID not in (" + pstrChecklistItemsToExcludeIDs + ")and MOBILEPROISPENDINGSYNC = 1");
		}


		/// <summary>
		/// Build stepnumber from sortsequence. Removes leading zeroes, separates sections with '.'
		/// </summary>
		/// <param name="pstrSortSequence"></param>
		/// <returns></returns>
		public string BuildStepNumberFromSortSequence(string pstrSortSequence)
        {
			string strStepNumber = "";
			int intStepNumberPortion;

			// For example, "A-B-001.002.010" splits into three groups. A value with fewer than
			// three groups throws IndexOutOfRangeException, and any groups after the third are
			// ignored.
			string[] arrSortSequence = pstrSortSequence.Split(new char[1] { '-' });

			// skipping the first two groups and taking only the third
			string[] arrStepNumberString = arrSortSequence[2].Split(new char[1] { '.' });
            foreach (string cstrStepNumberString in arrStepNumberString)
            {
				// Converting to an integer drops leading zeros: "001", "002" and "010" become 1, 2
				// and 10, which builds "1.2.10."; an empty or non-numeric part throws
				// FormatException.
				intStepNumberPortion = Convert.ToInt32(cstrStepNumberString);
				strStepNumber = strStepNumber + intStepNumberPortion + ".";
			}

			// Removes the dot left after the last part, giving "1.2.10".
			return strStepNumber.TrimEnd(new char[] { '.' });
		}
	}
}
