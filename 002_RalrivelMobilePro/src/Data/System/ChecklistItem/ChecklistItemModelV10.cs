/*
 * Defines the column names of the ChecklistItem table as string constants, each equal to its own
 * name, so code can refer to columns such as SortSequence, IsCompleted or AnswerFormat without
 * retyping literals. The class holds no state or behaviour, and its values match the column names
 * that the checklist item store uses in its SQL.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Core;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;

namespace Ralrivel.MobilePro.Data.System.ChecklistItem
{
    internal class ChecklistItemModelV10
	{
		public const string ID = "ID";

		public const string IncidentTaskID = "IncidentTaskID";

		public const string ChecklistPageID = "ChecklistPageID";

		public const string ParentChecklistItemID = "ParentChecklistItemID";

		public const string CategoryCode = "CategoryCode";

		/// <summary>
		/// A dotted step number of the form that BuildStepNumberFromSortSequence derives from
		/// SortSequence.
		/// </summary>
		public const string StepNumber = "StepNumber";

		public const string TaskDescription = "TaskDescription";

		public const string Notes = "Notes";

		/// <summary>
		/// Text is parsed by exact member name into ChecklistItemAnswerFormatType; the 'Label' and
		/// 'SmartAnswer' formats are left out of the store's incomplete counts.
		/// </summary>
		public const string AnswerFormat = "AnswerFormat";

		public const string AllowedValues = "AllowedValues";

		/// <summary>
		/// Required counts test this for 1 together with IsCompleted = 0.
		/// </summary>
		public const string IsRequired = "IsRequired";

		public const string IsDeliverable = "IsDeliverable";

		public const string IsHeader = "IsHeader";

		public const string IsRepeatable = "IsRepeatable";

		public const string RepeatLabel = "RepeatLabel";

		public const string SmartAnswer = "SmartAnswer";

		public const string IsCustomerRequired = "IsCustomerRequired";

		public const string ChecklistTemplateItemRecord = "ChecklistTemplateItemRecord";

		public const string Value = "Value";

		public const string DocumentIndex = "DocumentIndex";

		public const string IsCompleted = "IsCompleted";

		public const string Status = "Status";

		public const string IsReceived = "IsReceived";

		public const string CreateDate = "CreateDate";

		public const string ModifyDate = "ModifyDate";

		public const string ModifiedByUser = "ModifiedByUser";

		public const string IsRejected = "IsRejected";

		public const string PerformSync = "PerformSync";

		public const string CopiedFromChecklistItemID = "CopiedFromChecklistItemID";

		public const string HelpDocumentIndex = "HelpDocumentIndex";

		public const string HelpText = "HelpText";

		/// <summary>
		/// Task and page queries return items in ascending order of this column.
		/// </summary>
		public const string SortSequence = "SortSequence";

		public const string SmartAnswerTemplate = "SmartAnswerTemplate";
	}
}
