/*
 * Reads and writes whole files by name inside the application's private data directory. Each call
 * resolves the directory from the package info and joins it with the given file name.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Media;
using garderen.Interfaces;
using Java.IO;

namespace garderen.Droid.Dependency
{
    public class FileService : IFileService
    {
        public byte[] ReadAllBytes(string filename)
        {
	    // The file name is appended after a slash, so a name containing slashes points into
	    // subfolders.
	    string path = string.Format ("{0}/{1}",GetDataDir(), filename); 
            Java.IO.File file = new Java.IO.File(path);
	    Java.IO.FileInputStream fileInputStream = new Java.IO.FileInputStream(file);
	    int lengthBytes = 1024, count = 0;
            byte[] aux = new byte[lengthBytes];
            List<byte> bytes = new List<byte>();

            // The file is read in 1024-byte chunks, and only the count actually read from each
            // chunk is copied, so the last partial chunk adds no stale bytes.
            while ((count = fileInputStream.Read(aux, 0, aux.Length)) > 0)
            {
                bytes.AddRange(aux.Take(count));
            }

            fileInputStream.Close();

            return bytes.ToArray();
        }

        public void WriteAllBytes(string filename, byte[] bytes)
        {
	    string path = string.Format ("{0}/{1}",GetDataDir(), filename);
	    Java.IO.File file = new Java.IO.File(path);
      
            MediaScannerConnection.ScanFile(Application.Context, new string[] { path }, null, null);
            // Opening the stream without append replaces any existing content of the file.
            Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(file);
            outputStream.Write(bytes);
            outputStream.Close();
        }

       /// <summary>
       /// Asks the package manager for this app's data directory on each call.
       /// </summary>
       private string GetDataDir(){    
            return Android.App.Application.Context.PackageManager.GetPackageInfo(
                Android.App.Application.Context.PackageName, 0).ApplicationInfo.DataDir;
        }
    
    }
}
