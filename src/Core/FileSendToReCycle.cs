using Microsoft.VisualBasic.FileIO;

namespace BelveNex.Plugins.File.Runtime.Core
{
    /// <summary>
    /// Sends a file or a folder with its contents to the recycle bin instead of deleting it for good.
    /// </summary>
    public static class FileSendToReCycle
    {
        public static void Send(string path)
        {
            if (System.IO.Directory.Exists(path))
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
