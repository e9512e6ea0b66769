using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using GuideToolAddin.Proxy;

namespace MediaCenterAddin.Proxy
{
    /// <summary>
    /// Creates the client proxies of the add-in's objects. The object names here are the ones
    /// the add-in serves them under.
    /// </summary>
    public static class Instanciator
    {
        public const string TvSetupObjectName = "TvSetup";
        public const string DvbLinkConfigObjectName = "DvbLinkConfig";
        public const string ExtraObjectName = "Extra";

        static TcpClientChannel m_channel = null;

        /// <summary>
        /// The proxies connect only on their first call, so true doesn't mean the add-in is there.
        /// </summary>
        public static bool CreateClient(string hostname, int port, out TvSetupBase tvSetup, out DvbLinkConfigBase dvbLinkConfig, out ExtraBase extraHelper, out string errMsg)
        {
            tvSetup = null;
            dvbLinkConfig = null;
            extraHelper = null;
            errMsg = string.Empty;

            try
            {
                if (m_channel == null)
                {
                    m_channel = new TcpClientChannel();
                    ChannelServices.RegisterChannel(m_channel, false);
                }

                string url = "tcp://" + hostname + ":" + port + "/";
                tvSetup = (TvSetupBase)Activator.GetObject(typeof(TvSetupBase), url + TvSetupObjectName);
                dvbLinkConfig = (DvbLinkConfigBase)Activator.GetObject(typeof(DvbLinkConfigBase), url + DvbLinkConfigObjectName);
                extraHelper = (ExtraBase)Activator.GetObject(typeof(ExtraBase), url + ExtraObjectName);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return false;
            }

            return true;
        }
    }
}
