namespace Dalriria.Core
{
    using System.Configuration;

    public sealed class UserSettings : ApplicationSettingsBase
    {
        public static UserSettings Default { get; } = (UserSettings)Synchronized(new UserSettings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TeamSelected
        {
            get { return (bool)this["TeamSelected"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AccessToken
        {
            get { return (string)this["AccessToken"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Verified
        {
            get { return (bool)this["Verified"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("CopyURLAfterUpload")]
        public JSPostUploadAction UploadAction
        {
            get { return (JSPostUploadAction)this["UploadAction"]; }
        }
    }
}
