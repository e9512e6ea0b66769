using System;

namespace GuideToolAddin.Proxy
{
    /// <summary>
    /// TV setup side of the add-in, reached through .NET Remoting. The add-in serves the concrete
    /// object; clients get a proxy from MediaCenterAddin.Proxy.Instanciator.
    /// </summary>
    public abstract class TvSetupBase : MarshalByRefObject
    {
        [Serializable]
        public class WmisLineup
        {
            public string Name;
        }

        public abstract string GetLastError();
    }
}
