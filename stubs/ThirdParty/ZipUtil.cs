// Stands in for the UnityZip native plugin's ZipUtil: unpacks with System.IO.Compression, overwriting files already there.
using System.IO.Compression;

public static class ZipUtil
{
    public static void Unzip(string zipFilePath, string location) { ZipFile.ExtractToDirectory(zipFilePath, location, true); }
}
