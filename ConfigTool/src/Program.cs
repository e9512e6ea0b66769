using System;
using System.Windows.Forms;

namespace ConfigTool
{
    static class Program
    {
        /// <summary>
        /// Name of the source's settings file, in Config.GetDataPath().
        /// </summary>
        const string SETTINGS_FILE_NAME = "settings.xml";

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The constructor shows its own message on failure; FTest is resolved last, so it is
            // set only when everything before it succeeded.
            new BridgeConfig.Configuration();
            if (BridgeConfig.Configuration.FTest == null)
                return;

            string settingsFile = Config.GetDataPath() + SETTINGS_FILE_NAME;
            Config.UpgradeConfigFile(settingsFile);

            Application.Run(new WndMain(settingsFile));
        }
    }
}
