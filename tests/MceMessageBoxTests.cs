using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MceMessageBox.exe run as a child process against the Media Center add-in stand-in of stubs/,
    /// started on a free loopback port.
    /// </summary>
    public class MceMessageBoxTests : IDisposable
    {
        private readonly int m_port;
        private readonly Process m_addin;

        public MceMessageBoxTests()
        {
            // Binding port 0 lets the system choose an unused port, which is read back and
            // released for the add-in to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            m_addin = Start("MediaCenterAddin.exe", m_port.ToString());
            // Reading this line blocks until the add-in reports it is listening, so no test
            // connects too early.
            Assert.StartsWith("Media Center add-in stand-in listening", m_addin.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            m_addin.Kill();
            m_addin.Dispose();
        }

        private static Process Start(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        private static string Run(string arguments)
        {
            using (Process process = Start("MceMessageBox.exe", arguments))
            {
                // Output is read to the end before waiting, since a child blocked on a full
                // redirected pipe would never exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void TheAddinShowsTheMessage()
        {
            string output = Run("\"Recording ^> done\" \"Guide tool\" 15 " + m_port);

            Assert.Equal("", output);
            // The add-in reports the text without the caret that precedes the > in the argument.
            Assert.Equal("Message box: caption 'Guide tool', text 'Recording > done', timeout 15 s", m_addin.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Each test runs MceMessageBox.exe against its own add-in process and checks what both
        /// print. The constructor finds a free loopback port, starts the add-in there and waits for
        /// its first line. Each test then runs the tool with that port and reads its whole output.
        /// xUnit builds a new instance per test, and Dispose kills that add-in.
        /// </summary>
        [Fact]
        public void ARefusedBoxIsReported()
        {
            // -1 passes as an integer, so no usage is printed, but the box is refused and the
            // message names its text.
            Assert.Equal("Unable to display message box: text\n", Run("text caption -1 " + m_port));
        }

        [Theory]
        [InlineData("text caption", "Invalid number of parameters\n")]
        [InlineData("text caption soon", "Last arguments must be an integer\n")]
        public void BadArgumentsPrintTheUsage(string arguments, string message)
        {
            string output = Run(arguments);

            Assert.StartsWith(message, output);
            Assert.Contains("MceMessageBox  text  caption   timeoutInSeconds", output);
        }
    }
}
