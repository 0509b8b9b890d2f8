namespace Dalriria.Core
{
    /// <summary>
    /// The signed-in user's data and the app settings, kept in UserSettings. Signing in is
    /// another part of the client.
    /// </summary>
    public static class UserData
    {
        /// <summary>
        /// The signed-in user's access token, "" when nobody is signed in.
        /// </summary>
        public static string GetAccessToken()
        {
            return UserSettings.Default.AccessToken;
        }

        public static object GetUserSettingsForKey(string key)
        {
            return UserSettings.Default[key];
        }

        public static object GetSettingsForKey(string key)
        {
            return UserSettings.Default[key];
        }
    }
}
