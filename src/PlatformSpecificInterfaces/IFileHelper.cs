/*
 * Platform hook that maps a file name to a local file path.
 */
namespace fenrator.PlatformSpecificInterfaces
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
