/*
 * Calls ConfigTool's ResourceVersionReader and MessageBoxCheck directly and checks their results.
 * The version tests read the built ConfigTool.exe, a patched temporary copy of it and a path that
 * doesn't exist. The message-box test points HOME at a temporary folder holding a remembered
 * answer and restores it afterwards.
 */
using System;
using System.IO;
using System.Text;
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

            // The error text becomes the assertion message, so a failed read shows why.
            Assert.True(reader.ReadExeFile(ConfigToolExe, out error), error);
            Assert.Equal("ConfigTool.exe", reader.OriginalName);
            Assert.Equal("ConfigTool", reader.ProductName);
            Assert.Equal("1.0.0.0", reader.FileVersion);
        }

        [Fact]
        public void VersionStringWithAnEmptyValue()
        {
            // ConfigTool.exe's LegalCopyright entry (40 bytes) made a LegalTrademarks entry with no
            // value: 6 bytes of header and the 15-character key, then 2 bytes of padding.
            byte[] exe = File.ReadAllBytes(ConfigToolExe);
            byte[] entry = Encoding.Unicode.GetBytes("\u0028\u0002\u0001LegalCopyright\0 \0");
            byte[] empty = Encoding.Unicode.GetBytes("\u0026\0\u0001LegalTrademarks\0\0");
            // BitConverter.ToString writes each byte as two hex digits and a dash, so a character
            // index divided by 3 is a byte offset: a match at character 300 is byte 100.
            int at = BitConverter.ToString(exe).IndexOf(BitConverter.ToString(entry), StringComparison.Ordinal) / 3;
            // Both arrays are 20 UTF-16 characters, 40 bytes, so the overwrite keeps the file size
            // and every later offset unchanged.
            empty.CopyTo(exe, at);
            // A fresh random name per run keeps the patched copy apart from the built file and
            // from other runs.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllBytes(file, exe);
            try
            {
                ResourceVersionReader reader = new ResourceVersionReader();
                string error;

                Assert.True(reader.ReadExeFile(file, out error), error);
                Assert.Equal("", reader.LegalTrademarks);
                // OriginalName still being read shows that one empty value doesn't stop the other
                // strings from being read.
                Assert.Equal("ConfigTool.exe", reader.OriginalName);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void VersionStringsOfAMissingFile()
        {
            ResourceVersionReader reader = new ResourceVersionReader();
            string error;

            Assert.False(reader.ReadExeFile("/nonexistent/Missing.exe", out error));
            // The message gives the path in quotes and a code in parentheses, and FileVersion is
            // left empty when the read fails.
            Assert.Equal("Unable to open file '/nonexistent/Missing.exe' (2)", error);
            Assert.Equal("", reader.FileVersion);
        }

        [Fact]
        public void RememberedMessageBoxIsNotShown()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            string dir = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The remembered line joins ConfigTool, the caption and the text of the first box
            // below, so only that box matches it.
            File.WriteAllText(Path.Combine(dir, ".shmessageboxcheck"), "ConfigTool.Title.Text\n");
            Environment.SetEnvironmentVariable("HOME", dir);
            try
            {
                bool shown;
                // The matching box is not shown: Show returns Cancel and reports shown as false.
                DialogResult result = MessageBoxCheck.Show(IntPtr.Zero, "Text", "Title", MessageBoxButtons.OK, MessageBoxIcon.Information, out shown);

                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(shown);

                // Another box is still shown; with no answer on the terminal, it is closed.
                result = MessageBoxCheck.Show(IntPtr.Zero, "Other text", "Title", MessageBoxButtons.OK, MessageBoxIcon.Error, out shown);
                Assert.Equal(DialogResult.OK, result);
                Assert.True(shown);
            }
            finally
            {
                // HOME is restored before the folder is deleted, so later code sees the real one.
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(dir, true);
            }
        }
    }
}
