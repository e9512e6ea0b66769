using System;
using System.IO;
using System.Windows.Forms;
using ConfigTool;
using Xunit;

namespace Tests
{
    /// <summary>ConfigTool's calls into Windows DLLs, here answered by the stand-ins of stubs/.</summary>
    public class NativeTests
    {
        private static readonly string ConfigToolExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigTool.exe");

        [Fact]
        public void VersionStringsOfConfigToolExe()
        {
            ResourceVersionReader reader = new ResourceVersionReader();
            string error;

            Assert.True(reader.ReadExeFile(ConfigToolExe, out error), error);
            Assert.Equal("ConfigTool.exe", reader.OriginalName);
            Assert.Equal("ConfigTool", reader.ProductName);
            Assert.Equal("1.0.0.0", reader.FileVersion);
        }

        [Fact]
        public void VersionStringsOfAMissingFile()
        {
            ResourceVersionReader reader = new ResourceVersionReader();
            string error;

            Assert.False(reader.ReadExeFile("/nonexistent/Missing.exe", out error));
            Assert.Equal("Unable to open file '/nonexistent/Missing.exe' (2)", error);
            Assert.Equal("", reader.FileVersion);
        }

        [Fact]
        public void RememberedMessageBoxIsNotShown()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            string dir = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, ".shmessageboxcheck"), "ConfigTool\n");
            Environment.SetEnvironmentVariable("HOME", dir);
            try
            {
                bool shown;
                DialogResult result = MessageBoxCheck.Show(IntPtr.Zero, "Text", "Title", MessageBoxButtons.OK, MessageBoxIcon.Information, out shown);

                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(shown);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(dir, true);
            }
        }
    }
}
