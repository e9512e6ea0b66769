/*
 * Displays a message box in a remote add-in from the command line. Main checks and unescapes the
 * text, caption, timeout and optional port. Connect picks the host, and ConnectToAddin creates
 * remoting proxies into the static fields, then polls them until they answer. Only after that does
 * MceMessageBox call ShowMessageBox on the helper proxy. A failure at any step is printed to the
 * console and ends the program without a message box.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;

using MediaCenterAddin.Proxy;
using GuideToolAddin.Proxy;

namespace MceMessageBox
{
    class Program
    {
        /// <summary>
        /// These three proxies are filled together by Instanciator.CreateClient and are null until
        /// ConnectToAddin runs.
        /// </summary>
        static GuideToolAddin.Proxy.TvSetupBase m_tvSetup = null;
        static GuideToolAddin.Proxy.DvbLinkConfigBase m_dvbLinkConfig = null;
        static GuideToolAddin.Proxy.ExtraBase m_extraHelper = null;

        static void Main(string[] args)
        {
            // At least text, caption and timeout are required; the port is the only optional
            // fourth argument.
            if (args.Length < 3)
            {
                Console.WriteLine("Invalid number of parameters");
                Usage();
                return;
            }

            int timeoutInSeconds;
            int serverPort = 6255;

            try
            {
                // int.Parse throws on non-numeric or out-of-range input, and that is caught below
                // so the usage text is printed instead.
                timeoutInSeconds = int.Parse(args[2]);
            }
            catch (Exception)
            {
                Console.WriteLine("Last arguments must be an integer");
                Usage();
                return;
            }

            string text = UnescapeString(args[0]);
            string caption = UnescapeString(args[1]);

            if (args.Length > 3)
            {
                // A fourth argument that fails to parse leaves serverPort at the 6255 default.
                int port;
                if (int.TryParse(UnescapeString(args[3]), out port))
                    serverPort = port;
            }

            // Connect already prints the reason on failure, so Main just exits quietly here.
            if(!Connect(serverPort))
            {
                return;
            }

            MceMessageBox(text, caption, timeoutInSeconds);
        }

        private static string UnescapeString(string s)
        {
            // Only strips a caret that comes directly before >, < or |, so "a ^> b" becomes "a >
            // b" while "^x" and a lone "^" are kept as they are.
            return Regex.Replace(s, @"\^([\>\<\|])", "$1");
        }

        private static void Usage()
        {
            Console.WriteLine();
            Console.WriteLine("USAGE:");
            Console.WriteLine();
            Console.WriteLine("   MceMessageBox  text  caption   timeoutInSeconds");
            Console.WriteLine();
            Console.WriteLine("   For text & caption:");
            Console.WriteLine("      -If containing spaces, surround with double quotes.");
            Console.WriteLine("      -Proper escaping of DOS charactes shall be done.");
            Console.WriteLine("        ><| shall be preceded with a ^");
            Console.WriteLine("        \" shall be preceded with a \\");
        }

        private static void MceMessageBox(string text, string caption, int timeoutInSeconds)
        {
            // Relies on Connect having succeeded, since m_extraHelper is only set when the proxies
            // are created.
            if (!m_extraHelper.ShowMessageBox(text, caption, timeoutInSeconds))
            {
                Console.WriteLine("Unable to display message box: " + text);
            }
        }

        private static bool Connect(int mediaCenterAddinPort)
        {
            // With a debugger attached, the named host is used instead of the local machine.
            if (Debugger.IsAttached)
            {
                return ConnectToAddin("htpc.example", mediaCenterAddinPort);
            }

            return ConnectToAddin("localhost", mediaCenterAddinPort);        
        }

        /// <summary>
        /// Connect to the guide tool addin (it is runnign in media center enviroinment)
        /// </summary>
        /// <param name="serverPort">port the guide tool addin is listening on.</param>
        private static bool ConnectToAddin(string hostname, int serverPort)
        {
            bool bConnected = false;
            bool bSuccess = false;

            string strErrMsg = "";

            // Create proxies.
            if (null == m_tvSetup)
            {
                bSuccess = Instanciator.CreateClient(hostname, serverPort, out m_tvSetup, out m_dvbLinkConfig, out m_extraHelper, out strErrMsg);

                if (false == bSuccess)
                {
                    Console.WriteLine("Failed to create TV Setup Helper: " + strErrMsg);
                    return bConnected;
                }
            }

            // Wait for the proxy to connect (wait for up to 10 seconds)
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // Retries every 100 ms for up to 10 seconds, which is about 100 attempts, before
            // giving up.
            while (timer.ElapsedMilliseconds < 10000)
            {
                try
                {
                    // If proxy is not connected, calling GetLastError will cause exception
                    m_tvSetup.GetLastError();
                    m_extraHelper.GetLastError();
                    bSuccess = true;
                    break;
                }
                catch (Exception exception)
                {
                    bSuccess = false;
                    // Only the last exception's message is kept, so that is what gets reported if
                    // all attempts fail.
                    strErrMsg = exception.Message;
                }
                Thread.Sleep(100);
            }

            // Nothing to do if connection was not established
            if (false == bSuccess)
            {
                Console.WriteLine("Unable to connect to addin: " + strErrMsg);
                return bConnected;
            }

            bConnected = true;

            return bConnected;
        }
    }
}
