namespace Dalriria.Tests
{
    using Dalriria.Core;
    using Dalriria.Core.Helpers;
    using System.IO;
    using Xunit;

    public class DropTests
    {
        [Fact]
        public void ValidateUrlTellsUrlsFromText()
        {
            Assert.True(JSHelperFuncs.ValidateUrl("https://example.com/a?b=c"));
            Assert.True(JSHelperFuncs.ValidateUrl("http://example.com"));
            Assert.False(JSHelperFuncs.ValidateUrl("ftp://example.com/file"));
            Assert.False(JSHelperFuncs.ValidateUrl("http://example.com is where the notes are"));
            Assert.False(JSHelperFuncs.ValidateUrl("a note to share"));
            Assert.False(JSHelperFuncs.ValidateUrl(""));
        }

        [Fact]
        public void NoteAndScreenshotPathsAreWindowsFileNamesInTheTempFolder()
        {
            string note = JSHelperFuncs.GetNoteFileName();
            string screenshot = JSHelperFuncs.GetScreenshotName(true);

            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(note) + Path.DirectorySeparatorChar);
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(screenshot) + Path.DirectorySeparatorChar);
            Assert.EndsWith(".txt", note);
            Assert.EndsWith(".png", screenshot);
            foreach (var name in new[] { Path.GetFileName(note), Path.GetFileName(screenshot), JSHelperFuncs.GetScreenshotName(false) })
            {
                Assert.Equal(-1, name.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }));
            }
        }

        [Fact]
        public void SettingsUnboxToTheTypesTheDropCastsThemTo()
        {
            Assert.Equal(JSPostUploadAction.CopyURLAfterUpload, (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction"));
            Assert.False((bool)UserData.GetUserSettingsForKey("Verified"));
            Assert.Equal("", UserData.GetAccessToken());
        }
    }
}
