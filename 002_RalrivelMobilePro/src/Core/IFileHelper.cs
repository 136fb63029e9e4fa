/*
 * Contract returning two platform folder paths: local application data and export.
 */
namespace Ralrivel.MobilePro.Core
{
    public interface IFileHelper
    {
        string GetLocalApplicationDataPath();
        string GetExportFolderPath();
    }
}
