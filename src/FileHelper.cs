/*
 * Builds full paths for file names inside the app's MAUI data directory; nothing is created or
 * checked.
 */
using System.IO;

using fenrator.PlatformSpecificInterfaces;

namespace fenrator
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, filename);
        }
    }
}
