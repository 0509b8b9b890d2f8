namespace Dalriria.Core.Helpers
{
    using System;
    using System.Globalization;
    using System.IO;

    public static class JSHelperFuncs
    {
        /// <summary>
        /// True for a well-formed absolute http or https URL, so text with spaces in it is not one.
        /// </summary>
        public static bool ValidateUrl(string text)
        {
            Uri uri;
            return Uri.IsWellFormedUriString(text, UriKind.Absolute) &&
                Uri.TryCreate(text, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static string GetNoteFileName()
        {
            return Path.Combine(Path.GetTempPath(), "Note " + TimeStamp() + ".txt");
        }

        public static string GetScreenshotName(bool fullPath)
        {
            string name = "Screenshot " + TimeStamp() + ".png";
            return fullPath ? Path.Combine(Path.GetTempPath(), name) : name;
        }

        // Milliseconds keep two drops in one second apart; no character in it is refused in a
        // Windows file name.
        private static string TimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
