/*
 * Extends the V10 schema model with a SQLite record-delete statement string.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV11 : MobileDBSchemaModelV10
    {
        public String mstrSQLiteRecordDeleteStatement;
    }
}
