/*
 * Abstracts reading and writing whole files as bytes, by file name.
 */
namespace garderen.Interfaces
{
    public interface IFileService
    {
        void WriteAllBytes(string filename, byte[] bytes);

        byte[] ReadAllBytes(string filename);
    }
}
