namespace Dalriria.Tests
{
    using Dalriria.Core;
    using System.Collections.Generic;
    using System.Drawing;
    using Xunit;

    public class TrayIconTests
    {
        // NotifyManager needs WPF, so it is not loaded here; this opens its icons the way its
        // GetNotifyIcon does, from every folder it can pick: small at 96 DPI, big at any other, and
        // the IconsWin7 ones on Windows 7.
        [Theory]
        [InlineData("Dalriria.Resources.Icons.small.")]
        [InlineData("Dalriria.Resources.Icons.big.")]
        [InlineData("Dalriria.Resources.IconsWin7.small.")]
        [InlineData("Dalriria.Resources.IconsWin7.big.")]
        public void EveryIconNotifyManagerAsksForOpensAt32x32(string folder)
        {
            var names = new List<string> { "Kangroo.ico", "business.ico", "upload.ico", "uploading.uploading_done.ico" };
            for (int frame = 0; frame <= 10; frame++)
            {
                names.Add(string.Format("uploading.uploading_{0}.ico", frame.ToString("00")));
            }

            foreach (var name in names)
            {
                using (var stream = typeof(UserSettings).Assembly.GetManifestResourceStream(folder + name))
                {
                    Assert.True(stream != null, folder + name);
                    Assert.Equal(new Size(32, 32), new Icon(stream, 32, 32).Size);
                }
            }
        }
    }
}
