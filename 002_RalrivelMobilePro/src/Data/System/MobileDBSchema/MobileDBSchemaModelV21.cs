/*
 * Extends the V15 model with three Boolean flags (active, required and referenced), each
 * defaulting to false.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV21 : MobileDBSchemaModelV15
    {
        public Boolean mblnIsActive;
        public Boolean mblnIsRequired;
        public Boolean mblnIsReferenced;
    }
}
