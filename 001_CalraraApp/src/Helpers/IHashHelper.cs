/*
 * Declares hashing a string and checking a string against a stored hash.
 */
namespace Calrara.App.Helpers
{
    public interface IHashHelper
    {
        string GetHashString(string s);
        bool CompareHashWithString(string hash, string s);
    }
}
