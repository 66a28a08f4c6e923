/*
 * Contract for locating, loading and checking the application key file.
 */
namespace WELVAVEX.Common.SecureApp
{
    public interface IValidator
    {
        string Diagnostics();
        string GetKeyFilePath();
        bool IsValid();
        bool IsValid(string product);
    }
}
