/*
 * Loads frequency markets from an XML file, scans the chosen frequencies through
 * BridgeConfig.Configuration.FScanBdaChannel, and shows the virtual channels it finds. The
 * constructor sets the layout for the dialog type, and OnLoad fills the market and signal combos.
 * OnBtnScan, which OnShown also runs in list mode, asks which frequencies to scan and hands them
 * to ScanFrequencies. ScanFrequencies parses each frequency's result into ScannedChannel objects,
 * and UpdateChannelList swaps them into both the list view and the single-channel combo. Callers
 * read results with GetScannedChannels or GetSelectedScannedChannel, and ScannedChannel.TuningInfo
 * and CreateScannedChannelFromConfig convert a channel to and from a seven-field pipe-separated
 * string.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Reflection;


namespace ConfigTool
{
  public partial class WndScan : Form
  {
    #region enums
    /// <summary>
    /// Chosen in CbSignalType; ScanFrequencies maps ATSC to the 8VSB modulation and QAM to both QAM
    /// modulations.
    /// </summary>
    public enum eSignalType
    {
      ATSC,
      QAM,
    }

    /// <summary>
    /// Picks the layout in the constructor and the rule OnUpdateBtnOk uses to enable the OK button.
    /// </summary>
    public enum eDialogType
    {
      ShowChannelList,
      SelectChannel,
    }
    #endregion

    #region classes
    /// <summary>
    /// One frequency entry of a market read from the frequencies XML; Frequency is in KHz, as the
    /// scan progress message shows.
    /// </summary>
    public class TuningInfo
    {
      public UInt32 ChannelNumber;
      public UInt32 Frequency;

      public string DisplayName
      {
        get
        {
          // Divides KHz by 1000 for display, so channel 2 at 57000 gives "2 (57.000MHz)".
          return string.Format("{0} ({1:0.000}MHz)", ChannelNumber, ((double)Frequency) / 1000);
        }
      }
    }

    public class Market
    {
      public string DisplayName
      {
        get
        {
          // TuningInfos must be non-null here; ReadFrequenciesFile always assigns a list before
          // the market is shown.
          return m_name + " (" + m_tuningInfos.Count + " frequencies)";
        }
      }

      public string Name
      {
        get
        {
          return m_name;
        }
        set
        {
          m_name = value;
        }
      }

      public List<TuningInfo> TuningInfos
      {
        get
        {
          return m_tuningInfos;
        }
        set
        {
          m_tuningInfos = value;
        }
      }


      private string m_name;
      private List<TuningInfo> m_tuningInfos;
    }

    /// <summary>
    /// Pairs a display name and a Config modulation enum with the constant that is passed to the
    /// scan call and stored in the tuning string.
    /// </summary>
    public class ModulationType
    {
      public ModulationType(string name, Config.eModulationType type, UInt32 win32Constant)
      {
        m_name = name;
        m_type = type;
        m_win32Constant = win32Constant;
      }

      public string DisplayName
      {
        get
        {
          return m_name;
        }
      }

      public string Name
      {
        get
        {
          return m_name;
        }
        set
        {
          m_name = value;
        }
      }

      public Config.eModulationType Type
      {
        get
        {
          return m_type;
        }
        set
        {
          m_type = value;
        }
      }

      public UInt32 Win32Constant
      {
        get
        {
          return m_win32Constant;
        }
        set
        {
          m_win32Constant = value;
        }
      }

      private string m_name;
      private Config.eModulationType m_type;
      private UInt32 m_win32Constant;
    }

    public class SignalType
    {
      public SignalType(string name, eSignalType type)
      {
        m_name = name;
        m_type = type;
      }

      public string DisplayName
      {
        get
        {
          return m_name;
        }
      }

      public string Name
      {
        get
        {
          return m_name;
        }
        set
        {
          m_name = value;
        }
      }

      public eSignalType Type
      {
        get
        {
          return m_type;
        }
        set
        {
          m_type = value;
        }
      }

      private string m_name;
      private eSignalType m_type;
    }

    /// <summary>
    /// One virtual channel found by a scan or rebuilt from config; instances are kept in
    /// ListViewItem.Tag and as CbSingleChannel items.
    /// </summary>
    public class ScannedChannel
    {
      public string DisplayName
      {
        get
        {
          // CbSingleChannel shows this text, for example "7.1 NAME" for virtual number 7,
          // sub-number 1.
          return VirtualNumber + "." + VirtualSubNumber + " " + Name;
        }
      }

      public string TuningInfo
      {
        get
        {
          // The field order must match the parse order in CreateScannedChannelFromConfig; the name
          // and virtual numbers are not part of this string and travel separately.
          return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}",
           PhysicalNumber, Frequency, ModulationType.Win32Constant,
           AudioPid, VideoPid, PCR, PMT);
        }
      }

      public UInt32 VirtualNumber;
      public UInt32 VirtualSubNumber;
      public string Name;
      public string Description;
      public UInt32 PhysicalNumber;
      public UInt32 Frequency;
      public UInt32 AudioPid;
      public UInt32 VideoPid;
      public UInt32 PCR;
      public UInt32 PMT;
      public ModulationType ModulationType;

      public object Tag;

      /// <summary>
      /// Two channels count as equal when virtual and sub numbers, physical number, frequency and
      /// modulation constant all match; Name, PIDs and Tag are ignored.
      /// </summary>
      public bool Equals(ScannedChannel scannedChannel)
      {
        return this.VirtualNumber == scannedChannel.VirtualNumber &&
               this.VirtualSubNumber == scannedChannel.VirtualSubNumber &&
               this.PhysicalNumber == scannedChannel.PhysicalNumber &&
               this.Frequency == scannedChannel.Frequency &&
               scannedChannel.ModulationType != null &&
               this.ModulationType.Win32Constant == scannedChannel.ModulationType.Win32Constant;
      }
    }

    #endregion

    public WndScan(eDialogType dialogType)
    {
      m_dialogType = dialogType;
      InitializeComponent();
      InitCommandManager();

      m_modulationTypes = GetModulationTypes();
      m_signalTypes = GetSignalTypes();

      int diffHeight;
      switch (dialogType)
      {
        case eDialogType.ShowChannelList:
          // Moves the channel panel up to the hidden scan button's top and grows it so its bottom
          // edge stays put. Both points are in screen coordinates, so the offset cancels: bottom
          // 183+259=442 minus top 103 gives a height of 339.
          Point p = PnlChannels.PointToScreen(new Point(0, PnlChannels.Height));
          diffHeight = p.Y - BtnScan.PointToScreen(new Point(0, 0)).Y;
          PnlChannels.Top = BtnScan.Top;
          PnlChannels.Height = diffHeight;
          BtnScan.Hide();
          PnlSingleChannel.Hide();
          BtnOk.Text = "Close";
          // The only visible button takes Cancel's place at the right.
          BtnOk.Left = BtnCancel.Left;
          BtnCancel.Hide();
          break;

        case eDialogType.SelectChannel:
          PnlChannels.Hide();
          // Shrinks the form by the hidden panel's height (259 as designed), which leaves only the
          // scan controls and the single-channel combo.
          this.Height -= PnlChannels.Height;
          break;
      }
    }

    #region public methods
    /// <summary>
    /// Columns follow the designer's order: physical number, "virtual.sub", name, modulation.
    /// ModulationType must be non-null. The Tag is what GetScannedChannels, deletion and
    /// UpdateChannelList read back.
    /// </summary>
    public void AddScannedChannel(ScannedChannel scannedChannel)
    {
      ListViewItem item = new ListViewItem(new String[] { scannedChannel.PhysicalNumber.ToString(),
        scannedChannel.VirtualNumber + "." + scannedChannel.VirtualSubNumber, scannedChannel.Name,
        scannedChannel.ModulationType.DisplayName});
      item.Tag = scannedChannel;
      LvChannels.Items.Add(item);
    }

    /// <summary>
    /// Rebuilds a channel from a stored tuning string. It returns null when the string is empty,
    /// has fewer than seven fields, has any non-numeric field, or has an unknown modulation
    /// constant. Fields past the seventh are ignored.
    /// </summary>
    public static ScannedChannel CreateScannedChannelFromConfig(string name, UInt32 virtualNumber, UInt32 virtualSubNumber, string tuningInfo)
    {
      ScannedChannel scannedChannel = new ScannedChannel();
      scannedChannel.Name = name;
      scannedChannel.VirtualNumber = virtualNumber;
      scannedChannel.VirtualSubNumber = virtualSubNumber;

      if (tuningInfo == null || tuningInfo.Length == 0)
      {
        return null;
      }
      string[] tuningDetails = tuningInfo.Split(new char[] { '|' });
      if (tuningDetails.Length < 7)
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[0], out scannedChannel.PhysicalNumber))
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[1], out scannedChannel.Frequency))
      {
        return null;
      }
      UInt32 win32Constant;
      if (!UInt32.TryParse(tuningDetails[2], out win32Constant))
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[3], out scannedChannel.AudioPid))
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[4], out scannedChannel.VideoPid))
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[5], out scannedChannel.PCR))
      {
        return null;
      }
      if (!UInt32.TryParse(tuningDetails[6], out scannedChannel.PMT))
      {
        return null;
      }
      // For example, "2|57000|23|52|51|49|48" gives physical 2, frequency 57000 and constant 23,
      // which matches the "ATSC (8VSB)" entry.
      scannedChannel.ModulationType = GetModulationTypeFromWin32Constant(win32Constant);
      if (scannedChannel.ModulationType == null)
      {
        return null;
      }
      return scannedChannel;
    }

    public System.IO.Stream GetEmbeddedFile(string fileName)
    {
      Assembly myAssembly = Assembly.GetExecutingAssembly();
      // The resource name is the namespace plus ".Resources.", for example
      // "ConfigTool.Resources.AtscFrequencies.xml". GetManifestResourceStream returns null when no
      // such resource exists.
      return myAssembly.GetManifestResourceStream(this.GetType().Namespace + ".Resources." + fileName);
    }

    /// <summary>
    /// Does a linear search over a fresh list from GetModulationTypes, so the returned object is
    /// never the same instance as the ones in m_modulationTypes.
    /// </summary>
    public static ModulationType GetModulationTypeFromWin32Constant(UInt32 win32Constant)
    {
      List<ModulationType> modulationTypes = GetModulationTypes();
      foreach (ModulationType modulationType in modulationTypes)
      {
        if (modulationType.Win32Constant == win32Constant)
        {
          return modulationType;
        }
      }
      return null;
    }

    public static List<ModulationType> GetModulationTypes()
    {
      return new List<ModulationType>(){
          new ModulationType("ATSC (8VSB)", Config.eModulationType.ModulationType8VSB, 23),
          new ModulationType("Digital Cable (QAM 64))", Config.eModulationType.ModulationType64QAM , 3),
          new ModulationType("Digital Cable (QAM 256)", Config.eModulationType.ModulationType256QAM, 11)
        };
    }

    /// <summary>
    /// Returns the list view's rows in display order, which LvChannels keeps sorted in ascending
    /// order.
    /// </summary>
    public List<ScannedChannel> GetScannedChannels()
    {
      List<ScannedChannel> scannedChannels = new List<ScannedChannel>();
      foreach (ListViewItem item in LvChannels.Items)
      {
        scannedChannels.Add((ScannedChannel)item.Tag);
      }
      return scannedChannels;
    }

    public ScannedChannel GetSelectedScannedChannel()
    {
      return (ScannedChannel)CbSingleChannel.SelectedItem;
    }

    public static List<SignalType> GetSignalTypes()
    {
      return new List<SignalType>(){
          new SignalType("ATSC", eSignalType.ATSC),
          new SignalType("QAM", eSignalType.QAM)
        };
    }

    public static List<Market> ReadFrequenciesFile(Stream file)
    {
      XmlDocument doc = new XmlDocument();
      // With no resolver set, external DTDs and entities in the file are not fetched.
      doc.XmlResolver = null;
      doc.Load(file);
      // Expects a root Frequencies element with Market children; any other root yields an empty
      // list.
      XmlNodeList marketNodes = doc.SelectNodes("Frequencies/Market");
      List<Market> markets = new List<Market>();
      foreach (XmlNode marketNode in marketNodes)
      {
        Market market = new Market();
        market.TuningInfos = new List<TuningInfo>();
        if (marketNode.Attributes.GetNamedItem("Name") != null && marketNode.Attributes.GetNamedItem("Name").Value.Length > 0)
        {
          market.Name = marketNode.Attributes.GetNamedItem("Name").Value;
        }
        else
        {
          market.Name = "Unknown (Name attribute not defined)";
        }

        // An entry is kept only if ChannelNumber and Frequency are both present, non-empty and
        // parse as UInt32; any other entry is skipped silently. A market is still added when none
        // of its entries survive.
        XmlNodeList tuningInfos = marketNode.SelectNodes("TuningInfo");
        foreach (XmlNode tuningInfoNode in tuningInfos)
        {
          TuningInfo tuningInfo = new TuningInfo();
          if (tuningInfoNode.Attributes.GetNamedItem("ChannelNumber") != null && tuningInfoNode.Attributes.GetNamedItem("ChannelNumber").Value.Length != 0)
          {
            bool success = UInt32.TryParse(tuningInfoNode.Attributes.GetNamedItem("ChannelNumber").Value, out tuningInfo.ChannelNumber);
            if (success && tuningInfoNode.Attributes.GetNamedItem("Frequency") != null && tuningInfoNode.Attributes.GetNamedItem("Frequency").Value.Length != 0)
            {
              success = UInt32.TryParse(tuningInfoNode.Attributes.GetNamedItem("Frequency").Value, out tuningInfo.Frequency);
              if (success)
              {
                market.TuningInfos.Add(tuningInfo);
              }
            }
          }
        }

        markets.Add(market);
      }
      return markets;
    }
    #endregion

    #region event handlers
    private void OnBtnDelete(object sender, EventArgs e)
    {
      // Copies the selection first, because removing items while enumerating SelectedItems would
      // change that collection mid-loop.
      List<ListViewItem> removeItems = new List<ListViewItem>();
      foreach (ListViewItem item in LvChannels.SelectedItems)
      {
        removeItems.Add(item);
      }
      foreach (ListViewItem item in removeItems)
      {
        item.Remove();
      }
    }

    private void OnBtnScan(object sender, EventArgs e)
    {
      string errorMsg = string.Empty;
      bool success = true;
      if (CbMarket.SelectedItem == null)
      {
        MessageBox.Show("No frequencies market selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        return;
      }

      WndSelectFrequencies dlg = new WndSelectFrequencies();

      // Adds every frequency of the market unchecked, then checks each frequency already in the
      // list, so earlier scans show up as preselected.
      foreach (TuningInfo tuningInfo in ((Market)CbMarket.SelectedItem).TuningInfos)
      {
        dlg.AddTuningInfo(tuningInfo, false);
      }
      foreach (ListViewItem item in LvChannels.Items)
      {
        dlg.SetTuningInfoCheck(((ScannedChannel)(item.Tag)).Frequency, true);
      }

      DialogResult dlgResult = dlg.ShowDialog();
      if (dlgResult == DialogResult.OK)
      {
        WndWait dlgWait = new WndWait();
        // The scan runs inside the wait dialog's callback; success and errorMsg are captured
        // locals that the callback writes before the check below.
        dlgWait.ShowDialog("Scanning tuner...", true, delegate(WndWait wnd, object param)
        {
          success = ScanFrequencies(dlg.GetCheckedTuningInfo(), (SignalType)CbSignalType.SelectedItem, dlgWait, out errorMsg);
        }, null);
        if (!success)
        {
          MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
    }

    private void OnLoad(object sender, EventArgs e)
    {
      Stream frequenciesFile = null;
      try
      {
        // Prefers an AtscFrequencies.xml in the working directory. Any error while opening it is
        // swallowed, and the embedded copy is used instead.
        if (File.Exists("AtscFrequencies.xml"))
        {
          frequenciesFile = File.OpenRead("AtscFrequencies.xml");
        }
      }
      catch (Exception)
      {
      }
      if (frequenciesFile == null)
      {
        frequenciesFile = GetEmbeddedFile("AtscFrequencies.xml");
      }

      using (frequenciesFile)
        m_markets = ReadFrequenciesFile(frequenciesFile);
      foreach (Market market in m_markets)
      {
        CbMarket.Items.Add(market);
      }
      CbMarket.DisplayMember = "DisplayName";
      // Setting index 0 requires at least one market in the file.
      CbMarket.SelectedIndex = 0;

      foreach (SignalType signalType in m_signalTypes)
      {
        CbSignalType.Items.Add(signalType);
      }
      CbSignalType.DisplayMember = "DisplayName";
      CbSignalType.SelectedIndex = 0;
    }

    private void OnShown(object sender, EventArgs e)
    {
      if (m_dialogType == eDialogType.ShowChannelList)
      {
        // In list mode the scan button is hidden, so the frequency dialog opens as soon as the
        // form appears.
        OnBtnScan(null, null);
      }
    }
    #endregion

    #region private methods
    private bool ScanFrequencies(List<TuningInfo> tuningInfos, SignalType signalType, WndWait wndWait, out string errorMsg)
    {
      bool result;
      StringBuilder channelsList;
      string[] channels;
      ScannedChannel scannedChannel;
      TuningInfo tuningInfo;
      List<ScannedChannel> scannedChannels;
      StringBuilder errorMessage = new StringBuilder(1024);
      errorMsg = string.Empty;
      UInt32 totalChannelsFound = 0;
      List<ModulationType> modulationTypes = new List<ModulationType>();
      MethodInvoker channelListInvoker = null;

      // Keeps the modulations that fit the signal type, in m_modulationTypes order: ATSC keeps
      // 8VSB, QAM keeps 64QAM and then 256QAM.
      foreach (ModulationType modulationType in m_modulationTypes)
      {
        if (signalType.Type == eSignalType.ATSC && modulationType.Type == Config.eModulationType.ModulationType8VSB)
        {
          modulationTypes.Add(modulationType);
        }
        else if (signalType.Type == eSignalType.QAM && modulationType.Type == Config.eModulationType.ModulationType64QAM)
        {
          modulationTypes.Add(modulationType);
        }
        else if (signalType.Type == eSignalType.QAM && modulationType.Type == Config.eModulationType.ModulationType256QAM)
        {
          modulationTypes.Add(modulationType);
        }
      }

      for (int i = 0; i < tuningInfos.Count; i++)
      {
        tuningInfo = tuningInfos[i];
        if (wndWait.IsCancelRequested())
        {
          break;
        }

        if (wndWait != null)
        {
          wndWait.SetMessage(totalChannelsFound + " virtual channel(s) found. Scanning frequency " + (i + 1) + "/" + tuningInfos.Count + ": " + tuningInfo.ChannelNumber + " (" + tuningInfo.Frequency + "KHz)");
        }

        bool foundChannels = false;
        channels = null;
        ModulationType usedModulationType = null;
        // Tries each modulation in turn, with a 5000 timeout, and stops at the first one that
        // returns a well-formed, non-empty list. When the call fails it shows the error and leaves
        // this frequency with nothing found.
        foreach (ModulationType modulationType in modulationTypes)
        {
          // The builder's capacity is passed as the buffer size. errorMessage is one
          // 1024-character buffer reused across calls.
          channelsList = new StringBuilder(20000);
          result = BridgeConfig.Configuration.FScanBdaChannel(
            Config.GetSourceName(),
            tuningInfo.ChannelNumber,
            tuningInfo.Frequency,
            modulationType.Win32Constant,
            5000,
            channelsList,
            channelsList.Capacity,
            errorMessage,
            errorMessage.Capacity);
          if (!result)
          {
            MessageBox.Show("Failed to scan: " + errorMessage.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            break;
          }

          channels = channelsList.ToString().Split(new char[] { '|' });
          // Splitting an empty result yields one empty element, which means no channels on this
          // modulation, so the next modulation is tried.
          if (channels.Length == 1 && channels[0].Length == 0)
          {
            continue;
          }
          // Each channel takes eight fields: virtual number, sub-number, name, description, audio
          // PID, video PID, PCR and PMT. For example, 16 fields give two channels.
          if ((channels.Length % 8) != 0)
          {
            MessageBox.Show("Failed to scanned channel list: Scanned channel list is missing data", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            continue;
          }
          foundChannels = true;
          usedModulationType = modulationType;
          break;
        }

        if (foundChannels)
        {
          scannedChannels = new List<ScannedChannel>();
          for (int j = 0; j < channels.Length / 8; j++)
          {
            scannedChannel = new ScannedChannel();
            scannedChannel.VirtualNumber = UInt32.Parse(channels[j * 8]);
            scannedChannel.VirtualSubNumber = UInt32.Parse(channels[j * 8 + 1]);
            scannedChannel.Name = channels[j * 8 + 2];
            scannedChannel.Description = channels[j * 8 + 3];
            scannedChannel.AudioPid = UInt32.Parse(channels[j * 8 + 4]);
            scannedChannel.VideoPid = UInt32.Parse(channels[j * 8 + 5]);
            scannedChannel.PCR = UInt32.Parse(channels[j * 8 + 6]);
            scannedChannel.PMT = UInt32.Parse(channels[j * 8 + 7]);
            scannedChannel.PhysicalNumber = tuningInfo.ChannelNumber;
            scannedChannel.Frequency = tuningInfo.Frequency;
            scannedChannel.ModulationType = usedModulationType;
            scannedChannels.Add(scannedChannel);
            totalChannelsFound++;
          }
          // Built once, but it captures the method-level tuningInfo and scannedChannels variables.
          // Invoke runs it synchronously, so each call sees the current frequency and its
          // channels.
          if (channelListInvoker == null)
          {
            channelListInvoker = delegate()
            {
              UpdateChannelList(tuningInfo, scannedChannels);
            };
          }
          this.Invoke(channelListInvoker);
        }
      }

      if (totalChannelsFound == 0)
      {
        MessageBox.Show("No channels detected", "Scan", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      result = true;
      return result;
    }

    /// <summary>
    /// Replaces any channels already listed for this frequency and physical number, so rescanning a
    /// frequency does not duplicate entries.
    /// </summary>
    private void UpdateChannelList(TuningInfo tuningInfo, List<ScannedChannel> scannedChannels)
    {
      List<ListViewItem> removeItems = new List<ListViewItem>();
      foreach (ListViewItem item in LvChannels.Items)
      {
        if (((ScannedChannel)(item.Tag)).Frequency == tuningInfo.Frequency &&
            ((ScannedChannel)(item.Tag)).PhysicalNumber == tuningInfo.ChannelNumber)
        {
          removeItems.Add(item);
        }
      }

      foreach (ListViewItem item in removeItems)
      {
        item.Remove();
        // Also removes the same ScannedChannel objects from the combo so the two lists stay in
        // step.
        CbSingleChannel.Items.Remove(item.Tag);
      }

      foreach (ScannedChannel scannedChannel in scannedChannels)
      {
        AddScannedChannel(scannedChannel);
        CbSingleChannel.Items.Add(scannedChannel);
        // Selects the first added channel only when nothing is selected, which enables OK in
        // SelectChannel mode.
        if (CbSingleChannel.SelectedItem == null)
        {
          CbSingleChannel.SelectedItem = scannedChannel;
        }
      }
    }
    #endregion

    #region private variables
    /// <summary>
    /// Filled in OnLoad from the XML file and fed to CbMarket.
    /// </summary>
    private List<Market> m_markets;
    private List<SignalType> m_signalTypes;
    private List<ModulationType> m_modulationTypes;
    private eDialogType m_dialogType;
    /// <summary>
    /// Created in InitCommandManager; its OnUpdate callbacks OnUpdateBtnDelete and OnUpdateBtnOk
    /// set the Delete and OK enabled states.
    /// </summary>
    private CommandManager m_commandManager;
    #endregion
  }
}
