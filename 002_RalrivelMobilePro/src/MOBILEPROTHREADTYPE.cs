/*
 * Two enums: which kind of thread work runs on, plus Unknown, and whether a server data sync is
 * scheduled or immediate.
 */
namespace Ralrivel.MobilePro
{
    public enum MOBILEPROTHREADTYPE
    {
        UIMainThread,
        ServerSync,
        LookupServerSync,
        InitialExtendedSync,
        AttachmentSync,
        ServerSchemaAndMetaDataSync,
        Unknown
    }
    public enum SERVERDATASYNCTYPE
    {
        ScheduledBackgroundSync,
        ImmediateBackgroundSync,
        ImmediateManualSync
    }
}
