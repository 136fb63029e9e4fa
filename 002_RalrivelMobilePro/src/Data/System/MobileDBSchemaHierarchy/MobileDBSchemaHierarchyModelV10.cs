using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchemaHierarchy
{
	/// <summary>
	/// This class holds the representation of sqlite table MobileDBSchemaHierarchy store as an object
	/// </summary>
	internal class MobileDBSchemaHierarchyModelV10
	{
		/// <summary>
		/// Mirrors one MobileDBSchemaHierarchy row: a parent table name linked to a child table
		/// name.
		/// </summary>
		public string mstrID;
		public string mstrParentMobileDBSchemaName;
		public string mstrChildMobileDBSchemaName;
		public DateTime mdatCreateDate;
		public DateTime mdatModifyDate;

	}
}
