/*
 * Reads and writes an XML configuration file as plain text, using built-in definitions for default
 * values and for the comment text placed above each parameter. Defaults come from an embedded
 * resource in a nested __TYPE/pName format. That format is converted into a Config document and
 * flattened into lowercase-keyed maps of default values and section names. Init builds these maps
 * and the comment map once, and every method that reads them runs Init first, directly or through
 * BuildSettingsMapFromXml. GetOptions merges a file's values over the defaults and copies them
 * into an Options object by matching field names through reflection. SetOptions goes the other
 * way: it edits the file text with regular expressions instead of reserializing it, then writes it
 * back in the encoding detected on read.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Data;
using System.Xml;
using System.IO;
using System.Security;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ConfigTool
{
    /// <summary>
    /// All state lives in static fields that are filled lazily and never cleared, so every caller
    /// in the process shares it.
    /// </summary>
    public class Config
    {
        #region Comment Map (to enrich config file)
        /// <summary>
        /// Maps a lowercased parameter name, without its section, to the text of the XML comment
        /// written above that parameter; it stays null until InitSettingsCommentMap first runs.
        /// </summary>
        private static Dictionary<string, string> m_commentsMap = null;
        /// <summary>
        /// Indent put before each generated comment line and parameter element, giving one level of
        /// nesting inside a section.
        /// </summary>
        private static string m_commentIndent = "    ";
        /// <summary>
        /// Maps a lowercased parameter name to the section (Settings or MceIrSettings) it belongs
        /// to in the default definitions; SetOptions uses it to decide where a newly added
        /// parameter goes.
        /// </summary>
        private static Dictionary<string, string> m_sectionsMap = null;
        /// <summary>
        /// Maps a lowercased parameter name to its default text from the embedded definitions. Its
        /// keys decide which settings GetOptions can fill, and its values are what SetOptions
        /// compares against before adding a parameter.
        /// </summary>
        private static Dictionary<string, string> m_defaultValuesMap = null;
        /// <summary>
        /// XPath that selects each Channel element that is a direct child of the root Config
        /// element.
        /// </summary>
        private static string CONFIG_CHANNEL_PATH = "/Config/Channel";

        /// <summary>
        /// Builds the comment map, then the defaults. Both steps return at once when already built,
        /// so Init is cheap to call again and again.
        /// </summary>
        private static void Init()
        {
            InitSettingsCommentMap();

            BuildDefaultValues();
        }

        private static void InitSettingsCommentMap()
        {
            // The guard makes the build happen once per process, so later edits to defComments
            // only take effect after a restart.
            if (m_commentsMap != null)
                return;

            // Key is "Section.ParameterName"
            Dictionary<string, string> defComments = new Dictionary<string, string>();
            // Each text ends with \r\n. BuildCommentBloc turns every \r\n into a line break plus
            // indent, which is what puts the closing --> on its own indented line.
            defComments.Add("Settings.AudioFormat", "Audio format selected.\r\n" +
            "Possible choices: AudioFormatStereo, AudioFormatAC3, AudioFormatAuto\r\n");

            defComments.Add("Settings.AudioInputMode", "Physical audio input.\r\n" +
            "Possible choices: AudioInputModeLineIn, AudioInputModeAux, AudioInputModeSPDIF\r\n");

            defComments.Add("Settings.VideoInputMode", "Physical video input.\r\n" +
            "Possible choices: VideoInputModeSVideo, VideoInputModeComposite, VideoInputModeComponent\r\n");

            // An empty text still yields a comment block, just one with nothing between the
            // delimiters, when this parameter is added to a file.
            defComments.Add("Settings.HooksTimeout", "");

            defComments.Add("Settings.CreateTransportStreamDumpFile", "Allow the transport stream file to be dumped on disk. The TS file will be stored\r\n" +
            "in %Program Files\\DVBSBridge\\Sources\\HDPVRBridge\\Dump.ts.\r\n" +
            "The file will be overwritten on each change change. To keep the file, the service\r\n" +
            "must be stopped.\r\n");

            defComments.Add("Settings.TransportStreamDumpFileCreateDelay", "The delay before we start dumping the transport stream file, once the channel has been\r\n" +
            "changed, in milliseconds.\r\n");

            defComments.Add("Settings.ChannelChangePacketDiscardingDuration", "ABOUT THE FOLLOWING TIMERS:\r\n" +
            "When changing channel, to have a clean transition in Media Center, we need to STOP sending \r\n" +
            "packets until channel is changed. In addition, certain set-top-boxes will cause the \r\n" +
            "acquisition to stop during the channel changed. It is then important to make sure acquisition \r\n" +
            "is running steady before sending packets again.\r\n" +
            "The following timer settings allows you to control the channel changing sequence depending on \r\n" +
            "your set-top-box peculiarities.\r\n" +
            "\r\n" +
            "The time duration for which packets are discarded after a channel is changed. This is to\r\n" +
            "make sure packets from the old channel are not sent out. It also allows to clean-up the\r\n" +
            "channel transition by discarding everything until it comes back clean.\r\n" +
            "The value is in milliseconds.\r\n");

            defComments.Add("Settings.ChannelChangeContiuousPacketReceptionDuration", "The time duration for which stream packets must be continuously received before declaring\r\n" +
            "the acquisition as stable, after a channel is changed. Once that duration is reached, the\r\n" +
            "channel will start playing in Media Center.\r\n" +
            "The value is in milliseconds.\r\n");

            defComments.Add("Settings.AcquisitionMaximumPacketInterval", "The tolerated time interval between two stream packets. If the device stops sending packets\r\n" +
            "pass this delay, the acquisition declared \"lost\" and is automatically restarted.\r\n" +
            "The value is in milliseconds.\r\n");

            defComments.Add("Settings.AcquisitionRestoredContiuousPacketReceptionDuration", "The time duration for which stream packets must be continuously received before declaring\r\n" +
            "the stable again, after an acquisition has been declared \"lost\".\r\n" +
            "See: AcquisitionMaximumPacketInterval.\r\n" +
            "The value is in milliseconds.\r\n");

            defComments.Add("Settings.StopAcquisitionOnIdle", "Stop HDPVR acquisition when going to Idle. That is, when no longer recording or listening to LiveTV.\r\n" +
            "The acquisition is restarted when the next \"ChangeChannel\" request is received. That means that the\r\n" +
            "first ChangeChannel after going out of IDLE state might take longer.\r\n");

            defComments.Add("Settings.StopAcquisitionOnIdleDelay", "Controls after how long in the Idle state we do actually stop the acquisition. This delay is here\r\n" +
            "to avoid that stopping LiveTv or Recordings for a few seconds/minutes would stop the acquisition (for example\r\n" +
            "between two successive recordings). \r\n" +
            "The value is in seconds.\r\n" +
            "Default is 5 minutes (300 seconds).\r\n" +
            "Value of 0 means immediately.\r\n");

            defComments.Add("Settings.LogVerbose", "");
            defComments.Add("Settings.MonikerNameTuner", "Moniker name. These are set by the property Window. Must be set.\r\n");
            defComments.Add("Settings.QueueSizePackets", "A temporary built-in acquisition buffer can be used to store the stream packets temporarily instead of \r\n" +
            "sending the packets directly to Media Center. This mechanism avoids acquisition lags that can be induced\r\n" +
            "by Media Center, since packets are stored as soon as they arrived, without delaying the DirectX \r\n" +
            "acquisition thread. Set to 0 to disable the use of the queue. Increase value if you see frequent \r\n" +
            "\"Queue overflow\" messages in the log file. The use of this queue seems to help along with stability.\r\n");
            defComments.Add("Settings.ProcessPriority", "");


            defComments.Add("Settings.AcquisitionLostManualPowerCycleTimeout", "Set how much time we wait after acquisition is lost before we trigger the Manual Power Cycle message\r\n" +
            "and related hook.\r\n");

            // ---------------- MCE IR -------------------

            defComments.Add("Settings.HcwIRBlastPath", "Path to the hcwIRblast.dll, which is installed by IRBlaster.exe.\r\n");

            defComments.Add("Settings.BdaPassthroughChannel", "Set to true if the BDA adapter has a single channel to receive all channels.\r\n" +
            "Note: When using a pass-through channel, IR blasting must be enabled.\r\n");

            defComments.Add("Settings.BdaPassthroughPhysicalChannelNumber", "Set the physical channel number used to receive all channels\r\n");

            // ---------------- IR BLASTER -------------------

            defComments.Add("Settings.ChangeChannelType", "Type or IR blaster to use.\r\n" +
            "Possible choices: ChangeChannelTypeInternal, ChangeChannelTypeMceIR, ChangeChannelTypeFirestb, ChangeChannelTypeHaupBlast\r\n" +
            "Note: For ChangeChannelTypeFirestb, please make sure to configure the FirestbConfig section.\r\n");

            defComments.Add("Settings.FirestbChannelPath", "Path to the channel.dll, which is installed by firestb.msi.\r\n" +
            "The installer is available at the following address: http://firewire-tools.example/firewire/readme.htm\r\n");

            defComments.Add("Settings.FirestbArguments", "Arguments as you would pass them to channel.exe. Note that the channel number is automatically appended to\r\n" +
            "your string when sending the command.\r\n");

            // ---------------- EPG CONFIG -------------------

            defComments.Add("EpgConfig.UpdateEpgScriptFile", "Leave this parameter to empty if you do not have a script. Otherwise, the script will be called\r\n" +
            "every UpdateEpgInterval.\r\n" +
            "Example: C:\\Program Files\\DVBSBridge\\Sources\\HDPVRBridge\\UpdateEpg.cmd\r\n");

            defComments.Add("EpgConfig.UpdateEpgScriptInitialDirectory", "Optional initial directory used by the script.\r\n");

            defComments.Add("EpgConfig.UpdateEpgTime", "Time at with the EPG get update through the UpdateEpgScriptFile script file. The script can only be\r\n" +
            "launched once a day. The UpdateEpgTimetime format is: HH:MM.\r\n" +
            "Example: 05:00 = 5AM\r\n" + 
            "Example: 17:00 = 5PM.\r\n");

            defComments.Add("EpgConfig.UpdateEpgLaunchAtStartup", "Set this to true to launch the update script upon start-up.\r\n");


            // ---------------- MceIrSettings ----------------
            
            defComments.Add("MceIrSettings.MinimumDigitToSend", 
            "The minimum number of digit to send to the set-top box. If a channel number\r\n" +
            "has less that this number, it will be prefixed with zeros.\r\n" +
            "Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");

            defComments.Add("MceIrSettings.InterDigitDelay", 
            "The number of milliseconds between each digit sent.\r\n" +
            "Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");

            defComments.Add("MceIrSettings.SendEnterKeyAfterChannelNumber",
            "Set to true to send the enter key when the channel is changed.\r\n" +
            "Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");

            defComments.Add("MceIrSettings.blasterportindex",
            "Set the blaster's port index to use to blast command.\r\n" +
            "Note: 0 = both ports, 1 = blaster port 1, 2 = blaster port 2\r\n" +
            "Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");

            defComments.Add("MceIrSettings.IR0CodePath", 
            "List of IR files containing the IR codes to play back when blasting channel numbers. These\r\n" +
            "files must be recorded from your remote control.\r\n" +
            "Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");

            defComments.Add("MceIrSettings.IR1CodePath", "");
            defComments.Add("MceIrSettings.IR2CodePath", "");
            defComments.Add("MceIrSettings.IR3CodePath", "");
            defComments.Add("MceIrSettings.IR4CodePath", "");
            defComments.Add("MceIrSettings.IR5CodePath", "");
            defComments.Add("MceIrSettings.IR6CodePath", "");
            defComments.Add("MceIrSettings.IR7CodePath", "");
            defComments.Add("MceIrSettings.IR8CodePath", "");
            defComments.Add("MceIrSettings.IR9CodePath", "");
            defComments.Add("MceIrSettings.IREnterCodePath", "");
            defComments.Add("MceIrSettings.IRSeperatorCodePath", "");
            defComments.Add("MceIrSettings.IRPrefixCodePath", "");

            defComments.Add("MceIrSettings.STBIrFrequency", "Set the blaster's output frequency. That parameters can be different for each STB.\r\n" +
			"Note: Applies only when ChangeChannelType is set to ChangeChannelTypeMceIR.\r\n");
            defComments.Add("MceIrSettings.IRCodeRepeatCount", "");
            defComments.Add("MceIrSettings.IRCodeRepeatInterval", "");
            defComments.Add("MceIrSettings.SendPrefixBeforeChannelNumber", "");

            m_commentsMap = new Dictionary<string, string>();

            foreach (string key in defComments.Keys)
            {
                // Split('.')[1] needs every key to contain a dot. Because the section is dropped,
                // a parameter name used under two sections would collide here and Add would throw.
                // Example: 'MceIrSettings.InterDigitDelay' becomes 'interdigitdelay'.
                string keyParam = key.Split('.')[1].ToLower();              // parameter name is the second part of the key
                m_commentsMap.Add(keyParam, defComments[key]);
            }
        }

        private static string BuildCommentBloc(string parameter)
        {
            return BuildCommentBloc(null, parameter);
        }

        /// <summary>
        /// Builds the XML comment written above a parameter: an unknown parameter gets an empty
        /// comment, the text is escaped, and every line is indented. Example with text
        /// 'A\r\nB\r\n': the result is '    &lt;!-- \r\n' + '    A\r\n    B\r\n    ' +
        /// '--&gt;\r\n', so --&gt; ends up indented on its own line.
        /// </summary>
        private static string BuildCommentBloc(string section, string parameter)
        {
            // Called here so the map exists even when this is reached before Init.
            InitSettingsCommentMap();
            // Lookup uses the lowercased parameter name, matching how the map keys were built.
            string key = parameter.ToLower();
            string comment = "";
            if (m_commentsMap.ContainsKey(key))
                comment = m_commentsMap[key];

            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so a
            // quoted word in a text appears as &quot; in the file.
            comment = SecurityElement.Escape(comment);
            string newComment = m_commentIndent + "<!-- \r\n";
            newComment += m_commentIndent + comment.Replace("\r\n", "\r\n" + m_commentIndent);
            newComment += "-->\r\n";

            return newComment;
        }

        private static string BuildParameterBloc(string parameter, string value)
        {
            return BuildParameterBloc(null, parameter, value);
        }

        /// <summary>
        /// The result is the comment block followed by the indented element, with no trailing line
        /// break. AddXmlSectionParameter supplies the break before it and keeps the section's own
        /// whitespace after it. The value is escaped, but the element name is used as given.
        /// </summary>
        private static string BuildParameterBloc(string section, string parameter, string value)
        {
            string param = BuildCommentBloc(section, parameter);
            param += m_commentIndent + "<" + parameter + ">" + SecurityElement.Escape(value) + "</" + parameter + ">";
            return param;
        }

        /// <summary>
        /// Returns null for a parameter that is absent from the default definitions, and SetOptions
        /// then falls back to Settings. BuildDefaultValues must have run first, because
        /// m_sectionsMap is null until then.
        /// </summary>
        private static string GetSettingSection(string setting)
        {
            string key = setting.ToLower();
            if (!m_sectionsMap.ContainsKey(key))
                return null;
            return m_sectionsMap[key];
        }

        /// <summary>
        /// Lowercases the name, so a field name such as LogVerbose finds the key logverbose.
        /// Returns null when the key is absent, which GetOptions treats as leaving the field
        /// unchanged.
        /// </summary>
        private static string GetSettingValue(Dictionary<string, string> valuesMap, string setting)
        {
            string key = setting.ToLower();
            if (!valuesMap.ContainsKey(key))
                return null;
            return valuesMap[key];
        }

        /// <summary>
        /// Updates only keys that are already present; an unknown setting is ignored rather than
        /// added.
        /// </summary>
        private static void SetSettingValue(Dictionary<string, string> valuesMap, string setting, string value)
        {
            string key = setting.ToLower();

            if (valuesMap.ContainsKey(key))
                valuesMap[key] = value;
        }
        #endregion

        #region Settings structure handling (Default Values are now derived from DictGen.exe)

        /// <summary>
        /// Parses the embedded definitions resource, converts it into a Config document, and fills
        /// the default-value and section maps from it.
        /// </summary>
        private static void BuildDefaultValues()
        {
            if (m_defaultValuesMap != null)
                return;

            string xmlDefinitions = ConfigTool.Properties.Resources.XmlDict;

            StringReader defDictStruct = new StringReader(xmlDefinitions);
            XmlDocument defDictXml = ConvertDictGenXmlStructureToXml(defDictStruct);

            // Both maps are assigned before BuildSettingsMapFromXml runs. That method calls Init,
            // which comes back here, and the null check above must already see a map or the build
            // would recurse.
            m_defaultValuesMap = new Dictionary<string, string>();
            m_sectionsMap = new Dictionary<string, string>();
            Config.BuildSettingsMapFromXml(defDictXml, m_defaultValuesMap, m_sectionsMap);
        }
        #endregion

        #region Miscellaneous settings functions

        /// <summary>
        /// The result has exactly the keys of defMap: each takes the user's value when present, and
        /// the default otherwise. Keys found only in valuesMap are dropped. Example: defaults
        /// {logverbose: false, queuesizepackets: 100} and user {logverbose: true, other: x} give
        /// {logverbose: true, queuesizepackets: 100}.
        /// </summary>
        private static Dictionary<string, string> MergeSettingsMap(Dictionary<string, string> defMap, Dictionary<string, string> valuesMap)
        {
            Dictionary<string, string> newMap = new Dictionary<string, string>();
            string valueToAdd;

            // Merge the content of the def map with possibly missing values with def values
            foreach (string setting in defMap.Keys)
            {
                // Use user provided value
                if (valuesMap.ContainsKey(setting))
                {
                    valueToAdd = valuesMap[setting];
                }

                // Use default otherwise
                else
                {
                    valueToAdd = defMap[setting];
                }

                newMap.Add(setting, valueToAdd);
            }

            return newMap;
        }

        /// <summary>
        /// Keeps only the keys of defMap whose user value exists and differs from the default. The
        /// comparison is ordinal and case-sensitive, so 'True' counts as different from 'true'.
        /// </summary>
        private static Dictionary<string, string> SplitSettingsMap(Dictionary<string, string> defMap, Dictionary<string, string> valuesMap)
        {
            Dictionary<string, string> splitMap = new Dictionary<string, string>();

            // Merge the content of the def map with possibly missing values with def values
            foreach (string setting in defMap.Keys)
            {
                // Store the user provided value that is different than the default
                if (valuesMap.ContainsKey(setting) && !valuesMap[setting].Equals(defMap[setting]))
                {
                    splitMap.Add(setting, valuesMap[setting]);
                }
            }

            return splitMap;
        }

        private static void BuildSettingsMapFromXml(string xmlFileData, Dictionary<string, string> valuesMap, Dictionary<string, string> sectionsMap)
        {
            // A file that does not parse leaves the maps empty rather than throwing, so callers
            // then fall back entirely to defaults; Init runs before the parse, so they exist.
            Init();
            StringReader defStruct = new StringReader(xmlFileData);
            XmlDocument xd;
            try
            {
                xd = new XmlDocument();
                xd.Load(defStruct);
            }
            catch (Exception)
            {
                return;
            }
            BuildSettingsMapFromXml(xd, valuesMap, sectionsMap);
        }

        /// <summary>
        /// Reads only the direct child elements of Config/Settings and Config/MceIrSettings; other
        /// sections, attributes and deeper nesting are ignored. Names are lowercased and values
        /// come from InnerText. A name that appears twice, in one section or across both, makes
        /// Dictionary.Add throw. sectionsMap may be null when only values are wanted, as when
        /// reading a user's file.
        /// </summary>
        private static void BuildSettingsMapFromXml(System.Xml.XmlDocument xd, Dictionary<string, string> valuesMap, Dictionary<string, string> sectionsMap)
        {
            Init();

            // The XmlNode indexer returns the first child element with exactly this case-sensitive
            // name, so a file whose root is spelled differently leaves both maps empty.
            XmlElement configElement = xd["Config"];

            if (configElement == null)
                return;

            // Structure for Settings
            XmlElement settingsElement = configElement["Settings"];

            // Structure for MceIrSettings
            XmlElement currentSection = configElement["MceIrSettings"];

            if (settingsElement != null)
            {
                string section = "Settings";
                foreach (XmlNode nd in settingsElement.ChildNodes)
                {
                    // Skips whitespace, comment and text nodes, so only parameter elements are
                    // read.
                    if (nd is XmlElement)
                    {
                        string parameter = nd.Name.ToLower();
                        string defaultValue = nd.InnerText;
                        valuesMap.Add(parameter, defaultValue);
                        if (sectionsMap != null)
                            sectionsMap.Add(parameter, section);
                    }
                }
            }

            if (currentSection != null)
            {
                string section = "MceIrSettings";
                foreach (XmlNode nd in currentSection.ChildNodes)
                {
                    if (nd is XmlElement)
                    {
                        string parameter = nd.Name.ToLower();
                        string defaultValue = nd.InnerText;
                        valuesMap.Add(parameter, defaultValue);
                        if (sectionsMap != null)
                            sectionsMap.Add(parameter, section);
                    }
                }
            }
        }

        // Converts a DictGen XML structure into a configuration file structure
        private static XmlDocument ConvertDictGenXmlStructureToXml(TextReader defStruct)
        {
            // Returns null when the text is not well-formed XML. Otherwise it builds a new
            // document with a Config root and lets the recursive overload add the converted
            // sections under it.
            XmlDocument xd;
            try
            {
                xd = new XmlDocument();
                xd.Load(defStruct);
            }
            catch (Exception)
            {
                return null;
            }

            XmlDocument xdRep = new XmlDocument();
            xdRep.PreserveWhitespace = true;
            XmlNode xdRepRootNode = xdRep.CreateNode(XmlNodeType.Element, "Config", "");
            xdRep.AppendChild(xdRepRootNode);

            ConvertDictGenXmlStructureToXml(xd, xdRepRootNode);

            return xdRep;
        }

        /// <summary>
        /// Scans the attributes with the caller's comparison, so '__type' matches '__TYPE' when
        /// case is ignored. Returns the first match, or null when the node has no attributes at all
        /// (Attributes is null for text and comment nodes) or none matches.
        /// </summary>
        private static String GetAttributeValue(XmlNode nd, String attributeName, StringComparison stringComparison)
        {
            string value = null;
            
            if (nd.Attributes != null)
            {
                foreach (XmlAttribute attribute in nd.Attributes)
                {
                    if (attribute.Name.Equals(attributeName, stringComparison))
                    {
                        value = attribute.Value;
                        break;
                    }
                }
            }

            return value;
        }

        // Converts a DictGen XML structure into a configuration file structure
        private static void ConvertDictGenXmlStructureToXml(XmlNode ndDef, XmlNode ndDefRep)
        {
            // A child without __TYPE is treated as a container: its children are converted under
            // the same target, which flattens it away, and any unrecognised __TYPE is handled the
            // same way. A CObjectDefinition with a pName becomes an element of that name, with its
            // children placed inside. A CObjectMember with a pName becomes a leaf holding
            // pDefault. Example: a definition named Settings holding a member LogVerbose with
            // pDefault false yields <Settings><LogVerbose>false</LogVerbose></Settings> under
            // Config.
            foreach (XmlNode nd in ndDef.ChildNodes)
            {
                string type = GetAttributeValue(nd, "__TYPE", StringComparison.CurrentCultureIgnoreCase);

                // If there is no type, this is source, so recurse...
                if (type == null)
                {
                    ConvertDictGenXmlStructureToXml(nd, ndDefRep);
                    continue;
                }
                
                // If this is an object definition, add that
                if (type.Equals("CObjectDefinition", StringComparison.CurrentCultureIgnoreCase))
                {
                    String def = GetAttributeValue(nd, "pName", StringComparison.CurrentCultureIgnoreCase);

                    // A definition without a pName is skipped along with everything inside it.
                    if (def != null)
                    {
                        XmlNode ndRep = ndDefRep.OwnerDocument.CreateNode(XmlNodeType.Element, def, "");
                        ndDefRep.AppendChild(ndRep);
                        ConvertDictGenXmlStructureToXml(nd, ndRep);
                    }

                    continue;
                }

                // If this is an element definition, add that too
                if (type.Equals("CObjectMember", StringComparison.CurrentCultureIgnoreCase))
                {
                    String def = GetAttributeValue(nd, "pName", StringComparison.CurrentCultureIgnoreCase);

                    // Members are leaves, so their children are never visited. A missing pDefault
                    // produces an empty element, which the maps then record as an empty default.
                    if (def != null)
                    {
                        String defaultValue = GetAttributeValue(nd, "pDefault", StringComparison.CurrentCultureIgnoreCase);

                        if (defaultValue == null)
                        {
                            defaultValue = "";
                        }

                        XmlNode ndRep = ndDefRep.OwnerDocument.CreateNode(XmlNodeType.Element, def, "");
                        ndRep.InnerText = defaultValue;
                        ndDefRep.AppendChild(ndRep);
                    }

                    continue;
                }

                // Unexpected here
                ConvertDictGenXmlStructureToXml(nd, ndDefRep);
            }
        }

        #endregion

        #region File and Path Location
        /// <summary>
        /// Looks for Bridge.dll beside the executing assembly, then in the current directory.
        /// Returns that directory with a trailing backslash, or '.' when neither has the file. The
        /// trailing backslash matters: callers pass the result to Path.GetDirectoryName, which then
        /// returns the directory itself rather than its parent.
        /// </summary>
        public static string GetSourcePath()
        {
            // Get path from which EXE is launched
            string sourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!File.Exists(sourcePath + "\\Bridge.dll"))
                sourcePath = Directory.GetCurrentDirectory();

            if (File.Exists(sourcePath + "\\Bridge.dll"))
                sourcePath += "\\";
            else
                sourcePath = ".";

            return sourcePath;
        }

        /// <summary>
        /// Returns the folder name just below a Sources directory, or an empty string when the path
        /// has none. Example: C:\Root\Sources\Foo\ becomes C:\Root\Sources\Foo, '\Sources\' is
        /// found at index 7, and the text after it is Foo. When the source path is '.',
        /// GetDirectoryName gives an empty string and the result is empty.
        /// </summary>
        public static string GetSourceName()
        {
            string sourceName = "";
            string sourcePath = Path.GetDirectoryName(GetSourcePath());
            string sourcesDir = Path.DirectorySeparatorChar + "Sources" + Path.DirectorySeparatorChar;

            int pos = sourcePath.IndexOf(sourcesDir, StringComparison.CurrentCultureIgnoreCase);

            // The test is pos > 0, so a path that begins with the separator-wrapped Sources is not
            // counted as a match.
            if (pos > 0)
            {
                sourceName = sourcePath.Substring(pos + sourcesDir.Length);

                pos = sourceName.IndexOf(Path.DirectorySeparatorChar);

                // Keeps only the first folder after Sources when the path goes deeper.
                if (pos > 0)
                {
                    sourceName = sourceName.Substring(0, pos);
                }
            }

            return sourceName;
        }

        /// <summary>
        /// Returns everything up to and including the separator before Sources, for example
        /// C:\Root\ for C:\Root\Sources\Foo\. Returns an empty string when no Sources folder is in
        /// the path, and the data and installation paths pass that empty string straight through.
        /// </summary>
        public static string GetRootPath()
        {
            string rootPath = "";
            string sourcePath = Path.GetDirectoryName(GetSourcePath());

            int pos = sourcePath.IndexOf(Path.DirectorySeparatorChar + "Sources" + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase);

            if (pos > 0)
            {
                rootPath = sourcePath.Substring(0, pos + 1);
            }

            return rootPath;
        }

        public static string GetDataPath()
        {
            string rootPath = GetRootPath();

            // In case this is alone, write in Source
            if (rootPath == string.Empty)
            {
                return rootPath;
            }

            // Example: a root of C:\Root\ and a source name of Foo give C:\Root\Data\Foo\.
            return rootPath + @"Data\" + GetSourceName() + "\\";
        }


        public static string GetInstallationPath()
        {
            string installationPath = GetRootPath();

            // In case this is alone, write in Source
            if (installationPath == string.Empty)
            {
                return installationPath;
            }

            // Appends Templates\Sources\, the template name that BridgeConfig.Configuration
            // returns, and a trailing backslash to the root.
            return installationPath + @"Templates\Sources\" + BridgeConfig.Configuration.GetProductTemplateName() + "\\";
        }
        #endregion

        #region Bridge Channel List
        /// <summary>
        /// Stored in the channel file by member name (ToString when writing, Enum.Parse when
        /// reading), so renaming a member changes the file format. The first member is also what a
        /// channel gets when the attribute is absent.
        /// </summary>
        public enum eBridgeChannelType
        {
            BridgeChannelTypeWmis,
            BridgeChannelTypeUser,
            BridgeChannelTypeScanned
        }

        /// <summary>
        /// Holds one Channel element of the config file. Fields mirror its attributes: zero channel
        /// numbers are written as empty attributes and read back as zero, and null strings come
        /// from missing or empty attributes.
        /// </summary>
        public class BridgeChannel
        {
            public int SetTopBoxChannelNumber;
            public int SetTopBoxChannelSubNumber;
            public long Legacy_WmisId;
            public string WmisUId;
            public string MediaCenterName;
            public string TuningInfo;
            public eBridgeChannelType Type;
            public string XmltvChannelId;
            public string XmltvName;
            public object Tag;
            public int Index;

            public void Clear()
            {
                SetTopBoxChannelNumber = 0;
                SetTopBoxChannelSubNumber = 0;
                Legacy_WmisId = 0;
                WmisUId = string.Empty;
                TuningInfo = string.Empty;
                Type = eBridgeChannelType.BridgeChannelTypeWmis;
                XmltvChannelId = null;
                XmltvName = null;
                Tag = null;
                Index = 0;
            }

            /// <summary>
            /// True when the channel has no XMLTV id, no XMLTV name and no set-top box number; no
            /// other field is checked.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return XmltvChannelId == null && SetTopBoxChannelNumber == 0 && XmltvName == null;
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing or not well-formed, and an empty list when it has
        /// no Config/Channel elements. Otherwise it returns one BridgeChannel per element, in
        /// document order.
        /// </summary>
        public static List<BridgeChannel> GetChannelList(string filename)
        {
            if (!File.Exists(filename))
                return null;

            List<BridgeChannel> list = new List<BridgeChannel>();

            XmlDocument xd;
            try
            {
                xd = new XmlDocument();
                xd.Load(filename);
            }
            catch (Exception)
            {
                return null;
            }

            XmlNodeList nodeList = xd.SelectNodes(CONFIG_CHANNEL_PATH);

            if (nodeList.Count == 0)
            {
                return new List<BridgeChannel>();
            }

            foreach (XmlNode nd in nodeList)
            {
                BridgeChannel channel = new BridgeChannel();

                // WmisId is read directly from the attribute; a missing or non-numeric value
                // leaves Legacy_WmisId at zero.
                XmlAttribute attr = nd.Attributes["WmisId"];
                if (attr != null)
                    Int64.TryParse(attr.Value, out channel.Legacy_WmisId);

                attr = nd.Attributes["BridgeChannelType"];
                if (attr != null)
                    channel.Type = (eBridgeChannelType)Enum.Parse(typeof(eBridgeChannelType), attr.Value);

                // ReadAttribute gives null for a missing or empty attribute; TryParse then fails
                // and sets the field to zero. This is how the empty attributes written by
                // WriteChannelList come back as zero.
                Int32.TryParse(ReadAttribute(nd, "SetTopBoxChannelNumber"), out channel.SetTopBoxChannelNumber);
                Int32.TryParse(ReadAttribute(nd, "SetTopBoxChannelSubNumber"), out channel.SetTopBoxChannelSubNumber);
                Int32.TryParse(ReadAttribute(nd, "Index"), out channel.Index);

                channel.XmltvChannelId = ReadAttribute(nd, "XmltvChannelId");
                channel.XmltvName = ReadAttribute(nd, "XmltvName");
                // Unlike the other strings, a missing name becomes an empty string rather than
                // null.
                channel.MediaCenterName = ReadAttribute(nd, "MediaCenterName", string.Empty);

                channel.WmisUId = ReadAttribute(nd, "WmisUId");
                channel.TuningInfo = ReadAttribute(nd, "TuningInfo");

                list.Add(channel);
            }

            return list;
        }
        #endregion
        #region Bridge Options
        /// <summary>
        /// The option enums are stored in the config file by member name, so a renamed member no
        /// longer parses from existing files and the field keeps its initial value.
        /// </summary>
        public enum eModulationType
        {
            ModulationType8VSB,
            ModulationType64QAM,
            ModulationType256QAM
        }

        public enum eVideoInputMode
        {
            VideoInputModeSVideo,
            VideoInputModeComposite,
            VideoInputModeComponent,
            VideoInputModeHdmi
        }

        public enum eAudioFormat
        {
            AudioFormatStereo,
            AudioFormatAC3,
            AudioFormatAAC,
            AudioFormatAuto
        }

        public enum eAudioInputMode
        {
            AudioInputModeLineIn,
            AudioInputModeAux,
            AudioInputModeSPDIF,
            AudioInputModeHdmi
        }

        public enum eChangeChannelType
        {
            ChangeChannelTypeNone,
            ChangeChannelTypeInternal,
            ChangeChannelTypeMceIR,
            ChangeChannelTypeFirestb,
            ChangeChannelTypeHaupBlast,
            ChangeChannelTypeHook
        }

        public enum eProcessPriority
        {
            ProcessPriorityNormal,
            ProcessPriorityAboveNormal,
            ProcessPriorityHighPriority,
            ProcessPriorityRealtimePriority
        }

        /// <summary>
        /// Public field names are the config parameter names: GetOptions and SetOptions match them,
        /// lowercased, against element names by reflection. GetOptions can fill fields of type
        /// string, Int32, bool or an enum. A field of any other type is still written by SetOptions
        /// through ToString but is never read back.
        /// </summary>
        public class Options
        {
            public eVideoInputMode VideoInputMode;
            public eAudioFormat AudioFormat;
            public eAudioInputMode AudioInputMode;
            public eChangeChannelType ChangeChannelType;
            public string HcwIRBlastPath;
            public string FireStbChannelPath;
            public string FireStbArguments;
            public Boolean StopAcquisitionOnIdle;
            public Int32 StopAcquisitionOnIdleDelay;
            public bool LogVerbose;
            public int ChannelChangePacketDiscardingDuration;
            public int ChannelChangeContiuousPacketReceptionDuration;
            public String MonikerNameTuner;
            public string BdaPassthroughTuningInfo;
            public bool BdaPassthroughChannel;
            public eProcessPriority ProcessPriority;
            public int QueueSizePackets;
            public int AcquisitionLostManualPowerCycleTimeout;
        }

        /// <summary>
        /// Returns null rather than an empty string when the element is absent, so a missing
        /// element can be told apart from an empty one.
        /// </summary>
        private static string GetOptionFromString(string optionName, string configFileString)
        {
            string value;

            if (!GetXmlElementValue(optionName, configFileString, out value))
                return null;

            return value;
        }

        /// <summary>
        /// Fields start at their type defaults, except ProcessPriority, which is set to AboveNormal
        /// first; when the file is missing, that object is returned as it is.
        /// </summary>
        public static Options GetOptions(string filename)
        {
            Options opts = new Options();

            opts.ProcessPriority = eProcessPriority.ProcessPriorityAboveNormal;

            string configFileString = ReadFileToString(filename);

            if (configFileString != null)
            {
                Dictionary<string, string> userValues = new Dictionary<string, string>();
                // sectionsMap is null here because sections come only from the default
                // definitions. This call also runs Init, so m_defaultValuesMap is ready for the
                // merge.
                BuildSettingsMapFromXml(configFileString, userValues, null);

                // Merge with default values
                Dictionary<string, string> allValues = MergeSettingsMap(m_defaultValuesMap, userValues);

                FieldInfo fld;

                // After the merge, every default parameter has either the user's value or its
                // default. GetMembers returns public members only, so non-public fields are never
                // filled.
                MemberInfo[] members = typeof(Options).GetMembers();

                foreach (MemberInfo mi in members)
                {
                    if (mi.MemberType == MemberTypes.Field)
                    {
                        // A field with no matching key keeps its initial value.
                        string value = GetSettingValue(allValues, mi.Name);
                  
                        if (value != null)
                        {
                            bool succeed;
                            Int32 i;
                            bool b;
                            object o;

                            fld = (FieldInfo)mi;            // fields
                                // Conversion failures are silent: an unparseable number or bool,
                                // or an unknown enum name, leaves the field as it was. Example:
                                // 'True' gives true because bool.TryParse ignores case, while '1'
                                // does not parse and the field stays false.
                                if (fld.FieldType == typeof(string))
                                {
                                    fld.SetValue(opts, value);
                                }
                                else if (fld.FieldType == typeof(Int32))
                                {
                                    succeed = Int32.TryParse(value, out i);
                                    if (succeed)
                                        fld.SetValue(opts, i);
                                }
                                else if (fld.FieldType == typeof(bool))
                                {
                                    succeed = bool.TryParse(value, out b);
                                    if (succeed)
                                        fld.SetValue(opts, b);
                                }
                                else if (fld.FieldType.IsEnum)
                                {
                                    try
                                    {
                                        // Enum.Parse is case-sensitive here. It also accepts a
                                        // numeric string, which yields that underlying value even
                                        // when no member has it.
                                        o = Enum.Parse(fld.FieldType, value);
                                        fld.SetValue(opts, o);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                        }
                    }
                }
            }


            return opts;
        }

        /// <summary>
        /// Existing parameters are rewritten in place; missing ones are added with a comment block
        /// only when they differ from the default, or have no default. The file is left alone, and
        /// false returned, when it cannot be read or written.
        /// </summary>
        public static bool SetOptions(string filename, Options options)
        {
            System.Text.Encoding encoding;
            // encoding receives what the reader detected, and it is kept for the write at the end.
            string configFileString = ReadFileToString(filename, out encoding);

            if (configFileString == null)
                return false;

            Dictionary<string, string> userValues = new Dictionary<string, string>();
            // If the file is not well-formed, userValues stays empty and every field is handled as
            // missing below, so nothing is edited in place; only additions are made.
            BuildSettingsMapFromXml(configFileString, userValues, null);

            MemberInfo[] members = typeof(Options).GetMembers();

            foreach (MemberInfo mi in members)
            {
                FieldInfo fld;
                string value, key, section, newSettingBloc;

                if (mi.MemberType == MemberTypes.Field)
                {
                    fld = (FieldInfo)mi;            // fields

                    // A null field, such as an unset string, is written as an empty value.
                    if (fld.GetValue(options) == null)
                        value = string.Empty;
                    else
                    {
                        value = fld.GetValue(options).ToString();
                        // bool.ToString gives True or False, and lowercasing writes true or false
                        // instead.
                        if (fld.FieldType == typeof(bool))                      // lower case false/true
                            value = value.ToLower();
                    }

                    // Uses the lowercased name because BuildSettingsMapFromXml lowercased the
                    // element names.
                    key = mi.Name.ToLower();

                    if (!userValues.ContainsKey(key))
                    {
                        // A missing parameter is added only if it has no default or its value
                        // differs from the default, so the file stays short when options match the
                        // defaults. Example: with a default of false, LogVerbose = false adds
                        // nothing, while true adds a commented <LogVerbose>true</LogVerbose> to
                        // its section.
                        if (!m_defaultValuesMap.ContainsKey(key) || !m_defaultValuesMap[key].Equals(value))
                        {
                            newSettingBloc = BuildParameterBloc(mi.Name, value);
                            section = GetSettingSection(mi.Name);
                            // Parameters unknown to the definitions go under Settings, and
                            // AddXmlSectionParameter creates that section if the file lacks it.
                            if (section == null)
                                section = "Settings";
                            // Parameters that are not already set in original config file : Add them to the proper section
                            configFileString = AddXmlSectionParameter(configFileString, section, newSettingBloc);
                        }
                    }
                    else
                    {
                        // A parameter already in the file is rewritten even when it equals the
                        // default, and it keeps its position and the text around it.
                        configFileString = SetXmlElementValue(mi.Name, configFileString, value);
                    }
                }
            }

            {
                // Any exception from opening or writing the file becomes a false result.
                try
                {
                    // Writing with the encoding detected on read keeps the file in its original
                    // encoding.
                    using (TextWriter objStreamWriter = new StreamWriter(filename, false, encoding))    // overwrite, and keep original encoding
                        objStreamWriter.Write(configFileString);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds an opening tag of this name, ignoring case and allowing spaces inside the
        /// brackets, and takes the text up to the last matching closing tag. Leading whitespace is
        /// skipped, trailing whitespace is trimmed, and entities are decoded. Example:
        /// '&lt;LogVerbose&gt; true &lt;/LogVerbose&gt;' gives 'true'. The name is put into the
        /// pattern as is, so it must be a plain identifier. When nothing matches, value is empty
        /// and the result is false.
        /// </summary>
        public static bool GetXmlElementValue(string name, string xmlFile, out string value)
        {
            value = string.Empty;

            Match m = Regex.Match(xmlFile,
            @"<\s*" + name + @"\s*>\s*(?<VALUE>[\s\S]*)<\s*/" + name + @"\s*>",
            RegexOptions.IgnoreCase);

            if (!m.Success)
            {
                return false;
            }

            value = UnescapeXml(m.Groups[@"VALUE"].Value.TrimEnd());

            return true;
        }


        /// <summary>
        /// Replaces the text between the opening and closing tags with the escaped value, keeping
        /// the opening tag and any whitespace right after it. Example: '&lt;QueueSizePackets&gt;
        /// 10&lt;/QueueSizePackets&gt;' with '20' becomes '&lt;QueueSizePackets&gt;
        /// 20&lt;/QueueSizePackets&gt;'. When the element is absent, the input is returned
        /// unchanged.
        /// </summary>
        public static string SetXmlElementValue(string name, string xmlFile, string value)
        {
            return Regex.Replace(
            xmlFile,
            @"(?<PREFIX><\s*" + name + @"\s*>\s*)(?<VALUE>[\s\S]*)(?<SUFFIX><\s*/" + name + @"\s*>)",
            @"${PREFIX}" + SecurityElement.Escape(value) + "${SUFFIX}",
            RegexOptions.IgnoreCase);
        }
        
        /// <summary>
        /// If no &lt;Config&gt; opening tag appears anywhere, the whole input is replaced by a
        /// minimal document that declares utf-16, and bFileUpdated is set. Otherwise the text is
        /// returned unchanged. The flag is only ever set to true here, never reset.
        /// </summary>
        public static string AddXmlStructure(string xmlFile, ref bool bFileUpdated)            // Config section
        {
            Match m = Regex.Match(xmlFile,
            @"<\s*Config\s*>",
            RegexOptions.IgnoreCase);

            if (!m.Success)  // option not found
            {
                // Add new parameter
                xmlFile =
@"<?xml version=""1.0"" encoding=""utf-16""?>
<Config>
</Config>
";
                bFileUpdated = true;
            }

            return xmlFile;
        }
        
        /// <summary>
        /// Makes sure the root exists, then adds an empty section right after &lt;Config&gt; when
        /// no opening tag of that name is found. Example: '&lt;Config&gt;\r\n&lt;/Config&gt;' with
        /// Settings becomes '&lt;Config&gt;\r\n  &lt;Settings&gt;\r\n
        /// &lt;/Settings&gt;\r\n&lt;/Config&gt;'.
        /// </summary>
        public static string AddXmlSection(string xmlFile, string sectionName)
        {
            Match m;
            bool bFileUpdated = false;

            // Minimum config file
            xmlFile = AddXmlStructure(xmlFile, ref bFileUpdated);

            m = Regex.Match(xmlFile,
            @"<\s*" + sectionName + @"\s*>",
            RegexOptions.IgnoreCase);

            if (m.Success)  // section found
                return xmlFile;


            return Regex.Replace(
                xmlFile,
                @"(?<PREFIX><\s*Config\s*>)",
                @"${PREFIX}" + "\r\n" + "  <" + sectionName + ">" + "\r\n" + "  </" + sectionName + ">",
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The captured SUFFIX starts with the whitespace before the closing section tag, so the
        /// parameter goes in after a new line break and the closing tag keeps its own indentation.
        /// Example: '\r\n  &lt;/Settings&gt;' becomes '\r\n' + block + '\r\n  &lt;/Settings&gt;'.
        /// Every closing tag with this name receives the parameter.
        /// </summary>
        public static string AddXmlSectionParameter(string xmlFile, string sectionName, string parameter)
        {
            xmlFile = AddXmlSection(xmlFile, sectionName);

            // param before </section>
            return Regex.Replace(
                xmlFile,
                @"(?<SUFFIX>\s*<\s*/\s*" + sectionName + @"\s*>)",
                "\r\n" + parameter + "${SUFFIX}",
                RegexOptions.IgnoreCase);

        }

        /// <summary>
        /// Only ensures a Config root exists; returns true only if that had to be added and was
        /// written. A missing file is created, using Unicode encoding.
        /// </summary>
        public static bool UpgradeConfigFile(string filename)
        {
            bool bFileUpdated = false;

            Init();

            System.Text.Encoding encoding;
            // A missing file gives null and Unicode encoding, so the created file is UTF-16, which
            // matches the utf-16 declaration written by AddXmlStructure.
            string s = ReadFileToString(filename, out encoding);

            if (s == null)
                s = "";

            s = AddXmlStructure(s, ref bFileUpdated);

            // Nothing is written when <Config> was already present, and the result is then false.
            if (bFileUpdated)
                try
                {
                    using (TextWriter objStreamWriter = new StreamWriter(filename, false, encoding))    // overwrite, and keep original encoding
                        objStreamWriter.Write(s);
                }
                catch (Exception)
                {
                    return false;
                }

            return bFileUpdated;
        }

        /// <summary>
        /// Decodes only the five predefined entities; numeric character references stay as they
        /// are. Null and empty strings are returned unchanged.
        /// </summary>
        public static string UnescapeXml(string s)
        {
            string unxml = s;
            if (!String.IsNullOrEmpty(unxml))
            {
                unxml = unxml.Replace("&apos;", "'");
                unxml = unxml.Replace("&quot;", "\"");
                unxml = unxml.Replace("&gt;", ">");
                unxml = unxml.Replace("&lt;", "<");
                // "&amp;" is replaced last so "&amp;lt;" becomes "&lt;" rather than "<".
                unxml = unxml.Replace("&amp;", "&");
            }
            return unxml;
        }
        #endregion

        #region Utils Functions
        // Reads an attribute of a given node.
        private static string ReadAttribute(XmlNode nd, string attributeName)
        {
            return ReadAttribute(nd, attributeName, null);
        }

        // Reads an attribute of a given node.
        private static string ReadAttribute(XmlNode nd, string attributeName, string defaultValue)
        {
            // An attribute that is present but empty counts as missing and yields defaultValue.
            // Example: MediaCenterName="" gives string.Empty through the three-argument call,
            // while XmltvName="" gives null.
            string value = defaultValue;

            XmlAttribute attr = nd.Attributes[attributeName];

            if (attr != null && attr.Value != string.Empty)
                value = attr.Value;

            return value;
        }
        #endregion

        #region XMLTV Configuration Tool
        /// <summary>
        /// Returns false only when the file is missing or the write fails. It also returns true
        /// when nothing needed writing.
        /// </summary>
        public static bool WriteChannelList(string filename, List<BridgeChannel> channelList)
        {
            System.Text.Encoding encoding;
            string configFileString = ReadFileToString(filename, out encoding);

            if (configFileString == null)
                return false;

            // When the xml configuration already exists, we must remove the existing structure

            bool bFileUpdated = false;

            Match m = Regex.Match(configFileString,
            @"<\s*Channel\s+.*/>",
            RegexOptions.IgnoreCase);
            // The file is rewritten when it already has a self-closing Channel tag or the new list
            // is not empty. An empty list with no existing channels leaves the file alone.
            if (m.Success || channelList.Count != 0)
            {
                configFileString = Regex.Replace(
                configFileString,
                @"\s*<\s*Channel\s+.*/>",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

                bFileUpdated = true;
            }


            // Replace the structure with the one contained in the channel list

            StringWriter sw = new StringWriter();

            // Each channel becomes one self-closing Channel line with a four-space indent. Zero
            // channel numbers become empty attributes, which GetChannelList reads back as zero,
            // while Index is always written, even when zero.
            foreach (BridgeChannel program in channelList)
            {
                sw.Write("    <Channel");

                sw.Write(" SetTopBoxChannelNumber=\"{0}\"",
                (program.SetTopBoxChannelNumber == 0 ? string.Empty : program.SetTopBoxChannelNumber.ToString()));

                sw.Write(" SetTopBoxChannelSubNumber=\"{0}\"",
                (program.SetTopBoxChannelSubNumber == 0 ? string.Empty : program.SetTopBoxChannelSubNumber.ToString()));

                sw.Write(" WmisUId=\"{0}\"",
                SecurityElement.Escape(program.WmisUId));

                sw.Write(" BridgeChannelType=\"{0}\"",
                program.Type.ToString());

                sw.Write(" MediaCenterName=\"{0}\"",
                SecurityElement.Escape(program.MediaCenterName == null ? string.Empty : program.MediaCenterName));

                sw.Write(" Index=\"{0}\"",
                program.Index.ToString());

                sw.Write(" XmltvChannelId=\"{0}\"",
                SecurityElement.Escape(program.XmltvChannelId));

                sw.Write(" XmltvName=\"{0}\"",
                SecurityElement.Escape(program.XmltvName));

                // TuningInfo is omitted entirely when null or empty.
                if (program.TuningInfo != null && program.TuningInfo.Length > 0)
                    sw.Write(" TuningInfo=\"{0}\"", SecurityElement.Escape(program.TuningInfo));

                sw.Write("/>\r\n");
            }


            // Add the channel structure just before </Config>
            if (bFileUpdated)
            {
                // The buffer ends with a new </Config>, so replacing the file's closing tag with
                // it puts the channels just before the end of the root. If the file has no closing
                // Config tag, nothing is inserted.
                sw.Write("</Config>\r\n");

                configFileString = Regex.Replace(
                configFileString,
                @"<\s*/Config\s*>",
                sw.ToString(),
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }

            sw.Dispose();

            // Save the config structure to file
            if (bFileUpdated)
                try
                {
                    using (TextWriter objStreamWriter = new StreamWriter(filename, false, encoding))    // overwrite, and keep original encoding
                        objStreamWriter.Write(configFileString);
                }
                catch (Exception)
                {
                    return false;
                }

            return true;
        }
        #endregion

        #region I/O Functions
        /// <summary>
        /// Detects the encoding from a byte order mark, so a file written back with the returned
        /// encoding keeps its UTF-16 or UTF-8 form. Returns null and Encoding.Unicode for a missing
        /// file.
        /// </summary>
        public static string ReadFileToString(string filename, out System.Text.Encoding encoding)
        {
            if (File.Exists(filename))
            {
                StreamReader objStreamReader = new StreamReader(filename, true);
                using (TextReader objTextReader = objStreamReader)
                {
                    string fileData = objTextReader.ReadToEnd();

                    // CurrentEncoding is read after ReadToEnd because StreamReader only detects
                    // the encoding once it has read data.
                    encoding = objStreamReader.CurrentEncoding;

                    return fileData;
                }
            }

            encoding = System.Text.Encoding.Unicode;            // default encoding
            return null;
        }

        /// <summary>
        /// For callers that do not write the file back and so need no encoding.
        /// </summary>
        public static string ReadFileToString(string filename)
        {
            System.Text.Encoding encoding;
            return ReadFileToString(filename, out encoding);
        }

        #endregion
    }
}
