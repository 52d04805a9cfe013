/*
 * Abstracts translation lookup by key and access to a platform context object.
 */
namespace garderen
{
    public interface ITranslateService
    {
        object GetContext();

        string Translate(string key);
    }
}
