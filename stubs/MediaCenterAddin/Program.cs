// Stand-in for the Media Center add-in (a host program this machine lacks): serves the add-in's
// objects over .NET Remoting on loopback, and prints the message boxes it is asked to show.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

using GuideToolAddin.Proxy;
using MediaCenterAddin.Proxy;

namespace MediaCenterAddin
{
    class TvSetup : TvSetupBase
    {
        public override string GetLastError()
        {
            return string.Empty;
        }
    }

    class DvbLinkConfig : DvbLinkConfigBase
    {
    }

    class Extra : ExtraBase
    {
        string m_lastError = string.Empty;

        public override string GetLastError()
        {
            return m_lastError;
        }

        public override bool ShowMessageBox(string text, string caption, int timeoutInSeconds)
        {
            if (timeoutInSeconds < 0)
            {
                m_lastError = "Invalid timeout: " + timeoutInSeconds;
                Console.WriteLine("Message box refused: " + m_lastError);
                return false;
            }
            m_lastError = string.Empty;
            Console.WriteLine("Message box: caption '" + caption + "', text '" + text + "', timeout " + timeoutInSeconds + " s");
            return true;
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 6255;

            Hashtable properties = new Hashtable();
            properties["port"] = port;
            properties["bindTo"] = "127.0.0.1";
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, null), false);

            RemotingServices.Marshal(new TvSetup(), Instanciator.TvSetupObjectName);
            RemotingServices.Marshal(new DvbLinkConfig(), Instanciator.DvbLinkConfigObjectName);
            RemotingServices.Marshal(new Extra(), Instanciator.ExtraObjectName);

            Console.WriteLine("Media Center add-in stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
