/*
 * Contract for resolving local file paths, either for a given file name or without one.
 */
namespace SQLiteLib
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        string GetLocalFilePath();
    }
}
