using UnityEngine;

// The game's save data: a front over PlayerPrefs, so every value lives in PlayerPrefs under its own key.
public static class SaveSystem
{
    // The engine reads PlayerPrefs when it starts, so there is nothing more to open.
    public static void initialize()
    {
    }

    public static int get_int(string key, int default_value)
    {
        return PlayerPrefs.GetInt(key, default_value);
    }

    public static void set_int(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static float get_float(string key, float default_value)
    {
        return PlayerPrefs.GetFloat(key, default_value);
    }

    public static void set_float(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static string get_string(string key, string default_value)
    {
        return PlayerPrefs.GetString(key, default_value);
    }

    public static void set_string(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static bool has_key(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void delete_key(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    // Writes the save data out.
    public static void save_game_state()
    {
        PlayerPrefs.Save();
    }

    public static void delete_all_save_data()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
