using System;

namespace GuideToolAddin.Proxy
{
    /// <summary>
    /// Helpers of the add-in, reached through .NET Remoting.
    /// </summary>
    public abstract class ExtraBase : MarshalByRefObject
    {
        public abstract string GetLastError();

        /// <summary>
        /// Shows a message box in Media Center. Returns false when it can't be shown; GetLastError
        /// then says why.
        /// </summary>
        public abstract bool ShowMessageBox(string text, string caption, int timeoutInSeconds);
    }
}
