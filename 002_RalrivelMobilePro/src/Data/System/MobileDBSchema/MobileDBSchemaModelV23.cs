/*
 * Extends the V21 model with one SQL statement string for record description text.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV23 : MobileDBSchemaModelV21
    {
        public String mstrRecordDescriptionTextSqlStatement;
    }
}
