using System.IO;
using SQLiteLib;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Names the files of the demo store (MelsazoDemo) in the app's private files folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        private const string DEMO_DB_FILE_NAME = "MelsazoDemo.db3";

        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, filename);
        }

        public string GetLocalFilePath()
        {
            return GetLocalFilePath(DEMO_DB_FILE_NAME);
        }
    }
}
