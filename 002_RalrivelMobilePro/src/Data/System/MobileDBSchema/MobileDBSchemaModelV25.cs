/*
 * Extends the V23 model with an on-demand sync date and ID and an entity alias, and uses that
 * alias as the display name when it is set.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV25 : MobileDBSchemaModelV23
    {
        public DateTime mdatLastOnDemandSyncDate;
        public String mstrLastOnDemandSyncID;
        public String mstrEntityAlias;
        /// <summary>
        /// Uses mstrEntityAlias only when it holds non-whitespace text. For example, an alias of "
        /// " or null falls back to mstrEntity.
        /// </summary>
        public override String UserFriendyMobileDBSchemaName { get { 
                string strUserFriendlyName = mstrEntity;
                if (!String.IsNullOrWhiteSpace(mstrEntityAlias))
                    strUserFriendlyName = mstrEntityAlias;
                return strUserFriendlyName;
            } }
    }
}
