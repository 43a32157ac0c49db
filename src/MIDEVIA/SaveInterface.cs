/*
 * Contract for a key-value store of strings and integers.
 */
namespace MIDEVIA
{
    public interface SaveInterface
    {
        void SetString(string k, string v);

        void SetInt(string k, int v);

        string GetString(string k);

        int GetInt(string k);
    }
}
