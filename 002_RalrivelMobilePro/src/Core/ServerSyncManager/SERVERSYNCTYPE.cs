/*
 * Kinds of server sync; ServerSyncManagerV15 and V25 branch on Initial.
 */
namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    public enum SERVERSYNCTYPE
    {
        Initial, Differential, Full, Lookup, SchemaAndMetadata, InitialExtended, Attachment, ChildFull, InitialHistory, History, OnDemand
    }
}
