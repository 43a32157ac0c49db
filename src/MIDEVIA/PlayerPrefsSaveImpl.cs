/*
 * Implements SaveInterface on top of Unity PlayerPrefs.
 */
namespace MIDEVIA
{
    using UnityEngine;

    public class PlayerPrefsSaveImpl : SaveInterface
    {
        public void SetString(string k,string v)
        {
            PlayerPrefs.SetString(k,v);
        }

        public void SetInt(string k,int v)
        {
            PlayerPrefs.SetInt(k,v);
        }

        public string GetString(string k)
        {
            // Missing keys return null here and int.MinValue in GetInt, so callers can tell absent
            // from empty or 0.
            return PlayerPrefs.HasKey(k)? PlayerPrefs.GetString(k) : null;
        }

        public int GetInt(string k)
        {
            return PlayerPrefs.HasKey(k)? PlayerPrefs.GetInt(k) : int.MinValue;
        }
    }
}
