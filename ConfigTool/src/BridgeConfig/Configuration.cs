/*
 * Reads the source folder, source name and root folder from ConfigTool.Config, then finds the
 * source's template type in the XML configuration file under that root. It maps the template to a
 * source type and a set of product strings held in static fields. It then loads Bridge.dll from
 * the source folder and binds four of its exports to public static delegates. Callers construct a
 * Configuration once and then use the static getters and delegates, since nothing is filled in
 * until that constructor runs. Any failed check shows a message box and stops the setup part way.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;

namespace BridgeConfig
{
    /// <summary>
    /// All state is static, so every instance shares it, and constructing a second instance
    /// overwrites what the first one set.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The source type is chosen from the template text in the constructor. Hdpvr is 0, so it
        /// is also the value GetSourceType returns before any constructor has assigned the field.
        /// </summary>
        public enum eSourceType
        {
            Hdpvr = 0,
            AtscQam,
            ZeeVee,
            Hddvr,
            Colossus,
            Unknown
        }

        const string RKEY_DVB_LINK_X64_PATH = @"SOFTWARE\Wow6432Node\TorteTix\DVBLink2";
        const string RKEY_DVB_LINK_X86_PATH = @"SOFTWARE\TorteTix\DVBLink2";

        /// <summary>
        /// This field is only assigned once the configuration file has been read and a template
        /// found. Until then it keeps its default, Hdpvr.
        /// </summary>
        static eSourceType m_sourceType;
        static string m_sourceDllName;
        static string m_installerRegistryPath;
        static string m_productName;
        static string m_productSlug;
        static string m_productForumId;
        static string m_productTemplate;
        static string m_licenseProductId;

        /// <summary>
        /// These delegates stay null until the constructor resolves them. They are bound in a fixed
        /// order, so a missing export leaves it and every later delegate unassigned.
        /// </summary>
        public static DTB_GetDigitalTunerMonikerList FGetDigitalTunerMonikerList = null;
        public static DTB_ShowHdpvrFilterProperties FShowHdpvrFilterProperties = null;
        public static DTB_ScanBdaChannel FScanBdaChannel = null;
        public static DTB_Test FTest = null;

        static string m_sourceName;
        static string m_sourceDirPath;
        /// <summary>
        /// This holds the module handle returned by LoadLibraryW. Zero means the library is not
        /// loaded.
        /// </summary>
        static IntPtr m_dll = IntPtr.Zero;

        /// <summary>
        /// SetLastError lets the failure branch read the Win32 error code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibraryW([MarshalAs(UnmanagedType.LPWStr), In]string lpLibFileName);

        /// <summary>
        /// Export names are passed as ANSI strings and matched exactly, with no A or W suffix
        /// added.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr lib);

        /// <summary>
        /// The checks run in order, and the first failure returns early. A failure before the
        /// template is read leaves every static field as it was. A later failure, such as a missing
        /// export, leaves the product fields set but some delegates null.
        /// </summary>
        public Configuration()
        {
            // The Wow6432Node subkey is present only on 64-bit Windows. There the installer path
            // becomes SOFTWARE\Wow6432Node\<product name>, and on 32-bit Windows it is
            // SOFTWARE\<product name>.
            String wow6432NodePathNode = (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node", false) != null) ? "Wow6432Node\\" : string.Empty;

            string bridgeDirPath = ConfigTool.Config.GetSourcePath();
            // The folder must exist and contain Bridge.dll, the same file that is loaded further
            // down.
            if (null == bridgeDirPath || 0 == bridgeDirPath.Length || !Directory.Exists(bridgeDirPath) || !File.Exists(bridgeDirPath + @"\Bridge.dll"))
            {
                MessageBox.Show("Invalid source path. Check the working directory.");
                return;
            }

            string bridgeName = ConfigTool.Config.GetSourceName();
            if (null == bridgeName || 0 == bridgeName.Length)
            {
                MessageBox.Show("Invalid source name.");
                return;
            }

            string rootPath = ConfigTool.Config.GetRootPath();
            if (null == rootPath || 0 == rootPath.Length)
            {
                MessageBox.Show("Failed to get DVBLink path.");
                return;
            }

            // The file name is appended with no separator, so the root path must already end in a
            // backslash. For example, C:\Root\ becomes C:\Root\dvblink_configuration.xml.
            rootPath = rootPath + "dvblink_configuration.xml";

            if (!File.Exists(rootPath))
            {
                MessageBox.Show("DVBLink configuration file not found.");
                return;
            }

            string sourceTemplateType;

            try
            {
                XmlDocument dvblinkConfig = new XmlDocument();

                dvblinkConfig.Load(rootPath);

                // The source name is inserted directly into the XPath as an element name. A name
                // that is not a valid element name makes SelectSingleNode throw, and that
                // exception is reported by the catch below.
                XmlNode sourceNode = dvblinkConfig.SelectSingleNode("/dvblink_configuration/sources/" + bridgeName + "/template");
                if (null == sourceNode || null == sourceNode.InnerText || 0 == sourceNode.InnerText.Length)
                {
                    MessageBox.Show("Failed to get the template type from the DVBLink configuration file");
                    return;
                }

                sourceTemplateType = sourceNode.InnerText;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to read the DVBLink configuration file '" + rootPath + "': " + ex.ToString());
                return;
            }

            // The name and folder are stored only after the template has been read successfully.
            m_sourceName = bridgeName;
            m_sourceDirPath = bridgeDirPath;

            // Template names are compared without regard to case. A template not listed here
            // makes the type Unknown and leaves the product fields unchanged, and the library is
            // still loaded.
            if (sourceTemplateType.Equals("atsc&qam", StringComparison.CurrentCultureIgnoreCase))
            {
                m_sourceType = eSourceType.AtscQam;
                m_productName = "DVBLink for ATSC&QAM";
                m_installerRegistryPath = @"SOFTWARE\" + wow6432NodePathNode + m_productName;
                m_productSlug = "atscqam";
                m_licenseProductId = "atscqam";
                m_productForumId = null;
            }
            else if (sourceTemplateType.Equals("hdpvr", StringComparison.CurrentCultureIgnoreCase))
            {
                m_sourceType = eSourceType.Hdpvr;
                m_productName = "DVBLink for Hauppauge HDPVR";
                m_installerRegistryPath = @"SOFTWARE\" + wow6432NodePathNode + m_productName;
                m_productSlug = "hdpvr";
                m_licenseProductId = "hdpvr4";
                m_productForumId = "35";
            }
            else if (sourceTemplateType.Equals("zeevee", StringComparison.CurrentCultureIgnoreCase))
            {
                m_sourceType = eSourceType.ZeeVee;
                m_productName = "DVBLink for ZeeVee";
                m_installerRegistryPath = @"SOFTWARE\" + wow6432NodePathNode + m_productName;
                m_productSlug = "zeevee";
                m_licenseProductId = "zeevee";
                m_productForumId = null;
            }
            else if (sourceTemplateType.Equals("usb hddvr", StringComparison.CurrentCultureIgnoreCase))
            {
                m_sourceType = eSourceType.Hddvr;
                m_productName = "DVBLink for AVerMedia USB HDDVR";
                m_installerRegistryPath = @"SOFTWARE\" + wow6432NodePathNode + m_productName;
                m_productSlug = "hddvr";
                m_licenseProductId = "hddvr";
                m_productForumId = "50";
            }
            else if (sourceTemplateType.Equals("colossus", StringComparison.CurrentCultureIgnoreCase))
            {
                m_sourceType = eSourceType.Colossus;
                m_productName = "DVBLink for Hauppauge Colossus";
                m_installerRegistryPath = @"SOFTWARE\" + wow6432NodePathNode + m_productName;
                m_productSlug = "colossus";
                m_licenseProductId = "colossus";
                m_productForumId = "53";
            }
            else
            {
                m_sourceType = eSourceType.Unknown;
            }

            // The library name and template are set for every template, including Unknown. The
            // template keeps the case it had in the file.
            m_sourceDllName = "Bridge.dll";
            m_productTemplate = sourceTemplateType;

            // The full path is built by hand, so the library is loaded from the source folder
            // rather than found through the DLL search order.
            m_dll = Configuration.LoadLibraryW(bridgeDirPath + @"\" + m_sourceDllName);
            if (m_dll == IntPtr.Zero)
            {
                MessageBox.Show("Failed to load library " + bridgeDirPath + @"\" + m_sourceDllName + ": " + Marshal.GetLastWin32Error());
                return;
            }

            // Each export is looked up, checked and wrapped in turn. Failing at
            // DTB_ScanBdaChannel, for instance, leaves FGetDigitalTunerMonikerList usable while
            // the other three delegates stay null.
            IntPtr fpGetDigitalTunerMonikerList = Configuration.GetProcAddress(m_dll, "DTB_GetDigitalTunerMonikerList");
            if (fpGetDigitalTunerMonikerList == IntPtr.Zero)
            {
                MessageBox.Show("Failed to load library " + bridgeDirPath + @"\" + m_sourceDllName + ": Function DTB_GetDigitalTunerMonikerList not found");
                return;
            }
            FGetDigitalTunerMonikerList = (DTB_GetDigitalTunerMonikerList)Marshal.GetDelegateForFunctionPointer(fpGetDigitalTunerMonikerList, typeof(DTB_GetDigitalTunerMonikerList));
            

            IntPtr fpScanBdaChannel = Configuration.GetProcAddress(m_dll, "DTB_ScanBdaChannel");
            if (fpScanBdaChannel == IntPtr.Zero)
            {
                MessageBox.Show("Failed to load library " + bridgeDirPath + @"\" + m_sourceDllName + ": Function DTB_ScanBdaChannel not found");
                return;
            }
            FScanBdaChannel = (DTB_ScanBdaChannel)Marshal.GetDelegateForFunctionPointer(fpScanBdaChannel, typeof(DTB_ScanBdaChannel));


            IntPtr fpFShowHdpvrFilterProperties = Configuration.GetProcAddress(m_dll, "DTB_ShowHdpvrFilterProperties");
            if (fpFShowHdpvrFilterProperties == IntPtr.Zero)
            {
                MessageBox.Show("Failed to load library " + bridgeDirPath + @"\" + m_sourceDllName + ": Function DTB_ShowHdpvrFilterProperties not found");
                return;
            }
            FShowHdpvrFilterProperties = (DTB_ShowHdpvrFilterProperties)Marshal.GetDelegateForFunctionPointer(fpFShowHdpvrFilterProperties, typeof(DTB_ShowHdpvrFilterProperties));

            IntPtr fpFTest = Configuration.GetProcAddress(m_dll, "DTB_Test");
            if (fpFTest == IntPtr.Zero)
            {
                MessageBox.Show("Failed to load library " + bridgeDirPath + @"\" + m_sourceDllName + ": Function DTB_Test not found");
                return;
            }
            FTest = (DTB_Test)Marshal.GetDelegateForFunctionPointer(fpFTest, typeof(DTB_Test));
        }

        /// <summary>
        /// This and the getters below return whatever the constructor last stored. A field is null
        /// if the constructor never reached it, or if the Unknown template left it unset.
        /// </summary>
        static public eSourceType GetSourceType()
        {
            return m_sourceType;
        }

        static public string GetSourceDllName()
        {
            return m_sourceDllName;
        }

        static public string GetInstallerRegistryPath()
        {
            return m_installerRegistryPath;
        }

        /// <summary>
        /// This returns the license id, which can differ from the slug. The hdpvr template, for
        /// example, gives the slug "hdpvr" but the license id "hdpvr4".
        /// </summary>
        static public string GetLicenseProductId2()
        {
            return m_licenseProductId;
        }

        static public string GetProductName()
        {
            return m_productName;
        }

        /// <summary>
        /// This returns null for the atsc&amp;qam and zeevee templates, since those branches set no
        /// forum id.
        /// </summary>
        static public string GetProductForumId()
        {
            return m_productForumId;
        }

        static public string GetProductSlug()
        {
            return m_productSlug;
        }

        static public string GetProductTemplateName()
        {
            return m_productTemplate;
        }

        /// <summary>
        /// The native side writes a wide string into monikerList. The capacity argument should
        /// match the StringBuilder's capacity so that writes stay inside the buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DTB_GetDigitalTunerMonikerList([MarshalAs(UnmanagedType.LPWStr)]string sourceType, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder monikerList, int nMonikerListCapacity);

        /// <summary>
        /// Both the channel list and the error message are caller-supplied buffers, each with its
        /// own capacity. The bool result is marshalled from a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DTB_ScanBdaChannel([MarshalAs(UnmanagedType.LPWStr)]string sourceType, UInt32 physicalChannel, UInt32 frequency, UInt32 modulationType, UInt32 waitTime, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder channelList, int nChannelListCapacity, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder errorMsg, int nErrorMsgCapacity);

        /// <summary>
        /// hWnd is passed through to the native code as the owner window, and monikerName selects
        /// the device whose properties are shown.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DTB_ShowHdpvrFilterProperties([MarshalAs(UnmanagedType.LPWStr)]string sourceTemplateType, IntPtr hWnd, int filterCategory, [MarshalAs(UnmanagedType.LPWStr)]string monikerName);

        /// <summary>
        /// On return, errorMsg holds whatever text the native code wrote, limited to
        /// nErrorMsgCapacity characters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DTB_Test([MarshalAs(UnmanagedType.LPWStr)]string sourceType, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder errorMsg, int nErrorMsgCapacity);
    }
}
