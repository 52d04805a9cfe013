/*
 * Forwards file reads and writes, through a lazily created single instance, to the IFileService in
 * Service. Service must be set before the first call, or the call throws NullReferenceException.
 */
using garderen.Interfaces;

namespace garderen.Helpers
{
    /// <summary>
    /// Helper for handling platform specific actions
    /// </summary>
    public class FileHelper
    {
        private static FileHelper _instance;

        private FileHelper()
        {
        }

        public static IFileService Service { get; set; }

        public static FileHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FileHelper();
                }

                return _instance;
            }
        }

        public void WriteAllBytes(string filename, byte[] bytes)
        {
            FileHelper.Service.WriteAllBytes(filename, bytes);
        }

        public byte[] ReadAllBytes(string filename)
        {
            return FileHelper.Service.ReadAllBytes(filename);
        }
    }
}
