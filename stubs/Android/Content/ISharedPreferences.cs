// Stand-in for Mono.Android's Android.Content.ISharedPreferences (not the real thing).
namespace Android.Content
{
    /// <summary>
    /// Android's interface also has GetBoolean, Contains and more.
    /// </summary>
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        bool Commit();
    }
}
