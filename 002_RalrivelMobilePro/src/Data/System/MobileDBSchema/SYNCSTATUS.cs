/*
 * Defines compile-time string constants for the sync states pending, error, syncing and synced.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class SYNCSTATUS
    {
        public const String PENDING = "PENDING";
        public const String ERROR = "ERROR";
        public const String SYNCING = "SYNCING";
        public const String SYNCED = "";
    }
}
