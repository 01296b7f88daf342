/*
 * Declares text and stream file access by file name; overWrite defaults to true and the path
 * arguments default to empty strings.
 */
using System.IO;

namespace footprint
{
    public interface IFileManager
    {
        bool SaveText(string filename, string text, bool overWrite = true);
        string LoadText(string filename);
        Stream LoadFile(string filename);
        bool exist(string filename, string path="");
        bool delete(string filename, string documentsPath="");
        string getFullPath();
    }
}
