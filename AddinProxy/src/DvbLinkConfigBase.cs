using System;

namespace GuideToolAddin.Proxy
{
    /// <summary>
    /// Configuration side of the add-in, reached through .NET Remoting.
    /// </summary>
    public abstract class DvbLinkConfigBase : MarshalByRefObject
    {
    }
}
