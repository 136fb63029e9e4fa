/*
 * Plain data holder for a foreign-key link from a table column to a referenced table column, with
 * an ID and creation and modification timestamps.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchemaColumnFKReference
{
    class MobileDBSchemaColumnFKReferenceModelV17
    {
        
            public string mstrID;
            public string mstrTableName;
            public string mstrColumnName;
            public string mstrReferencedTableName;
            public string mstrReferencedColumnName;
            public DateTime mdatCreateDate;
            public DateTime mdatModifyDate;
        

    }
}
