/*
 * Runs one port's link to a set of addressed modules. Outgoing messages are prefixed with a module
 * header, given a one-byte checksum and queued on the main hub's port queue. Incoming text
 * collects in RcvFragment and is read back one line at a time. Timer_100 counts down the busy
 * counters and raises HundMs_Send; the tick-gated steps clear that flag, so each of them runs at
 * most once per tick. ConnectSeq or ConnectSeqMff5 advances ConnectState until the base module is
 * listed. UpgradeSeq runs a separate UpgradeState machine over the same buffers, and UpgradeDone
 * hands back by clearing ModuleList and resetting ConnectState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZendaTia
{
  /// <summary>
  /// One instance serves one port name. The hub passed to the constructor must already have
  /// main_hub set, because logging, the port queue and the product queue are all reached through
  /// it.
  /// </summary>
  public class cConnect
  {
    /// <summary>
    /// Every PortPackage sent from here is keyed by this name, and GetPortBusy and the RcvDead log
    /// also use it. A name starting with "CAN" carries a hex address after its first three
    /// characters.
    /// </summary>
    public string PortName = "";
    /// <summary>
    /// CapturePnSn fills PartNumber, SerialNumber and Description from the base unit's identity
    /// reply, with leading zeros stripped from the serial. MsgToPort later uses this pair to find
    /// the header.
    /// </summary>
    public string PartNumber = "";
    public string SerialNumber = "";
    public string Description = "";
    private cConnectHub connect_hub;
    private MainHub main_hub;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Set when the boot identity reply repeats more than ten times without the application
    /// answering. RequestModules then keeps queuing a request, and ugExitToBoot and
    /// ugExitToBootOnValid skip their sends.
    /// </summary>
    public bool NoApplication_connect = false;
    private DateTime ConnectTime = DateTime.Now;
    /// <summary>
    /// The default "2B" is the same address that appears in the module list prefixes checked by
    /// RcvModulePgn. The constructor replaces it with the CAN address for CAN ports.
    /// </summary>
    public string SourceAddress = "2B";
    /// <summary>
    /// Starts at 19 and is incremented once per Timer_100 call, so it passes 20 after two ticks and
    /// the first module list request goes out without waiting a full period.
    /// </summary>
    private int ReqModulesCount = 19;
    public bool BlueToothPort;
    public bool mff_one_active;
    /// <summary>
    /// Created on the first SendToPort call while mff_one_active is set. ReadSerialLine only
    /// converts replies once this object exists.
    /// </summary>
    public cMffOne oMffOne = null;
    /// <summary>
    /// ModDescList is cleared before each module list request and refilled from the replies.
    /// ModuleList is the live list that RemoveModules and AddModules bring into line with it.
    /// </summary>
    public List<Module> ModDescList;
    public List<Module> ModuleList;
    /// <summary>
    /// Also starts at 19, so CheckNoApp probes a module on the first ready tick. After that it
    /// probes one module, chosen round-robin through NoAppModule, every six ticks.
    /// </summary>
    private int NoAppCount = 19;
    private int NoAppModule;

    //port state
    public bool PortConnected = false;
    /// <summary>
    /// Only a "PORT_OPEN" package sets this flag, and this class never clears it. After the first
    /// open, later reconnects pass ConnectOpenPort's open check on their first tick.
    /// </summary>
    private bool PortOpenDetected = false;
    public int PortAddress;
    /// <summary>
    /// These three counters count down once per Timer_100 tick. MffBusy and XferBusy must both be
    /// zero for isPortReady. XmitBusy only holds off the RcvDead count.
    /// </summary>
    public int MffBusy;
    public int XferBusy;
    public int XmitBusy;
    public bool EnableIdReq;
    /// <summary>
    /// Counts RcvDead calls since the last reset. RequestModules sends a probe once it exceeds 4,
    /// and RcvDead reports the link dead once it exceeds 10.
    /// </summary>
    public int RcvDeadCnt;
    public bool RcvDeadEnable;
    /// <summary>
    /// Selects which upgrade command family is used: 7 sends each branching step to its *_7 method,
    /// and any other value takes the *_3 path. ConnectSeqMff5 also stores 5 after the Mff5 identity
    /// reply.
    /// </summary>
    private int PgnSupport;
    /// <summary>
    /// Raised by every Timer_100 call and cleared by the first tick-gated step that sees it.
    /// ConnectSeqMff5 also clears it after its switch whether or not a step used it.
    /// </summary>
    public bool HundMs_Send;

    //add bootloader to list first then report module
    private int CONNECT_ADD_BASE = 2;


    #region Sequence
    private int ConnectState = 0;

    public int TestCount = 0;
    private string BootPn = "";
    private string AppCheckSum = "";

    private string ugPartNumber = "", ugSerialNumber = "";
    private string ugAppVersion = "";
    //number of lines xfer per Wxxxx
    private int ugLinesPerXfer = 1;
    //destination of upgrade message
    private string baseHeader_3 = "HF92B";

    // destination of upgrade message - to bootloader
    private string baseHeader_7 = "H2BF9";
    /// <summary>
    /// Text received but not yet consumed. It may end in a partial line, which stays here until its
    /// newline arrives.
    /// </summary>
    public string RcvFragment = "";
    public string RcvFragmentMFF5 = "";
    /// <summary>
    /// Holds at most one pending request. After each ConnectSeq or ConnectSeqMff5 step it is sent
    /// as "PGN_FIT" and emptied, so a later assignment within the same step replaces an earlier
    /// one.
    /// </summary>
    public string ReqPortSendBuff = "";
    /// <summary>
    /// Headers of the module being upgraded, taken from GetSendHeader3 and GetSendHeader7 in
    /// StartUpgradeSeq. Only these headers address upgrade traffic.
    /// </summary>
    private string ugHeader_3 = "", ugHeader_7 = "";

    /// <summary>
    /// State 13 is ugNotifyDone, so a rejected upgrade still passes through the notify,
    /// exit-to-application and detect steps. State 16 goes straight to UpgradeDone.
    /// </summary>
    private int UP_GRADE_EXIT = 13;
    private int UP_GRADE_DONE = 16;
    #endregion


    /// <summary>
    /// Zero means no upgrade is running, and UpGradeActive tests only this value.
    /// </summary>
    private int UpgradeState;
    private int XmitLineNumber;
    private int FailCnt_3;
    private int FailCnt_7;
    private int FailCnt_ug;
    private int SubSeq = 0;
    /// <summary>
    /// ugNextState sets RcvRepeat to 99. The first retry check (RcvRepeat &gt; 5) in a new state
    /// therefore fires on the first tick: 99 becomes 100, resets to 0 and sends the request at
    /// once.
    /// </summary>
    private int ugReplyCnt = 0, RcvRepeat = 0;

    /// <summary>
    /// StartUpgradeSeq sets ugFileList to the file lines passed in. ugCopyUpgradeData splits them:
    /// lines starting "T:" go to ugDataList and all others go to ugHeaderList.
    /// </summary>
    private List<string> ugHeaderList;
    private List<string> ugDataList;
    private List<string> ugFileList;
    /// <summary>
    /// Set by FindStartEnd from the "T:" addresses. ugMinAddress is also sent as the start address
    /// in the second family's checksum commands.
    /// </summary>
    private int ugMinAddress = 0;
    private int ugMaxAddress = 0;
    private int ugDataSize = 0;
    private bool WaitingForReply = false;
    private int ugDelay100 = 0;
    /// <summary>
    /// The program size read from the "8705" reply in CheckAddrRange_7. It is sent back with
    /// ugMinAddress in the "0709" and "070A" commands.
    /// </summary>
    private int ugProgSize = 0;
    public Module mdToRemove;
    public string mdToRemoveDesc = "";

    /// <summary>
    /// The one part number that RcvModulePgn watches for an upgrade prompt. FindEheFile matches
    /// upgrade files against the same value.
    /// </summary>
    public string pnPatched = "7764"; 
    public string version7764 = "";
    public string version7764File = "";
    private Timer timer;
    public DialogResult result;
    public bool pn7764PpShown = false;
    /// <summary>
    /// Set after an identity request is sent to the pnPatched module. pn7764PpShown then allows the
    /// prompt only once per instance.
    /// </summary>
    public bool lookingFor7764Upgr = false;
    private bool CheckForUpgradeDone = false;

    //for connecting to an Mff5 Unit
    public string strPortAddr = "00";
    public string ComPort = "";
    public string ApplicationStatus = "";
    public List<string> connectCommunicationMFF5 = new List<string>();
    public Boolean ApplicationRuning = false;
    UnitsConnected uConnected = new UnitsConnected();
    public List<UnitsConnected> UnitsConnectedList;
    public static bool appHasBeenValidated;
    public int commCounter;
    public int Mff5StatusCounter;
    public int preMff5Counter;
    public int openP;

    public int ValidCkSum;
    public bool IdBlock;
    public bool AntiBrick;
    public bool EngRun;
    //change when oMffOne is on
    public bool isMod = false;


    #region Constructor
    /// <summary>
    /// Builds the empty lists, copies the port flags and logs a start note. For CAN ports it also
    /// derives the address, the source address and both base headers from the port name.
    /// </summary>
    public cConnect(string MyPortName, cConnectHub MyHub, bool MyBlueTooth, bool MyMffOne)
    {
      components = new System.ComponentModel.Container();
      PortName = MyPortName;

      connect_hub = MyHub;
      main_hub = connect_hub.main_hub;
      BlueToothPort = MyBlueTooth;
      mff_one_active = MyMffOne;

      ugHeaderList = new List<string>();
      ugDataList = new List<string>();
      ugFileList = new List<string>();
      ModDescList = new List<Module>();
      ModuleList = new List<Module>();
      string strPortType = "USB";
      if (MyBlueTooth)
      {
        strPortType = "BlueTooth";
      }
      if (PortName.StartsWith("CAN"))
      {
        //require CAN address
        strPortType = "CAN";
        // Example: "CAN1A" gives strPortAddr "1A" and PortAddress 0x1A = 26. The headers become
        // "HF91A" and "H1AF9". If the hex parse fails, PortAddress is left at 0.
        strPortAddr = MyPortName.Substring(3);

        Int32.TryParse(strPortAddr, System.Globalization.NumberStyles.HexNumber, null, out PortAddress);
        SourceAddress = strPortAddr;
        baseHeader_3 = "HF9" + strPortAddr;
        baseHeader_7 = "H" + strPortAddr + "F9";
      }

      // Log notes are padded and cut to 39 characters, so the message text always starts at column
      // 39. Example: "Note_COM3, " is 11 characters and the timestamp is 23, giving 34 plus 9
      // spaces, cut back to 39. A long port name cuts into the timestamp instead.
      string strProg = "Note_" + MyPortName + ", " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
      strProg += "         ";
      strProg = strProg.Substring(0, 39);
      strProg += "Start Connection to " + strPortType + " Port " + MyPortName + "\n";
      main_hub.AddToLogQue(strProg);


    } //cConnect
    #endregion


    /// <summary>
    /// Must be called once per tick. It advances the request and probe counters, counts the busy
    /// timers down, and arms HundMs_Send for the next state-machine step.
    /// </summary>
    public void Timer_100()
    {
      NoAppCount++;
      ReqModulesCount++;

      BusyTimeOut();
      HundMs_Send = true;

    } //Timer_100

    #region Port Busy Test

    /// <summary>
    /// Matches the message body without its header, which is how MsgToPort passes it. Counts are in
    /// ticks; for example, a body starting "0203" holds XmitBusy for 50 ticks and XferBusy for 20.
    /// </summary>
    private void SetXmitBusy(string strData)
    {
      if (strData.StartsWith("0101;0;02;"))
      {
        MffBusy = 20;     //give time to respond
        XmitBusy = 20;
      }
      if (strData.StartsWith("0201;0;03;"))
      {
        XferBusy = 20;    //give the entire time for Xfer
        XmitBusy = 20;
      }
      if (strData.StartsWith("050C"))
      {
        XferBusy = 20;    //give the entire time for Xfer
        XmitBusy = 20;
      }

      if (strData.StartsWith("0203"))
      {
        XferBusy = 20;
        XmitBusy = 50;
      }
      if (strData.StartsWith("0204"))
      {
        XferBusy = 0;
      }
      if (strData.StartsWith("0201;0;01;"))
      {
        RcvDeadEnable = true;
      }
      if (strData.StartsWith("0301;0;03;"))
      {
        RcvDeadEnable = true;
      }
    } //SetXmitBusy

    /// <summary>
    /// The first five characters are the header, so the command is matched from index 5. Messages
    /// shorter than six characters are ignored.
    /// </summary>
    public void SetRcvBusy(string strMsg)
    {
      if (strMsg.Length > 5)
      {
        string strBuff = strMsg.Substring(5);
        if (strBuff.StartsWith("01"))
        {
          // "010A;" also starts with "01", so it first sets MffBusy to 20 here. The next test then
          // clears it; swapping the two tests would leave the port busy.
          if (!strBuff.StartsWith("0102"))
            MffBusy = 20;
        }
        if (strBuff.StartsWith("010A;"))
        {
          MffBusy = 0;
        }
        if (strBuff.StartsWith("0203"))
        {
          XferBusy = 20;
        }
        if (strBuff.StartsWith("0209"))
        {
          XferBusy = 20;
        }
        if (strBuff.StartsWith("0204;"))
        {
          XferBusy = 0;
        }
        if (strBuff.StartsWith("050D"))
        {
          XferBusy = 20;
        }
      } //if (BoardMsg.Length > 5)
    } //SetRcvBusy

    /// <summary>
    /// Decrements each nonzero busy counter by one, so none goes below zero. When the port is then
    /// ready, each module's DetectNoApp runs once for this tick.
    /// </summary>
    public void BusyTimeOut()
    {
      //count down to zero
      if (MffBusy > 0)
      {
        MffBusy--;
      }
      if (XferBusy > 0)
      {
        XferBusy--;
      }
      if (XmitBusy > 0)
      {
        XmitBusy--;
      }
      if (isPortReady())
      {
        foreach (Module ThisModule in ModuleList)
        {
          ThisModule.DetectNoApp();
        }
      }
    } //BusyTimeOut

    public bool isPortReady()
    {
      // Ready needs a connected port, both MffBusy and XferBusy at zero, and no upgrade running.
      // XmitBusy does not count here.
      if ((PortConnected) && (MffBusy == 0) && (XferBusy == 0) && (!UpGradeActive()))
        return true;
      return false;
    }

    public bool isPortConnected()
    {
      if ((PortConnected))
        return true;
      return false;
    }

    #endregion

    private string GetSendHeader3(string Pn, string Sn)
    {

      foreach (Module ThisMod in ModuleList)
      {
        // Modules flagged as duplicate part and serial numbers are skipped. A module that exists
        // only as a duplicate therefore yields "", and MsgToPort then sends nothing.
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn) && (!ThisMod.GetDuplicatePnSn()))
        {
          return "HF9" + ThisMod.SourceAddress;
        }
      }
      return "";

    } //GetSendHeader3

    public string GetPnFromSA(string strSrcAddr)
    {

      // Returns the first module with that source address. Use GetArrayPnFromSA when several
      // modules share an address.
      foreach (Module ThisMod in ModuleList)
      {
        if (ThisMod.SourceAddress == strSrcAddr)
        {
          return ThisMod.PartNumber;
        }
      }
      return "";

    } //GetPnFromSA

    public List<string> GetArrayPnFromSA(string strSrcAddr)
    {
      List<string> thisList = new List<string>();

      foreach (Module ThisMod in ModuleList)
      {
        if (ThisMod.SourceAddress == strSrcAddr)
        {
          thisList.Add(ThisMod.PartNumber);
        }
      }

      return thisList;

    } //GetArrayPnFromSA


    public string GetSnFromSA(string strSrcAddr)
    {

      foreach (Module ThisMod in ModuleList)
      {
        if (ThisMod.SourceAddress == strSrcAddr)
        {
          return ThisMod.SerialNumber;
        }
      }
      return "";

    } //GetSnFromSA

    private void SetNoApp(string Pn, string Sn)
    {
      foreach (Module ThisMod in ModuleList)
      {
        // Clears the flag on every module with this part and serial number, not only the first.
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn))
        {
          ThisMod.ApplicationDetected = false;
        }
      }
    } //SetNoApp

    public bool isModule(string Pn, string Sn)
    {
      foreach (Module ThisMod in ModuleList)
      {
        // Returns the SubPort flag of the first match. When no module matches it returns true.
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn))
        {
          return ThisMod.SubPort;
        }
      }
      return true;

    } //isModule

    public bool isDuplicatePnSn(string Pn, string Sn)
    {
      foreach (Module ThisMod in ModuleList)
      {
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn))
        {
          return ThisMod.GetDuplicatePnSn();
        }
      }
      return false;

    } //isDuplicatePnSn

    #region Recieve
    //================================================================
    private string GetSendHeader7(string Pn, string Sn)
    {

      // Unlike GetSendHeader3, this does not skip duplicate modules. The result puts the module
      // address first: "H" + address + "F9".
      foreach (Module ThisMod in ModuleList)
      {
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn))
        {
          return "H" + ThisMod.SourceAddress + "F9";
        }
      }
      return "";

    } //GetSendHeader7

    private string replaceSendHeader7(string Pn, string Sn, string newSA)
    {
      return "HF9" + newSA;

    } //replaceSendHeader7
    private string replaceSendHeader3(string Pn, string Sn, string newSA)
    {
      return "HF9" + newSA;

    } //replaceSendHeader3

    public bool XmitDead()
    {
      bool returnState = false;
      return returnState;

    } //XmitDead


    /// <summary>
    /// Each call adds one to RcvDeadCnt. The count is zeroed while the hub reports the port busy,
    /// while XmitBusy or XferBusy is set, or while the base pair is a duplicate. Any of these
    /// blocks the dead report.
    /// </summary>
    public bool RcvDead()
    {
      bool returnState = false;
      RcvDeadCnt++;
      int thisBusy = main_hub.GetPortBusy(PortName);
      if (thisBusy != 0)
      {
        //reset to zero if download or upload active or application upgrade
        RcvDeadCnt = 0;
      }
      if (XmitBusy != 0)
      {
        RcvDeadCnt = 0;

      }
      if (XferBusy != 0)
      {
        RcvDeadCnt = 0;
      }

      if (isDuplicatePnSn(PartNumber, SerialNumber))
      {
        RcvDeadCnt = 0;
      }



      //processing is set to 10 - so this causes a re-connect
      if (RcvDeadCnt > 10)
      {
        // Reached on the eleventh counted call without a reset. The caller gets true and a note
        // with the base part and serial number is logged.
        returnState = true;
        string strProg = "Note_" + PortName + ", " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff");
        strProg += "         ";
        strProg = strProg.Substring(0, 39);
        strProg += "Rcv Dead Count exceeds 1.0 seconds for P/N " + PartNumber + " S/N " + SerialNumber + "\n";
        main_hub.AddToLogQue(strProg);
      }

      return returnState;

    } //RcvDead
    #endregion

    #region Send To Port
    /// <summary>
    /// Looks up the header for the part and serial number. If there is none, it returns "" without
    /// sending or touching the busy counters. Otherwise the busy counters are set from the body
    /// before the message is queued.
    /// </summary>
    public string MsgToPort(string strPn, string strSn, string strType, string strMsg)
    {
      string strReturn = "";
      string strHeader = GetSendHeader3(strPn, strSn);

      if (strHeader.Length > 0)
      {
        SetXmitBusy(strMsg);
        strReturn = SendToPort((strHeader + strMsg), strType);
      }
      return strReturn;

    } //MsgToPort


    public string SendToPort(string strData)
    {
      return SendToPort(strData, "PGN");
    } //SendToPort

    /// <summary>
    /// In MffOne mode the text is converted by oMffOne instead of getting a checksum and newline.
    /// The final text is returned whether or not main_hub exists to queue it.
    /// </summary>
    public string SendToPort(string strData, string strType)
    {
      if (mff_one_active)
      {
        if (oMffOne == null)
        {
          oMffOne = new cMffOne();
        }
        strData = oMffOne.MffTwoToMffOne(strData);
      }
      else
      {
        strData = AppendCkSum(strData);
        strData += "\n";
      }

      if (main_hub != null)
      {
        main_hub.PortQue.AddToSendQue(new PortPackage(PortName, strType, strData));
      }
      return strData;

    } //SendToPort

    /// <summary>
    /// Drops anything after the last ';', such as an old checksum, and appends a fresh one. Text
    /// with no ';' keeps all of its characters.
    /// </summary>
    private string AppendCkSum(string Buff)
    {
      int CkPos = Buff.LastIndexOf(';');
      if (CkPos >= 0)
      {
        Buff = Buff.Substring(0, (CkPos + 1));
      }
      Buff += GetCkSum(Buff);
      return Buff;

    } //AppendCkSum

    /// <summary>
    /// Adds the character codes modulo 256 and returns the negated byte as two uppercase hex
    /// digits, so the text bytes plus the checksum sum to zero. Example: "AB;" gives 0x41+0x42+0x3B
    /// = 0xBE, and -0xBE &amp; 0xFF = 0x42, so "42".
    /// </summary>
    private string GetCkSum(string  Buff)
    {
      int MyCkSum = 0;
      for (int i = 0, BuffLen = Buff.Length; i < BuffLen; i++ )
      {
        MyCkSum += (byte)Buff[i];
        //--the sum should never go negative, but just to make sure
        MyCkSum &= 0xFF;
      }
      MyCkSum &= 0xFF;
      MyCkSum = -MyCkSum;
      MyCkSum &= 0xFF;
      string strCkSum = MyCkSum.ToString("X02");

      return strCkSum;

    } //GetCkSum
    #endregion

    #region Receive To Port
    /// <summary>
    /// Only packages whose type starts with "PGN" add data to the receive buffer. A "PORT_OPEN"
    /// package only records that the port opened.
    /// </summary>
    public void SavePortRcv(PortPackage MyPortMsg)
    {
      if (MyPortMsg.MsgType.StartsWith("PGN"))
      {
        RcvFragment += MyPortMsg.MsgData;
      }
      if (MyPortMsg.MsgType == "PORT_OPEN")
      {
        PortOpenDetected = true;
      }
    } //SavePortRcv

    /// <summary>
    /// Takes one complete line and keeps the text before the first CR or LF, so the result has no
    /// line ending. It returns "" when no full line has arrived.
    /// </summary>
    public string ReadSerialLine()
    {
      string strBuff = ExtractNextLine();
      string[] strBuffArr = strBuff.Split('\n', '\r');
      strBuff = strBuffArr[0];

      if ((mff_one_active) && (oMffOne != null))
      {
        //--The first letter might be a zero
        if ((strBuff.Length > 0) && (strBuff[0] == '\0'))
        {
          // In MffOne mode a leading NUL character is dropped before oMffOne converts the reply.
          strBuff = strBuff.Substring(1);
        }
        strBuff = oMffOne.MffReply(strBuff);
      }
      return strBuff;

    } //ReadSerialLine

    /// <summary>
    /// Removes and returns text up to and including the first '\n'. Text after it stays buffered;
    /// with no newline, nothing is removed.
    /// </summary>
    public string ExtractNextLine()
    {
      string lineBuff = "";
      int NlPos = RcvFragment.IndexOf('\n');
      if (NlPos >= 0)
      {
        lineBuff = RcvFragment.Substring(0, NlPos + 1);
        RcvFragment = RcvFragment.Substring(NlPos + 1);
      }
      return lineBuff;

    } //ExtractNextLine

    /// <summary>
    /// Returns the first complete line with its newline, but leaves it in RcvFragment, so repeated
    /// calls return the same line.
    /// </summary>
    public string ReadSerialLineMff5()
    {
      string lineBuff = "";
      int NlPos =RcvFragment.IndexOf('\n');
      if (NlPos >= 0)
      {
        lineBuff = RcvFragment.Substring(0, NlPos + 1);
      }

      return lineBuff;

    } //ReadSerialLineMff5

    public void ClearSerialRcv()
    {
      RcvFragment = "";
    } //ClearSerialRcv

    //add function to remove zeros after read.
    //this is needed for MffOne.
    private string strRemoveZeros(string strRcv)
    {
      string strReturn = "";
      string[] stringarray = strRcv.Split('\u0000');
      foreach (string str in stringarray)
      {
        strReturn += str;
      }

      return strReturn;

    } //strRemoveZeros
    private string GetSAfromPGN(string strPgn)
    {
      if (strPgn.Length > 5)
      {
        string Temp = strPgn.Substring(3, 2);
        return Temp;
      }
      else
      {
        return "";
      }
    } //GetSAfromPGN
    #endregion

    public void RequestClosePort()
    {
      if ((main_hub != null) && (main_hub.PortQue != null))
      {
        main_hub.PortQue.AddToSendQue(new PortPackage(PortName, "CLOSE", ""));
      }
    }

    public void OpenPort()
    {
      if ((main_hub != null) && (main_hub.PortQue != null))
      {
        //--open zyl -serial port from c#
        main_hub.PortQue.AddToSendQue(new PortPackage(PortName, "OPEN_ZYL", ""));
      }

    } //OpenPort

    public bool isPortOpen()
    {
      return PortOpenDetected;
    } //isPortOpen

    #region Sequence

    /// <summary>
    /// Moves one connect step per call and returns true once state 3, module polling, is reached. A
    /// disabled Bluetooth link while connected, or any sleep timer, first forces a restart from
    /// state 0.
    /// </summary>
    public bool ConnectSeq(cConnect myConnect)
    {
      Console.WriteLine("ConnectSEQ " + ConnectState + " pn " + PartNumber);

      //Change state to disconnect port when BlueTooth unit is not available
      if ((main_hub.EnableBlueToothOpen == false) &&
        (myConnect.BlueToothPort == true) &&
        (myConnect.PortConnected == true))
      {
        ConnectState = 0;
      }
      if (main_hub.SleepTimer > 0)
      {
        ConnectState = 0;
      }

      switch (ConnectState)
      {

        case 0:
          ConnectOpenPort();
          break;

        case 1:
          ExitFromBoot();
          break;

        case 2:
          AddBaseToList();
          break;

        case 3:
          RequestModules();
          break;

        default:
          ConnectState = 0;
          break;

      } //switch (ConnectState)

      // Sends whatever request the step left in ReqPortSendBuff, then clears it so it goes out
      // only once.
      if (ReqPortSendBuff.Length > 0)
      {
        SendToPort(ReqPortSendBuff, "PGN_FIT");
        ReqPortSendBuff = "";
      }

      //return true when done
      if (ConnectState == 3)
      {
        return true;
      }
      return false;

    } //ConnectSeq

    /// <summary>
    /// Moves to the next connect state with fresh retry counters and an empty receive buffer, so
    /// replies to the previous state's requests are dropped.
    /// </summary>
    private void ConnectNext()
    {
      ConnectState++;
      RcvRepeat = 99;
      FailCnt_3 = 0;
      FailCnt_7 = 0;
      SubSeq = 0;
      ConnectTime = DateTime.Now;
      ClearSerialRcv();
    } //ConnectNext

    /// <summary>
    /// Runs once per tick and never for "COM01". While the sleep timer is zero it queues an open
    /// request every tick. It advances once the open is confirmed, or at once for CAN ports, which
    /// need no confirmation.
    /// </summary>
    private void ConnectOpenPort()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        //only connect to ports that are open
        //Opening COM01 locks it up
        if (PortName != "COM01")
        {
          
          PortConnected = false;
          if (main_hub.SleepTimer == 0)
          {
            //Force open state at start of communication
            OpenPort();
            
            if ((isPortOpen()) || (PortName.StartsWith("CAN")))
            {
              PgnSupport = 0;
              ConnectNext();
            }
          }
        }
      }
    } //ConnectOpenPort

    /// <summary>
    /// Each tick reads one line and decides from the reply whether the unit runs its application or
    /// only a bootloader. When the outbox is empty it also queues the next of six probe requests in
    /// rotation.
    /// </summary>
    private void ExitFromBoot()
    {
      if (HundMs_Send)
      {

        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        Console.WriteLine("ConnectSEQ Buffer " + BuffStr + " onState ==> " + ConnectState + " PGNSupport " + PgnSupport);

        if (BuffStr.StartsWith("BOOT"))
        {
          ClearSerialRcv();
          BuffStr = "";
        }

        // The four characters after the five-character header are the command. A line of ten
        // characters or fewer is not parsed.
        if (BuffStr.Length > 9)
        {
          string strCmd = BuffStr.Substring(5, 4);

          //----the module is supporting J1939 CAN bus by reading the Pn and SN
          if (strCmd == "8704")
          {
            // Each parsed "8704" reply sets PgnSupport to 7 and adds one to FailCnt_7. The
            // eleventh one gives up on the application and moves on with NoApplication_connect
            // set.
            if (CapturePnSn(BuffStr))
            {
              PgnSupport = 7;
              
              FailCnt_7++;
              if (FailCnt_7 > 10)
              {
                NoApplication_connect = true;
                ConnectNext();
                return;
              }
            }
              
          }
          // The same give-up rule applies to "0303" replies, counted separately in FailCnt_3.
          if (strCmd == "0303")
          {
            if (CapturePnSn(BuffStr))
            {
              FailCnt_3++;
              if (FailCnt_3 > 10)
              {
                NoApplication_connect = true;
                ConnectNext();
                return;
              }
            }
          }
          //----Application
          if (strCmd == "0202")
          {
            // An application reply with a usable identity jumps straight to adding the base
            // module.
            if (CapturePnSn(BuffStr))
            {
              NoApplication_connect = false;
              ConnectState = CONNECT_ADD_BASE;
              return;
            }
          }
          // A "0102" reply only counts when a serial number was captured earlier, because this
          // reply's identity is not parsed here.
          if ((strCmd == "0102") && (!String.IsNullOrEmpty (SerialNumber)))
          {
            NoApplication_connect = false;
            ConnectState = CONNECT_ADD_BASE;
            return;
          }
          if (strCmd== "8702")
          {
            Console.WriteLine("Here " + BuffStr);
          }
        } //if (BuffStr.Length > 9)


        // Probes go out one per tick and only when nothing is pending. SubSeq cycles 0 to 5 and
        // wraps, so all six requests repeat every six ticks until one of the replies above
        // arrives.
        if (ReqPortSendBuff.Length == 0)
        {
          switch (SubSeq)
          {
            case 0:
              ReqPortSendBuff = baseHeader_3 + "0201;0;02;";
              break;

            case 1:
              ReqPortSendBuff = baseHeader_7 + "0704";
              break;

            case 2:
              ReqPortSendBuff = baseHeader_3 + "0301;0;03;";
              break;

            case 3:
              // changes back to boot 3
              ReqPortSendBuff = baseHeader_3 + "0301;0;01;";
              break;

            case 4:

              ReqPortSendBuff = baseHeader_7 + "0702";
              break;

            case 5:

              ReqPortSendBuff = baseHeader_3 + "0101;0;01;";
              break;

            default:
              break;
          }
          SubSeq++;
          if (SubSeq > 5)
          {
            SubSeq = 0;
          }
        } //if (ReqPortSendBuff.Length == 0)

      } //if (HundMs_Send)
    } //ExitFromBoot

    /// <summary>
    /// Needs a third ';' field holding "part,description,serial". For example
    /// "…;0;1234,Unit,000567" gives part 1234 and serial "567". An all-zero serial becomes "". It
    /// returns false and leaves the fields untouched when neither form matches.
    /// </summary>
    private bool CapturePnSn(string MyBuff)
    {
      string strTemp;
      string[] temparray = MyBuff.Split(';');
      if (temparray.Length > 2)
      {
        strTemp = temparray[2];
        string[] temparray2 = strTemp.Split(',');
        if (temparray2.Length > 2)
        {
          PartNumber = temparray2[0];
          Description = temparray2[1];
          SerialNumber = temparray2[2].TrimStart('0');
          return true;
        }
      }

      //---- for different type messages
      if (!MyBuff.Contains(";"))
      {
        // In the form without any ';', fields 1 to 3 of the comma list are used and field 0 is
        // skipped.
        string[] temparray2 = MyBuff.Split(',');
        if (temparray2.Length > 3)
        {
          PartNumber = temparray2[1];
          Description = temparray2[2];
          SerialNumber = temparray2[3].TrimStart('0');
          return true;
        }
      }

      return false;
    } //CapturePnSn
    /// <summary>
    /// Adds the base unit as a module, keeping whether its application was missing, and marks the
    /// port connected. PortConnected stays false until this step, so isPortReady is false before
    /// it.
    /// </summary>
    private void AddBaseToList()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        Module ThisModule = new Module(PartNumber, SerialNumber, 
          Description, SourceAddress, NoApplication_connect, false);
        ModuleList.Add(ThisModule);
        PortConnected = true;

        ConnectNext();
        
      }

    } //AddBaseToList
    #endregion
    #region Requested

    /// <summary>
    /// On each ready tick this probes one module, and probes the base unit if RcvDeadCnt is above
    /// 4. Every 21 ticks it also clears ModDescList and asks for a fresh module list, which
    /// RcvModulePgn rebuilds from the replies.
    /// </summary>
    private void RequestModules()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        if (isPortReady())
        {
          CheckNoApp();

          if ((RcvDeadCnt > 4))
          {
            MsgToPort(PartNumber, SerialNumber, "PGN", "0101;0;01;");
          }

          if (ReqModulesCount > 20)
          {
            MsgToPort(PartNumber, SerialNumber, "PGN", "0101;0;04;");
            ReqModulesCount = 0;
            ModDescList.Clear();
          }
          if (NoApplication_connect)
          {
            ReqPortSendBuff = baseHeader_3 + "0301;0;03;";
          }
        } //if (isPortReady())

      } //if (HundMs_Send)
    } //RequestModules

    /// <summary>
    /// Handles module list replies and returns true when it consumed the line. It also watches a
    /// "0102" reply from the pnPatched module and, if a newer upgrade file exists, offers the
    /// upgrade once.
    /// </summary>
    public bool RcvModulePgn(string MyStr)
    {

      Module mod_7764 = FindModuleByPN("7764");

      if (mod_7764 != null)
      {
        // Matches the header with the pnPatched module's own address followed by "0102". The
        // prompt runs only after send7764MffIdRequest set lookingFor7764Upgr and while no prompt
        // has been shown.
        if (MyStr.StartsWith("HF9"+mod_7764.SourceAddress+"0102"))
        {
          if (pn7764PpShown == false)
          {
            if (lookingFor7764Upgr)
            {
              version7764 = "";
              version7764File = "";
              lookingFor7764Upgr = false;
              pn7764PpShown = true;
              // The version fields are cleared before CheckForUpgradeFunc, which fills them again
              // only when the file is newer.
              string strVerAppPn = getCurrentVersion(MyStr);
              if (CheckForUpgradeFunc(strVerAppPn))
              {

                DialogResult result = MessageBox.Show("7764 Power Module Requires an Upgrade.\nTo upgrade, turn the ignition off and connect\na mini USB cable to the 7764 Power Module\n\nCurrent V." + version7764 + " - Upgrade V." + version7764File + "\nWhen ready press OK", "Confirm product upgrade", MessageBoxButtons.OKCancel,
              MessageBoxIcon.Exclamation,
              MessageBoxDefaultButton.Button1,
              MessageBoxOptions.DefaultDesktopOnly);

                if (result == DialogResult.OK)
                {
                  int count = 0;
                  // Finds the product directory entry for pnPatched. Marking it topped and
                  // selected and raising ReqProductTop asks the hub to bring it forward.
                  foreach (ProductDir thisPdir in main_hub.ProductDirList)
                  {
                    if (thisPdir.ProductPn == pnPatched)
                    {
                      break;
                    }
                    count++;
                  }
                  //Move Pdir to Top of List and Select it
                  main_hub.ProductDirList[count].SetTopped(true);
                  main_hub.ProductDirList[count].Selected = true;
                  main_hub.ReqProductTop = true;
                } //if (result == DialogResult.OK)
              } //if (CheckForUpgradeFunc(strVerAppPn))
            } //lookingFor7764Upgr
          } //if (pn7764PpShown == false) 
        } //if (MyStr.StartsWith("HF9"+mod_7764.SourceAddress+"0102"))
      } //if (mod_7764 != null)
      //Indicates a application not available, if listed in module description
      if (MyStr.StartsWith("HF92B011A"))
      {
        // The base unit is added to the descriptions before reconciling. Otherwise RemoveModules
        // would drop it from ModuleList, because it is not among the described modules.
        ModDescList.Add(new Module(PartNumber, SerialNumber,
                      Description, SourceAddress, false, true));

        RemoveModules();
        AddModules();

        return true;
      }
      // Description lines carry "address,description,part,serial" in the third ';' field. Lines
      // with "L" right after "0119;" are ignored and return false.
      if (MyStr.StartsWith("HF92B0119;"))
      {
        if (MyStr.StartsWith("HF92B0119;L"))
          return false;

        string[] MyArray = MyStr.Split(';');
        if (MyArray.Length > 2)
        {
          string[] MyDescString = MyArray[2].Split(',');
          if (MyDescString.Length > 3)
          {
            string tsa = MyDescString[0];
            string tDesc = MyDescString[1];
            string tPN = MyDescString[2];
            string tSN = MyDescString[3];
            ModDescList.Add(new Module(tPN, tSN, tDesc, tsa, false, true));

            // A described pnPatched module triggers an identity request. Its "0102" reply is what
            // the check at the top of this method waits for.
            if (tPN == pnPatched)
            {
              send7764MffIdRequest(tPN, tSN);
              lookingFor7764Upgr = true;
            }
          }
        }

        return true;
      }

      return false;
    }
    //Request info on Unit connected using Mff5
    public void send7764MffIdRequest(string pn, string sn)
    {
      // Sends "0101;0;01;" through MsgToPort, so nothing is sent when no module has this part and
      // serial number. The returned text is only printed.
      Console.WriteLine("Upgrade Required for 7764 " + MsgToPort(pn, sn, "PGN", "0101;0;01;"));
    }
    public string getCurrentVersion(string str)
    {
      // Takes the second comma part of the third ';' field. For example "…;0;1234,2.5.1,0042"
      // gives "2.5.1". It returns "" if that field has fewer than three parts.
      string[] MyArray = str.Split(';');
      string version = "";
      if (MyArray.Length > 2)
      {
        string[] MyDescString = MyArray[2].Split(',');
        if (MyDescString.Length > 2)
        {
          version = MyDescString[1];
        }
      }
      return version;
    } //getCurrentVersion 

    /// <summary>
    /// Returns true only when an upgrade file exists and its version is strictly higher. In that
    /// case it also stores both versions for the prompt text; equal or lower versions leave them
    /// unset.
    /// </summary>
    public bool CheckForUpgradeFunc(string PartAppVersion)
    {
      //Application has changed upgrade required
      bool UpGradeState = false;
      string EheFile = FindEheFile();
      if (EheFile.Length > 0)
      {
        string tempAppVersion = ReadVersionFromFile(EheFile);
        if (tempAppVersion.Length > 0)
        {
          if (FirstAppGreater(tempAppVersion, PartAppVersion))
          {
            version7764 = PartAppVersion;
            version7764File = tempAppVersion;
            UpGradeState = true;
          }
        }
      }
      CheckForUpgradeDone = true;

      return UpGradeState;

    } //CheckForUpgradeFunc 

    private string ReadVersionFromFile(string EheFileName)
    {
      return ReadMatchFromFile(EheFileName, "Version=");

    } //ReadVersionFromFile
    private string ReadPartNumberFromFile(string EheFileName)
    {
      return ReadMatchFromFile(EheFileName, "PN=");

    } //ReadPartNumberFromFile

    /// <summary>
    /// Opens the file and returns the rest of the first line starting with the prefix, or "" if no
    /// line does. A read error shows a message box and returns what was found before the error.
    /// </summary>
    private string ReadMatchFromFile(string EheFileName, string MatchName)
    {
      string ReadBuff = "";
      string strFileVer = "";
      try
      {
        using (System.IO.StreamReader sr = new System.IO.StreamReader(EheFileName))
        {
          while ((ReadBuff = sr.ReadLine()) != null)
          {
            if (ReadBuff.StartsWith(MatchName))
            {
              strFileVer = ReadBuff.Substring(MatchName.Length);
              break;
            }
          } //while
          sr.Close();
        }
      }
      catch (Exception MyErr)
      {
        MessageBox.Show("ReadVersionFromFile " + MyErr.Message);
      }

      return strFileVer;
    }

    /// <summary>
    /// Scans the common upgrades folder first, then the application data folder, and returns the
    /// file whose PN= matches pnPatched with the highest version. A later file wins only if
    /// strictly higher, so on a tie the file found first is kept.
    /// </summary>
    public string FindEheFile()
    {
      string NewFile = "";
      string strFileVer = "";
      string highCount = "";

      string modFilePn = pnPatched;

      string MyFolderName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
      MyFolderName += "\\IXMETOR\\IxmetorView\\upgrades";

      {/* find the appropriate upgrades of *.ehe in the common application data upgrades folder
        * */
        if (System.IO.Directory.Exists(MyFolderName))
        {
          string[] FileArray = System.IO.Directory.GetFiles(MyFolderName, "*.ehe");
          foreach (string FileName in FileArray)
          {
            if (modFilePn == ReadPartNumberFromFile(FileName))
            {
              strFileVer = ReadVersionFromFile(FileName);
              // highCount starts as "", which counts as version 0. A file whose version parses
              // only to zeros, such as "0.0", is never chosen.
              if (FirstAppGreater(strFileVer, highCount))
              {
                NewFile = FileName;
                highCount = strFileVer;
              } //if it is a pn
            }
          } //foreach (string FileName in FileArray)
        }
      }  //upgrades in Data/Common
      // Files in this folder can replace a file found in the common folder, but only with a
      // strictly higher version.
      MyFolderName = main_hub.GetApplicationDataFilePath("ehe");

      {/* find the appropriate upgrades of ehe in the application data folder
        * */
        if (System.IO.Directory.Exists(MyFolderName))
        {
          string[] MyFileArray = System.IO.Directory.GetFiles(MyFolderName, "*.ehe");
          foreach (string FileName in MyFileArray)
          {
            if (modFilePn == ReadPartNumberFromFile(FileName))
            {
              strFileVer = ReadVersionFromFile(FileName);
              if (FirstAppGreater(strFileVer, highCount))
              {
                NewFile = FileName;
                highCount = strFileVer;
              } //if it is a pn
            }
          }
        }
      } //application data folder

      return NewFile;


    } //FindEheFile
    //this method determins the higher version number 
    private bool FirstAppGreater(string AppOneVersion, string AppTwoVersion)
    {
      // Compares dotted versions part by part as numbers after padding the shorter one with zeros.
      // "1.10" beats "1.9" because 10 > 9, while "2" against "2.0.1" is false. Equal versions
      // return false.
      List<int> iAppOne = ConvertToIntList(AppOneVersion);
      List<int> iAppTwo = ConvertToIntList(AppTwoVersion);

      while (iAppOne.Count < iAppTwo.Count)
      {
        iAppOne.Add(0);
      }
      while (iAppTwo.Count < iAppOne.Count)
      {
        iAppTwo.Add(0);
      }
      for (int i = 0; i < iAppOne.Count; i++)
      {
        if (iAppOne[i] != iAppTwo[i])
        {
          if (iAppOne[i] > iAppTwo[i])
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }
      return false;
    } //FirstAppGreater
    /// <summary>
    /// Any part that is not a number becomes 0, so "1.x.3" reads as [1,0,3] and "" as [0].
    /// </summary>
    private List<int> ConvertToIntList(string strVersion)
    {
      int iNum = 0;
      List<int> ReturnList = new List<int>();
      string[] strNums = strVersion.Split('.');
      foreach (string str in strNums)
      {
        Int32.TryParse(str, out iNum);
        ReturnList.Add(iNum);
      }

      return ReturnList;
    } //ConvertToIntList

    /// <summary>
    /// Drops modules with no matching address, part and serial number in ModDescList. A List cannot
    /// change inside foreach, so each removal breaks out and the scan restarts. Example: three
    /// modules, two undescribed, go 3 to 2 to 1, and the loop stops when a pass leaves the count
    /// unchanged.
    /// </summary>
    public void RemoveModules()
    {
      int ModCount = 0;
      while (ModuleList.Count != ModCount)
      {
        ModCount = ModuleList.Count;
        foreach (Module ThisModule in ModuleList)
        {
          if (!FindInModDescList(ThisModule.PartNumber, ThisModule.SerialNumber, ThisModule.SourceAddress))
          {

            ModuleList.Remove(ThisModule);
            break;
          }
        }
      }

    } //RemoveModule
    /// <summary>
    /// Adds a new Module built from each description that has no exact match in ModuleList, so
    /// repeated descriptions are added only once.
    /// </summary>
    public void AddModules()
    {
      foreach (Module ThisModDesc in ModDescList)
      {
        if (!FindInModuleList(ThisModDesc.PartNumber, ThisModDesc.SerialNumber, ThisModDesc.SourceAddress))
        {
          Module temp = new Module(ThisModDesc.PartNumber, ThisModDesc.SerialNumber,
            ThisModDesc.Description, ThisModDesc.SourceAddress, ThisModDesc.Get_NoApp(),
            ThisModDesc.SubPort);
          ModuleList.Add(temp);
        }
      }

    } //AddModule
    private bool FindInModDescList(string Pn, string Sn, string SrcAdr)
    {
      foreach (Module ThisMod in ModDescList)
      {
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn) && (ThisMod.SourceAddress == SrcAdr))
        {
          return true;
        }
      }
      return false;

    } //FindInModDescList

    private bool FindInModuleList(string Pn, string Sn, string SrcAdr)
    {
      foreach (Module ThisMod in ModuleList)
      {
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn) && (ThisMod.SourceAddress == SrcAdr))
        {
          return true;
        }
      }
      return false;

    } //FindInModuleList


    private Module FindModuleBySrc(string SrcAdr)
    {
      foreach (Module ThisMod in ModuleList)
      {
        if (ThisMod.SourceAddress == SrcAdr)
        {
          return ThisMod;
        }
      }
      return null;

    } //FindModuleBySrc

    private Module FindModuleByPN(string PN)
    {
      foreach (Module ThisMod in ModuleList)
      {
        // Returns the first module with this part number, or null when none matches.
        if (ThisMod.PartNumber == PN)
        {
          return ThisMod;
        }
      }
      return null;

    } //FindModuleByPN

    private void SetModuleNoApp(string Pn, string Sn, bool NoApp)
    {
      foreach (Module ThisMod in ModuleList)
      {
        if ((ThisMod.PartNumber == Pn) && (ThisMod.SerialNumber == Sn))
        {
          ThisMod.Set_NoApp(NoApp);
        }
      }
    } //SetModule

    /// <summary>
    /// Does nothing during an upgrade, and otherwise acts only every sixth tick. Each time it
    /// checks the next module in round-robin order and queues an identity request to its address if
    /// no application reply has been seen.
    /// </summary>
    private void CheckNoApp()
    {
      if (UpGradeActive()) return;
      if (NoAppCount > 5)
      {
        NoAppCount = 0;
        if (NoAppModule >= ModuleList.Count)
        {
          NoAppModule = 0;
        }
        Module thisModule = ModuleList[NoAppModule];
        if (!thisModule.ApplicationDetected)
        {
          string SendHeader = "HF9" + thisModule.SourceAddress;
          ReqPortSendBuff = SendHeader + "0101;0;01;";
        } //if (!thisModule.ApplicationDetected)
        NoAppModule++;
      } //if (NoAppCount > 5)
    } //CheckNoApp

    /// <summary>
    /// Takes the source address from characters 3 and 4 and the reply type from characters 5 and 6.
    /// Types "01" and "02" from a known module count as an application reply.
    /// </summary>
    public void RcvNoApp(string strReply)
    {

      if (strReply.Length > 9)
      {
        string strType = strReply.Substring(5, 2);
        string strSA = strReply.Substring(3, 2);
        Module thisModule = FindModuleBySrc(strSA);
        if (thisModule != null)
        {
          if ((strType == "01") || (strType == "02"))
          {
            thisModule.Application_Reply();
          }
        } //if ( thisModule != null

      } //if (strReply.Length > 9)

    } //RcvNoApp
    #endregion

    #region New connect for Mff5 unit
    /// <summary>
    /// Tries, once per tick, several identity requests to work out whether the unit runs its
    /// application or a bootloader and which command family it uses. It returns true once state 12,
    /// module polling, is reached. Each state reads one reply and leaves its next request in
    /// ReqPortSendBuff.
    /// </summary>
    public bool ConnectSeqMff5(cConnect myConnect)
    {
      //Change state to disconnect port when BlueTooth unit is not available
      if ((main_hub.EnableBlueToothOpen == false) &&
        (myConnect.BlueToothPort == true) &&
        (myConnect.PortConnected == true))
      {
        ConnectState = 0;
      }
      if (main_hub.SleepTimer > 0)
      {
        ConnectState = 0;
      }

      if (HundMs_Send)
      {
        string BuffStr = "";
        string BufStr = "";
        // State 12 does not read here, so module list and probe replies stay in RcvFragment for
        // other readers.
        if (ConnectState != 12)
        {
          BuffStr = ReadSerialLine();
          BufStr = readAndParsePgn(BuffStr);
          Console.WriteLine("TX: " + BuffStr);
        }

        Console.WriteLine(" onState ==> " + ConnectState + " PGNSupport " + PgnSupport + " PN " + PartNumber);
        switch (ConnectState)
        {
          // Same open rule as ConnectOpenPort. Once the port is open, the Mff5 identity request is
          // queued.
          case 0:
            if (PortName != "COM01")
            {
              PortConnected = false;
              if (main_hub.SleepTimer == 0)
              {
                //Force open state at start of communication               
                OpenPort();
                
                if (isPortOpen() || PortName.StartsWith("CAN"))
                {
                  PgnSupport = 0;  //reset
                  readAndParsePgn(BuffStr);
                  ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSnMff5;
                  ConnectState = 1;
                }
              }
            }
            ConnectLogFile();
            break;

          // Without the Mff5 identity reply, it switches to the application identity request in
          // state 3.
          case 1:
            if (BufStr == ConnectConstants.PnSnMff5)
            {
              if (CapturePnSn(BuffStr))
              {
                Mff5StatusCounter = 0;
                PgnSupport = 5;
                RcvDeadCnt = 0;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5Status;
                ConnectState = 2;
              }
            }
            else
            {
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
              ConnectState = 3;
            }
            ConnectLogFile();
            break;

          case 2:
            if (BufStr == ConnectConstants.StatusMff5)
            {
              RcvDeadCnt = 0;
              int iMode = 0;
              // The status reply carries two-digit decimal fields from index 9: mode, checksum,
              // application status, ID block, anti-brick and engine run. A field that fails to
              // parse reads as 0.
              Int32.TryParse(BuffStr.Substring(9, 2), out iMode);
              int iCkSum = 0;
              Int32.TryParse(BuffStr.Substring(11, 2), out iCkSum);
              int iAppStatus = 0;
              Int32.TryParse(BuffStr.Substring(13, 2), out iAppStatus);
              int iIdBlock = 0;
              Int32.TryParse(BuffStr.Substring(15, 2), out iIdBlock);
              int iAntiBrick = 0;
              Int32.TryParse(BuffStr.Substring(17, 2), out iAntiBrick);
              int iEngRun = 0;
              Int32.TryParse(BuffStr.Substring(19, 2), out iEngRun);

              // A running, valid application goes on to the identity request.
              if ((iMode == ConnectConstants.inApplication) && (iAppStatus == ConnectConstants.appStatusValid))
              {
                ApplicationRuning = true;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
                ConnectState = 4;
                break;
              }
              // A running application with invalid status is sent to the bootloader, then via
              // state 13 back to the status check.
              if ((iMode == ConnectConstants.inApplication) && (iAppStatus == ConnectConstants.appStatusInvalid))
              {
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToBoot;
                ConnectState = 13;
                ProductStatusLabel.state = ProductStatusLabel.Invalid;
                break;
              }
              // A bootloader holding a fully valid image is told to start it, and state 9
              // re-checks the status.
              if ((iMode == ConnectConstants.inBootloader) && (iCkSum == ConnectConstants.ckSumValid) &&
                (iAppStatus == ConnectConstants.appStatusValid) && (iIdBlock == ConnectConstants.idBlockValid) &&
                (iAntiBrick == ConnectConstants.antiBrickInactive))
              {
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
                ConnectState = 9;
                ProductStatusLabel.state = ProductStatusLabel.Validating;
                break;
              }
              // The counter is tested before it increments, so the sixth reply still passes and
              // the seventh status reply that reached this test (counter 6) takes this branch. A
              // bad checksum, blank application, bad ID block or active anti-brick takes it at
              // once. The label records the first failed reason in that order.
              if ((Mff5StatusCounter++ > 5) || (iCkSum != ConnectConstants.ckSumValid) ||
                (iAppStatus == ConnectConstants.appStatusBlank) || (iIdBlock != ConnectConstants.idBlockValid) ||
                (iAntiBrick == ConnectConstants.antiBrickActive))
              {
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
                ConnectState = 10;
                if (iAppStatus == ConnectConstants.appStatusBlank)
                {
                  ProductStatusLabel.state = ProductStatusLabel.BlankApp;
                }
                else if (iCkSum != ConnectConstants.ckSumValid)
                {
                  ProductStatusLabel.state = ProductStatusLabel.InvalidCkSum;
                }
                else if (iIdBlock != ConnectConstants.idBlockValid)
                {
                  ProductStatusLabel.state = ProductStatusLabel.BlankId;
                }
                else if (iAntiBrick == ConnectConstants.antiBrickActive)
                {
                  ProductStatusLabel.state = ProductStatusLabel.AntiBrick;
                }
                AddBaseToListMff5();
                break;
              }
            } //if (BufStr == ConnectConstants.StatusMff5)
            // Any status reply that chose no branch, or no reply at all, re-requests the status.
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5Status;
            ConnectLogFile();
            break;

          case 13:
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
            ConnectState = 2;
            break;

          // Assumes the second command family, repeats the go-to-application request, and returns
          // to the status check.
          case 9:
            RcvDeadCnt = 0;
            PgnSupport = 7;
            ApplicationRuning = false;
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
            ConnectState = 2;
            ConnectLogFile();
            break;

          // Keeps asking a unit in its bootloader to start its application. Once the unit reports
          // another mode, it goes back to a fresh status check with the counter reset.
          case 10:
            if (BufStr == ConnectConstants.StatusMff5)
            {
              int iMode = 0;
              Int32.TryParse(BuffStr.Substring(9, 2), out iMode);
              RcvDeadCnt = 0;
              if (iMode == ConnectConstants.inBootloader)
              {
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
                break;
              }
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5Status;
              ConnectState = 2;
              Mff5StatusCounter = 0;
              break;
            }
            ApplicationRuning = false;
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqMff5GoToApp;
            ConnectLogFile();
            break;

          // Counts visits to this state, testing the count before incrementing. The fifth visit
          // (count 4) goes straight to the application identity request in state 4.
          case 3:
            if (preMff5Counter++ > 3)
            {
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
              ConnectState = 4;
              break;
            }
            if (BufStr == ConnectConstants.mffIdResponse)
            {
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSnMff5;
              ConnectState = 1;
              break;
            }
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSn07;
            ConnectState = 5;
            break;

          // An application identity reply marks the application running and leads to adding the
          // base module. Any other reply moves on to the second family's identity request.
          case 4:
            if (BufStr == ConnectConstants.mffIdResponse)
            {
              if (CapturePnSn(BuffStr))
              {
                ApplicationRuning = true;
                ProductStatusLabel.state = "";
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
                ConnectState = 11;
              }
            }
            else
            {
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSn07;
              ConnectState = 5;
            }
            ConnectLogFile();
            break;

          // A second-family boot reply records PgnSupport 7 and adds the base module. The
          // second-family start request then goes out, checked in state 7. A failed parse sends
          // nothing new this tick.
          case 5:
            if (BufStr == ConnectConstants.PnSn07)
            {
              if (CapturePnSn(BuffStr))
              {
                PgnSupport = 7;
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                AddBaseToListMff5();
                ConnectState = 7;
              }
            }
            else if (BufStr == ConnectConstants.mffIdResponse)
            {
              if (CapturePnSn(BuffStr))
              {
                ApplicationRuning = true;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
                ConnectState = 11;
              }
            }
            else
            {
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03ReqPnSn;
              ConnectState = 6;
            }
            ConnectLogFile();
            break;

          // A first-family boot reply records PgnSupport 3, adds the base module and sends that
          // family's start request.
          case 6:
            if (BufStr == ConnectConstants.BootResponse03PnSn)
            {
              PgnSupport = 3;
              if (CapturePnSn(BuffStr))
              {
                RcvDeadCnt = 0;
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03GoToApp;
                ConnectState = 14;
                AddBaseToListMff5();
                // Blocks the calling thread for 100 ms before the start request is flushed.
                System.Threading.Thread.Sleep(100);
                break;
              }
            }
            else if (BufStr == ConnectConstants.mffIdResponse)
            {
              if (CapturePnSn(BuffStr))
              {
                ApplicationRuning = true;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
                ConnectState = 11;
                break;
              }
            }
            else if (BufStr == "")
            {
              // With no reply at all, the application identity is asked for instead while staying
              // in this state.
              ApplicationRuning = false;
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
              break;
            }
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03ReqPnSn;
            ConnectLogFile();
            break;

          // After the start request, asks for the application identity and waits in state 15.
          case 14:
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
            ConnectState = 15;
            break;

          // State 15 moves to 12 on an application identity reply, or to 7 on a second-family boot
          // reply.
          case 15:
            if (BufStr == ConnectConstants.mffIdResponse)
            {
              if (CapturePnSn(BuffStr))
              {
                ApplicationRuning = true;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
                ConnectState = 12;
                break;
              }
            }
            else if (BufStr == ConnectConstants.PnSn07)
            {
              if (CapturePnSn(BuffStr))
              {
                PgnSupport = 7;
                ApplicationRuning = false;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 7;
                break;
              }
            }
            else if ((BufStr == ConnectConstants.BootResponse03PnSn) && (CapturePnSn(BuffStr)))
            {
              // This branch does not break. It sets its request and state, but the code after it
              // still runs.
              ApplicationRuning = false;
              RcvDeadCnt = 0;
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03GoToApp;
              ConnectState = 15;
            }
            // Reached when no branch broke, including when CapturePnSn failed. It sends three
            // requests straight away: boot identity, start and application identity. The last also
            // stays in ReqPortSendBuff and is sent a second time after the switch.
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03ReqPnSn;
            SendToPort(ReqPortSendBuff, "PGN_FIT");
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03GoToApp;
            SendToPort(ReqPortSendBuff, "PGN_FIT");
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
            SendToPort(ReqPortSendBuff, "PGN_FIT");
            ApplicationRuning = false;
            RcvDeadCnt = 0;
            break;

          case 7:
            if (BufStr == ConnectConstants.GoToApp07)
            {
              string strAppState = BuffStr.Substring(9, 4);
              // Reads a four-digit hex application state. Values 1 to 5 set a failure label and
              // wait in state 16; any other value, including 0, counts as a running application.
              int iAppState = Int32.Parse(strAppState, System.Globalization.NumberStyles.HexNumber);
              PgnSupport = 7;
              if (iAppState == 1)
              {
                Console.WriteLine("Blank Application");
                ApplicationRuning = false;
                RcvDeadCnt = 0;
                ProductStatusLabel.state = ProductStatusLabel.BlankApp;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 16;
                break;
              }
              if (iAppState == 2)
              {
                Console.WriteLine("Application checksum mismatch");
                ApplicationRuning = false;
                RcvDeadCnt = 0;
                ProductStatusLabel.state = ProductStatusLabel.InvalidCkSum;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 16;
                break;
              }
              if (iAppState == 3)
              {
                Console.WriteLine("Blank Application checksum");
                ApplicationRuning = false;
                RcvDeadCnt = 0;
                ProductStatusLabel.state = ProductStatusLabel.InvalidCkSum;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 16;
                break;
              }
              if (iAppState == 4)
              {
                Console.WriteLine("Invalid Application version number");
                ApplicationRuning = false;
                RcvDeadCnt = 0;
                ProductStatusLabel.state = ProductStatusLabel.Invalid;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 16;
                break;
              }
              if (iAppState == 5)
              {
                Console.WriteLine("Blank ID Block");
                ApplicationRuning = false;
                RcvDeadCnt = 0;
                ProductStatusLabel.state = ProductStatusLabel.BlankId;
                ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
                ConnectState = 16;
                break;
              }
              ApplicationRuning = true;
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqAppPnSn;
              ConnectState = 11;
            }
            ConnectLogFile();
            break;

          // Keeps requesting the second-family boot identity until it parses, then retries the
          // start request in state 7.
          case 16:
            if ((BufStr == ConnectConstants.PnSn07) && (CapturePnSn(BuffStr)))
            {
              ApplicationRuning = false;
              ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqGoToApp07;
              ConnectState = 7;
              break;
            }
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSn07;
            ConnectLogFile();
            break;

          // Adds the base module only once the application identity is known. HundMs_Send is still
          // set inside the switch, so AddBaseToListMff5 runs.
          case 11:
            ConnectState = 12;
            AddBaseToListMff5();
            break;

          case 12:
            RequestModulesMff5();
            break;

          default:
            ConnectState = 0;
            break;

        } //switch (ConnectState)
      } //if (HundMs_Send)
      // Cleared here even when no step used it, so this sequence waits for the next tick.
      HundMs_Send = false;

      if (ReqPortSendBuff.Length > 0)
      {
        Console.WriteLine("RX: " + ReqPortSendBuff);
        SendToPort(ReqPortSendBuff, "PGN_FIT");
        ReqPortSendBuff = "";
      }

      //return true when done
      if (ConnectState == 12)
      {
        // A unit that stays in its bootloader keeps RcvDeadCnt at zero, so RcvDead never reports
        // it dead.
        if (!ApplicationRuning)
        {
          RcvDeadCnt = 0;
        }
        return true;
      }
      return false;

    } //ConnectSeqMff5

    /// <summary>
    /// Ends a step by dropping unread received lines and resetting RcvRepeat and ConnectTime, in
    /// the same way as ConnectNext but without changing the state.
    /// </summary>
    private void ConnectLogFile()
    {
      RcvRepeat = 99;
      ConnectTime = DateTime.Now;
      ClearSerialRcv();
    } //ConnectLogFile

    //parses message to get pgn
    public string readAndParsePgn(string MyBuff)
    {
      // Returns the four command characters after the header, or "" for short lines. A line
      // starting "BOOT" also empties the whole receive buffer.
      string strCmd = "";
      if (MyBuff.StartsWith("BOOT"))
      {
        ClearSerialRcv();
        MyBuff = "";
      }

      if (MyBuff.Length > 9)
      {
        strCmd = MyBuff.Substring(5, 4);
      }
      return strCmd;


    } //readAndParsePgn

    /// <summary>
    /// Acts only while HundMs_Send is set and consumes it. It skips the add if the same address,
    /// part and serial number is already listed, so repeated calls from several states add the base
    /// once.
    /// </summary>
    private void AddBaseToListMff5()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        if (FindInModuleList(PartNumber, SerialNumber, SourceAddress)) return;
        Module ThisModule = new Module(PartNumber, SerialNumber,
          Description, SourceAddress, ApplicationRuning, false);
        ModuleList.Add(ThisModule);
        PortConnected = true;
      }
    }//AddBaseToListMff5

    /// <summary>
    /// Like RequestModules. In addition, while no application runs, it asks the bootloader for its
    /// identity each ready tick in the command family recorded in PgnSupport.
    /// </summary>
    private void RequestModulesMff5()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        if (isPortReady())
        {
          CheckNoApp();
          if ((RcvDeadCnt > 4))
          {
            MsgToPort(PartNumber, SerialNumber, "PGN", "0101;0;01;");
            Console.WriteLine("-RX: " + baseHeader_3 + "0101;0;01;");
          }

          if (ReqModulesCount > 20)
          {
            MsgToPort(PartNumber, SerialNumber, "PGN", "0101;0;04;");
            ReqModulesCount = 0;
            ModDescList.Clear();
            Console.WriteLine("-RX: " + baseHeader_3 + "0101;0;04;");
          }
          if ((ApplicationRuning == false) && (PgnSupport == 3))
          {
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.BootCommand03ReqPnSn;
          }
          if ((ApplicationRuning == false) && (PgnSupport == 7))
          {
            ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSn07;
          }
        } //if (isPortReady())

      } //if (HundMs_Send)
    } //RequestModulesMff5
    #region member functions to add recorded units to a list

    //this method adds the found the units to a list
    public void AddUnitToList()
    {
      // uConnected is added once. Contains uses the type's Equals, so the same object is not added
      // again and later updates reach it in place.
      if (uConnected == null)
      {
        uConnected = new UnitsConnected();
      }
      if (UnitsConnectedList == null)
      {
        UnitsConnectedList = new List<UnitsConnected>();
      }
      if (!UnitsConnectedList.Contains(uConnected))
      {
        UnitsConnectedList.Add(uConnected);
      }
      else
      {
        int index = UnitsConnectedList.IndexOf(uConnected);
      }

    } //AddUnitToList

    public void updateUnitConnected()
    {
      // Copies this connection's identity, status flags and port into the shared uConnected
      // record.
      uConnected.SetAll(PartNumber, SerialNumber, Description, SourceAddress, 
                      ApplicationRuning, ValidCkSum, IdBlock, 
                      AntiBrick, EngRun, ComPort, ApplicationStatus,
                        isMod);
    } //updateUnitConnected
    #endregion

    #endregion

    #region Upgrade of Product
    public bool UpGradeActive()
    {
      bool returnState = false;
      if (UpgradeState > 0) returnState = true; //if nonzero, upgrade is true
      return returnState;

    } //UpGradeActive

    /// <summary>
    /// Sequence starts here
    /// </summary>
    
    public void UpgradeSeq()
    {
      
      //--Do this first since the port may have been disconnected
      //--and display the reason why.
      if (XmitDead())
      {
        string strProgress = "Product disconnected during Product upgrade";
        MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
        UpgradeDone();
      }
      // Steps the upgrade only while the port is connected. Each call runs one state's handler,
      // and most handlers also wait for HundMs_Send.
      if (PortConnected)
      {
        switch (UpgradeState)
        {
          case 0:
            break;
          case 1:
            ugEmptyRcvComPort();
            break;
          case 2:
            ugExitToBoot();
            break;
          case 3:
            ugCopyUpgradeData();
            break;
          case 4:
            ugCheckBootPnSn_7();
            break;
          case 5:
            ugCheckBootPnSn_3();
            break;
          case 6:
            ugCheckAddrRange();
            break;
          case 7:
            ugEmptyRcvQue();
            break;
          case 8:
            ugEraseApplication();
            break;
          case 9:
            ugReadLinesPerXfer();
            break;
          case 10:
            ugSendUpgradeData();
            break;
          case 11:
            ugReadCalcCheckSum();
            break;
          case 12:
            ugWriteCheckSum();
            break;
          case 13:
            ugNotifyDone();
            break;
          case 14:
            ugExitToApplication();
            break;
          case 15:
            ugDetectApplication();
            break;
          case 16:
            UpgradeDone();
            break;
          
          default:
            UpgradeState = 0;
            break;

        } //switch (ugState)
      } //if (PortConnected)

    } //UpGradeSeq
   
    /// <summary>
    /// Text for each state, shown in progress messages and logs. State 0 and unknown states give
    /// "", and ugNextState then skips the message and log.
    /// </summary>
    private string GetProgressMsg()
    {
      switch (UpgradeState)
      {
        case 1:
          return "Empty Rcv ComPort";
        case 2:
          return "Exit to boot";
        case 3:
          return "Copy data"; 
        case 4:
          return "Check P/N S/N 7";
        case 5:
          return "Check P/N S/N 3";
        case 6:
          return "Check address range 7";
        case 7:
          return "Empty rcv que";
        case 8:
          return "Erasing old data";
        case 9:
          return "Read lines per transfer";
        case 10:
          return "Writing upgrade data";
        case 11:
          return "Read Calcuated CheckSum";
        case 12:
          return "Write CheckSum";
        case 13:
          return "Notify done";
        case 14:
          return "Exit to application";
        case 15:
          return "Detect application";
        case 16:
          return "Upgrade ready to close";
          

      } //switch (ugState)

      return "";
    } //GetProgressMsg

    /// <summary>
    /// Every state change resets the retry counters, the reply wait, the delays and the receive
    /// buffer, so a new state never sees replies meant for the old one.
    /// </summary>
    private void ugNextState()
    {
      UpgradeState++;
      
      string strProgress = GetProgressMsg();
      if (strProgress.Length > 0)
      {
        MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", ("TEXT=" + strProgress));
        string strProg = "Note_" + "         ";
        strProg = strProg.Substring(0, 12);
        strProg += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
        strProg = strProg.Substring(0, 39);
        strProg += "P/N " + ugPartNumber + ", S/N " + ugSerialNumber + ", Upgrade To Seq " + UpgradeState.ToString() + "\n\n";
        main_hub.AddToLogQue(strProg);
      }
      RcvRepeat = 99;
      FailCnt_ug = 0;
      WaitingForReply = false;
      ClearSerialRcv();
      ugReplyCnt = 0;
      SubSeq = 0;
      ugDelay100 = 0;

    } //ugNextState

    public void MsgToProduct(string strPn, string strSn, string strType, string strMsg)
    {
      main_hub.ProductQue.AddToMsgQue(new ProductPackage(strPn, strSn, strType, strMsg));
    } //MsgToProduct

    /// <summary>
    /// Refuses to start while another upgrade runs. Otherwise it stores the target and file lines
    /// and resolves both headers. If the headers are empty because the module is unknown, upgrade
    /// messages carry no address.
    /// </summary>
    public void StartUpgradeSeq(string strPn, string strSn, string strVer, List<string> strData)
    {
      string strProgress;
      if (UpGradeActive())
      {
        //--Not suppose to get in here
        strProgress = "Another upgrade already in progress";
        MsgToProduct(strPn, strSn, "UPGRADE", "MSGBOX=" + strProgress);
        return;
      }
      ugPartNumber = strPn;
      ugSerialNumber = strSn;
      ugAppVersion = strVer;
      ugFileList = strData;

      string strProg = "Note_" + "         ";
      strProg = strProg.Substring(0, 12);
      strProg += DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "         ";
      strProg = strProg.Substring(0, 39);
      strProg += "Start Upgrade for P/N " + strPn + ", S/N " + strSn + "\n\n";
      main_hub.AddToLogQue(strProg);

      XmitLineNumber = 0;
      ugHeaderList.Clear();
      ugDataList.Clear();
      ugHeader_3 = GetSendHeader3(ugPartNumber, ugSerialNumber);
      ugHeader_7 = GetSendHeader7(ugPartNumber, ugSerialNumber);

      // Int32.Parse throws if the serial number is not a decimal number.
      int SerialNumber = Int32.Parse(ugSerialNumber);

      // For part 8000 with serial below 400, another part sharing address "80" blocks the upgrade.
      // ShowADC then waits until that module is gone before starting.
      if ((ugPartNumber == "8000") && (SerialNumber < 400))
      {
        List<string> PnArray = GetArrayPnFromSA("80");
        string MaybePn = GetPnFromSA("80");
        if (PnArray.Count > 1)
        {
          foreach (string mystring in PnArray)
          {
            if (mystring != "8000")
            {
              MaybePn = mystring;
            }
          }
        }
        if ((MaybePn != "8000") && (MaybePn != ""))
        {
          ShowADC(MaybePn);
          return;
        }
      } //if (ugPartNumber == "8000")
      // Marks the target as having no application, then enters state 1 through ugNextState, which
      // also posts the first progress message.
      SetNoApp(ugPartNumber, ugSerialNumber);
      UpgradeState = 0;
      ugNextState(); //state 0->1

    } //StartUpgradeSeq

    //ADC INSTALL
    public bool reconnect80;
    public int countPN;
    public int countBoot;
    /// <summary>
    /// Records the last listed module with the blocking part number and starts a 100 ms Windows
    /// Forms timer that watches for its removal. It also shows the conflict form.
    /// </summary>
    public void ShowADC(string pnToRemove)
    {
      //modules sharing the source address must be removed before the upgrade

      foreach (Module thisModule in ModuleList)
      {
        if (thisModule.PartNumber == pnToRemove)
        {
          mdToRemove = thisModule;
          mdToRemoveDesc = thisModule.Description;
        } 
      } 

      if (timer == null)
      {
        timer = new Timer();
        timer.Tick += new EventHandler(checkConnectedModules); //attached to display
        timer.Interval = 100;
      }

      timer.Enabled = true;
      timer.Start();

      fac = new FormAddressConflict(pnToRemove, mdToRemoveDesc);
      fac.Show();
    }//ShowADC

    public FormAddressConflict fac;
    public void checkConnectedModules(object sender,EventArgs e)
    {
      // Leaving the conflict form sets UpgradeState to 13, the notify-done step, instead of
      // running the upgrade.
      if (FormAddressConflict.onExitConflictForm)
      {
        UpgradeState = 13;
        timer.Stop();
        timer.Enabled = false;
        reconnect80 = true;
        FormAddressConflict.onExitConflictForm = false;
      }
      // Once the recorded module is no longer in ModuleList, the timer stops, the form closes and
      // the upgrade starts from state 1.
      if (ModuleList.Contains(mdToRemove))
      {
        System.Console.WriteLine("remove:" + mdToRemove.PartNumber);
      }
      else
      {
        timer.Stop();
        timer.Enabled = false;
        reconnect80 = true;
        fac.Close();

        SetNoApp(ugPartNumber, ugSerialNumber);
        UpgradeState = 0;
        ugNextState(); //state 0->1
      }
    }//checkConnectedModules

    /// <summary>
    /// Sets the state one below the target because ugNextState increments it. This way jumps get
    /// the same progress message and counter resets as normal steps.
    /// </summary>
    private void ugSetState(int NextState)
    {
      UpgradeState = NextState - 1;
      //set to one before since ugNextState will increment to NextState
      ugNextState();
    } //ugSetState

    /// <summary>
    /// Starts the upgrade with an empty receive buffer and an unknown command family.
    /// </summary>
    private void ugEmptyRcvComPort()
    {
      ClearSerialRcv();
      PgnSupport = 0;
      ugNextState();
    } //ugEmptyRcvComPort

    /// <summary>
    /// Not gated by the tick. It clears the buffer on two consecutive UpgradeSeq calls and advances
    /// on the second.
    /// </summary>
    private void ugEmptyRcvQue()
    {
      ClearSerialRcv();
      FailCnt_ug++;
      if (FailCnt_ug > 1)
      {
        ugNextState();
      }

    } //ugEmptyRcvQue

    /// <summary>
    /// Sends "0101;0;03;" once per tick and advances after the ninth send, whatever the replies. It
    /// advances at once when the unit was already found without an application.
    /// </summary>
    private void ugExitToBoot()
    {
      if (NoApplication_connect)
      {
        ugNextState();
        return;
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;
        countBoot++;
        SendToPort(ugHeader_3 + "0101;0;03;");
        FailCnt_ug++;
        if (FailCnt_ug > 8)
        {
          ugNextState();
        }
      }
    } //ugExitToBoot

    /// <summary>
    /// Splits the file, with "T:" lines as data and everything else as headers. It then advances
    /// and computes the address span of the data lines.
    /// </summary>
    private void ugCopyUpgradeData()
    {
      int i = 0;
      string OneCheckSum = "";
      while (i < ugFileList.Count)
      {
        string strMyLine = ugFileList[i++];
        if ((strMyLine.StartsWith("T:")) && (strMyLine.Length > 2))
        {
          ugDataList.Add(strMyLine);
        }
        else
        {
          ugHeaderList.Add(strMyLine);
        }

      } //while (i < ugFileList.Count)

      foreach (string myHeaderLine in ugHeaderList)
      {
        if (myHeaderLine.StartsWith("CheckSum="))
        {
          OneCheckSum = myHeaderLine;
        }
      }
      if ((OneCheckSum.Length == 0) || (OneCheckSum.Contains("$$$$")))
      {
        OneCheckSum = "";
      }
      ClearSerialRcv();
      ugNextState();

      FindStartEnd();
     
    } //ugCopyUpgradeData

    /// <summary>
    /// Each data line has an 8-digit hex address after "T:", and the span assumes 16 bytes per
    /// line. For lines at 00001000 and 00001FF0, the size is 0xFF0 + 16 = 0x1000.
    /// </summary>
    private void FindStartEnd()
    {
      ugMinAddress = Int32.MaxValue;
      ugMaxAddress = 0;
      int ugTempAddress = 0;
      string strTemp;
      foreach (string myDataLine in ugDataList)
      {
        strTemp = myDataLine.Substring(2, 8);
        Int32.TryParse(strTemp, System.Globalization.NumberStyles.HexNumber, null, out ugTempAddress);
        if (ugTempAddress < ugMinAddress)
        {
          ugMinAddress = ugTempAddress;
        }
        if (ugTempAddress > ugMaxAddress)
        {
          ugMaxAddress = ugTempAddress;
        }
      }
      ugDataSize = (ugMaxAddress - ugMinAddress) + 16;
    }//FindStartEnd

    /// <summary>
    /// Second-family identity check. CAN ports and units already known to use the first family skip
    /// it. A parsed "8704;1,1;" reply leads to checking the part number and then the version.
    /// </summary>
    private void ugCheckBootPnSn_7()
    {
      if (PortName.StartsWith("CAN")) PgnSupport = 3;
      if (PgnSupport == 3)
      {
        ugNextState();
        return;
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;

        // Drains every buffered line this tick and stops at the first "8704;1,1;" reply or when
        // the buffer is empty.
        for (; ; )
        {
          string BuffStr = ReadSerialLine();
          if (BuffStr.Length == 0)
          {
            break;
          }
          if (BuffStr.StartsWith("H"))
          {
            if (BuffStr.Length > 7)
            {
              string strCmd = BuffStr.Substring(5);
              if (strCmd.StartsWith("8704;1,1;"))
              {
                PgnSupport = 7;
                string[] stringarray = BuffStr.Split(';');
                if (stringarray.Length > 2)
                {
                  string[] stringarray2 = stringarray[2].Split(',');
                  if (stringarray2.Length > 0)
                  {
                    BootPn = stringarray2[0];
                    // A matching part number with a file version not lower than the product's
                    // advances the upgrade. A part mismatch or lower version jumps to the exit
                    // state. With no PN= header, ComparePn returns 0 and the state waits for the
                    // next reply.
                    int MyState = ComparePn();
                    if (MyState == 1)
                    {
                      PgnSupport = 7;
                      MyState = CompareVersion();
                      if (MyState == 2)
                      {
                        ugSetState(UP_GRADE_EXIT);
                      }
                      else
                      {
                        ugNextState();
                        return;
                      }
                    }
                    if (MyState == 2)
                    {
                      ugSetState(UP_GRADE_EXIT);
                    }

                    return; //loops here until pn and sn is read
                  }
                }
              }
            }

          }

        }
        // After ten unanswered requests, an 8000 unit with serial below 400 has both upgrade
        // headers redirected to address "80".
        if (FailCnt_ug > 10)
        {
          int SerialNumber = Int32.Parse(ugSerialNumber);
          if ((ugPartNumber == "8000") && (SerialNumber < 400))
          {
            ugHeader_7 = replaceSendHeader7(ugPartNumber, ugPartNumber, "80");
            ugHeader_3 = replaceSendHeader3(ugPartNumber, ugPartNumber, "80");
          }

        } //if (FailCnt_ug > 10) 

        // After 21 requests, a unit marked for the second family falls back to the first: the
        // count restarts and state 5 is used. Otherwise the step advances to state 5.
        if (FailCnt_ug > 20)
        {
          if (PgnSupport == 7)
          {
            FailCnt_ug = 0;
            PgnSupport = 3;
            return;
          }

          ugNextState();
        }
        else
        {
          SendToPort(ugHeader_7 + "0704");
          FailCnt_ug++;
        }
      } //if (HundMs_Send)
    } //ugCheckBootPnSn_7

    /// <summary>
    /// First-family identity check, skipped when the second family answered. It gives up with a
    /// message and jumps to exit after 21 ticks without a usable reply.
    /// </summary>
    private void ugCheckBootPnSn_3()
    {
      if (PgnSupport==7)
      {
        ugNextState();
        return;
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;
        FailCnt_ug++;
        countPN++;
        int MyState = ugCheckBootPnSn();
        if (MyState == 1)
        {
          ugNextState();
          return;
        }
        else if (MyState == 2)
        {
          ugSetState(UP_GRADE_EXIT);
          return;
        }
        if (FailCnt_ug > 20)
        {
          string strProgress = "Cannot Read P/N S/N From Bootloader.\nCan not upgrade with Engine Running.";
          MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
          ugSetState(UP_GRADE_EXIT);
        }
      } //if (HundMs_Send)
    } //ugCheckBootPnSn_3

    /// <summary>
    /// Reads one line and returns ComparePn's result for a "0303" reply, or 0 otherwise. It then
    /// sends "0301;0;03;" ten times and "0101;0;03;" once, and repeats with nine of the first after
    /// that because SubSeq restarts at 1.
    /// </summary>
    private int ugCheckBootPnSn()
    {
      string BuffStr = ReadSerialLine();
      if (BuffStr.StartsWith("H"))
      {
        string[] stringarray = BuffStr.Split(';');
        if ((stringarray.Length > 2) && (stringarray[0].Length > 5))
        {
          string strCmd = stringarray[0].Substring(5);
          if (strCmd.StartsWith("0303"))
          {
            PgnSupport = 3;
            string[] stringarray2 = stringarray[2].Split(',');
            if (stringarray2.Length > 0)
            {
              BootPn = stringarray2[0];
              return ComparePn();
            }
          }
        }
      } //if (BuffStr.StartsWith("H"))

      if (SubSeq < 10)
      {
        ClearSerialRcv();
        SendToPort(ugHeader_3 + "0301;0;03;");
      }
      else
      {
        SendToPort(ugHeader_3 + "0101;0;03;");
        SubSeq = 0;
      }
      SubSeq++;
      return 0;

    } //ugCheckBootPnSn

    /// <summary>
    /// Only the first PN= header line counts. An exact match returns 1. A mismatch posts a message
    /// and returns 2, and no PN= header returns 0.
    /// </summary>
    private int ComparePn()
    {

      foreach (string myHeaderLine in ugHeaderList)
      {
        if (myHeaderLine.StartsWith("PN="))
        {
          if (myHeaderLine.Substring(3).Equals(BootPn))
            return 1;
          string strProgress = "Upgrade is for " + myHeaderLine + ".   This product is PN=" + BootPn;
          MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);

          return 2;
        }
      }

      return 0;
    } //ComparePn

    /// <summary>
    /// Compares the file's Version= header with ugAppVersion part by part over the shorter length.
    /// Example: file 2.3 against product 2.4.1 gives 3 &lt; 4, so it returns 2 with a message. A
    /// version equal on all shared parts returns 1, and no Version= header returns 0.
    /// </summary>
    private int CompareVersion()
    {
      int EheVersion = 0;
      int AppVersion = 0;
      int Count = 0;
      string EheString;
      string[] HeaderStrings;
      string[] EheStrings;
      string strProgress;
      string strAppVersion = ugAppVersion;

      foreach (string myHeaderLine in ugHeaderList)
      {
        if (myHeaderLine.StartsWith("Version="))
        {
          EheString = myHeaderLine.Substring(8);
          HeaderStrings = EheString.Split('.');
          EheStrings = strAppVersion.Split('.');
          if (HeaderStrings.Length < EheStrings.Length)
          {
            Count = HeaderStrings.Length;
          }
          else
          {
            Count = EheStrings.Length;
          }

          for (int i = 0; i < Count; i++)
          {
            Int32.TryParse(HeaderStrings[i], out EheVersion);
            Int32.TryParse(EheStrings[i], out AppVersion);

            if (EheVersion < AppVersion)
            {
              strProgress = "File version " + EheString + " is lower than Product version " + strAppVersion;
              MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);

              return 2;
            }
            else if (EheVersion > AppVersion)
            {
              return 1;
            }
          }
          return 1;
        }

      }
      return 0;
    }

    private void ugCheckAddrRange()
    {
      if (PgnSupport == 7)
      {
        CheckAddrRange_7();
        return;
      }

      CheckAddrRange_3();
    } //ugCheckAddrRange

    /// <summary>
    /// Asks the bootloader for its program area with "0705". The "8705" reply gives the start and a
    /// size as 8 hex digits each. After six unanswered ticks it switches to the first family, so
    /// the next tick uses CheckAddrRange_3.
    /// </summary>
    private void CheckAddrRange_7()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if (BuffStr.StartsWith("H"))
        {
          if (BuffStr.Length > 5)
          {
            string strCmd = BuffStr.Substring(5, 4);
            string strMin = BuffStr.Substring(9, 8);
            string strMax = BuffStr.Substring(17, 8);
            if (strCmd.StartsWith("8705"))
            {
              int StartAddress = 0;
              int EndAddress = 0;

              Int32.TryParse(strMin, System.Globalization.NumberStyles.HexNumber, null, out StartAddress);
              Int32.TryParse(strMax, System.Globalization.NumberStyles.HexNumber, null, out ugProgSize);
              EndAddress = StartAddress + ugProgSize;

              if (CompareAddrRange(StartAddress, EndAddress))
              {
                ugNextState();
                return;
              }
              ugSetState(UP_GRADE_EXIT);
              return;
            }
          }

        }
        if (FailCnt_ug > 5)
        {
          FailCnt_ug = 0;
          PgnSupport = 3;
          return;
        }
        else
        {
          ClearSerialRcv();
          SendToPort(ugHeader_7 + "0705");
          FailCnt_ug++;
        }
      } //if (HundMs_Send)

    } //CheckAddrRange_7

    /// <summary>
    /// Waits two ticks after each "0301;0;05;" request before reading. After the second unanswered
    /// request it advances without checking the range.
    /// </summary>
    private void CheckAddrRange_3()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        if (ugDelay100 > 0)
        {
          ugDelay100--;
          return;
        }
        string BuffStr = ReadSerialLine();
        if (BuffStr.StartsWith("H"))
        {
          string[] stringarray = BuffStr.Split(';');
          if ((stringarray.Length >= 2) && (stringarray[0].Length > 5))
          {
            string strCmd = stringarray[0].Substring(5);
            if (strCmd.StartsWith("0306"))
            {
              // The second ';' field holds "start,end" in hex, so here the end address is given
              // directly instead of a size.
              string[] stringarray2 = stringarray[1].Split(',');
              if (stringarray2.Length > 1)
              {
                int StartAddress = 0;
                int EndAddress = 0;

                Int32.TryParse(stringarray2[0], System.Globalization.NumberStyles.HexNumber, null, out StartAddress);
                Int32.TryParse(stringarray2[1], System.Globalization.NumberStyles.HexNumber, null, out EndAddress);

                if (CompareAddrRange(StartAddress, EndAddress))
                {
                  ugNextState();
                  return;
                }
                ugSetState(UP_GRADE_EXIT);
                return;
              }
            }
          }
        } //if (BuffStr.StartsWith("H"))
        if (FailCnt_ug >= 2)
        {
          ugNextState();
          return;
        }
        else
        {
          ClearSerialRcv();
          SendToPort(ugHeader_3 + "0301;0;05;");
          ugDelay100 = 2;
          FailCnt_ug++;
        }
      } //if (HundMs_Send)
    } //CheckAddrRange_3

    /// <summary>
    /// Every data line must start at or after StartAddress and end, at address plus 16, at or
    /// before EndAddress. For the range 0x1000 to 0x2000, 0x1FF0 passes and 0x1FF8 fails with a
    /// message naming it.
    /// </summary>
    private bool CompareAddrRange(int StartAddress, int EndAddress)
    {
      int TempAddress = 0;
      string strTemp;
      string strProgress;
      foreach (string myDataLine in ugDataList)
      {
        strTemp = myDataLine.Substring(2, 8);
        Int32.TryParse(strTemp, System.Globalization.NumberStyles.HexNumber, null, out TempAddress);
        if ((TempAddress < StartAddress) || ((TempAddress + 16) > EndAddress))
        {
          strProgress = "Upgrade address " + TempAddress.ToString("X08") +
            " is out of range.  Allowed range is from " + StartAddress.ToString("X08") + " to " + EndAddress.ToString("X08");
          MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
          return false;
        }
      }
      return true;

    } //CompareAddrRange

    private void ugEraseApplication()
    {
      if (PgnSupport == 7)
      {
        EraseApplication_7();
        return;
      }

      ugNextState();
      return;
    } //ugEraseApplication

    /// <summary>
    /// Sends the erase request "0706" and waits. "87060000" advances and "87060001" aborts. Another
    /// header line resends "0101;0;03;" and waits five ticks, failing after more than ten of these
    /// retries or after 200 ticks without one.
    /// </summary>
    private void EraseApplication_7()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        if ((FailCnt_ug++) > 200)
        {
          ugError("Erase Timeout during Product Upgrade");
          return;
        }
        if (ugDelay100 > 0)
        {
          ugDelay100--;
          return;
        }
        if (WaitingForReply)
        {
          string BuffStr = ReadSerialLine();
          if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
          {
            string strCmd = BuffStr.Substring(5, 8);
            if (strCmd.Equals("87060000"))
            {
              ugNextState();
              return;
            }
            if (strCmd.Equals("87060001"))
            {
              ugError("Erase Error during Product Upgrade");
              return;
            }
            SendToPort(ugHeader_3 + "0101;0;03;");
            WaitingForReply = false;
            FailCnt_ug = 0;
            ugDelay100 = 5;
            ugReplyCnt++;
            if (ugReplyCnt > 10)
            {
              ugError("Application Erase Failed");
            }
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "TEXT=Erasing old data Retry " + ugReplyCnt.ToString());
          }
        } //if (WaitingForReply)
        else
        {
          ClearSerialRcv();
          SendToPort(ugHeader_7 + "0706");
          WaitingForReply = true;
        }
      } //if (HundMs_Send)

    } //EraseApplication_7

    private void ugReadLinesPerXfer()
    {
      if (PgnSupport == 7)
      {
        ReadLinesPerXfer_7();
        return;
      }
      ugNextState();
      return;

    } //ugReadLinesPerXfer

    /// <summary>
    /// Sends the data line count as four hex digits, for example 300 lines as "012C". The "870C"
    /// reply sets how many lines may be outstanding, at least one. After four unanswered sends it
    /// falls back to one line.
    /// </summary>
    private void ReadLinesPerXfer_7()
    {

      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
        {
          string strCmd = BuffStr.Substring(5, 4);
          string strLinesPerXfer = BuffStr.Substring(9, 4);
          if (strCmd.Equals("870C"))
          {
            Int32.TryParse(strLinesPerXfer, System.Globalization.NumberStyles.HexNumber, null, out ugLinesPerXfer);
            if (ugLinesPerXfer < 1)
            {
              ugLinesPerXfer = 1;
            }
            ugNextState();
            return;
          }
        }

        if (FailCnt_ug > 3)
        {
          ugLinesPerXfer = 1;
          ugNextState();
          return;
        }
        else
        {
          ClearSerialRcv();
          string strCount = ugDataList.Count.ToString("X04");
          SendToPort(ugHeader_7 + "070C" + strCount);
          FailCnt_ug++;
        }
      } //if (HundMs_Send)

    } //ReadLinesPerXfer_7

    private void ugSendUpgradeData()
    {
      if (PgnSupport == 7)
      {
        SendUpgradeData_7();
        return;
      }

      SendUpgradeBase_3();
      return;

    } //ugSendUpgradeData

    /// <summary>
    /// Sends data lines "0302;…;" at most one ahead of the acknowledgements, counting each received
    /// line containing "W" as one. It sends up to 31 lines per call, 3 ms apart. Done once every
    /// line is sent and acks reach the line count minus one.
    /// </summary>
    private void SendUpgradeBase_3()
    {
      string BuffStr;
      int ThreadTimer = 0;
      if (HundMs_Send)
      {
        HundMs_Send = false;
        FailCnt_ug++;
      }
      while (true)
      {

        BuffStr = "";
        BuffStr = ReadSerialLine();
        if (BuffStr.Contains("W")) //Wxxxx
        {
          ugReplyCnt++;
          FailCnt_ug = 0;
          MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "BAR");
        }
        else
        {
          //We do line number 0 then wait for response WCCCC
          if (XmitLineNumber >= ugDataList.Count)
          {
            if (ugReplyCnt >= (XmitLineNumber - 1))
            {
              ugNextState();
              return;
            }
            break;
          }
          // The first line goes out unprompted. After that a line is sent only while
          // XmitLineNumber < ugReplyCnt + 1.
          if ((XmitLineNumber == 0) || (ugReplyCnt > 0))
          {
            int ExtraLinesXmit = 1;
            if (XmitLineNumber < (ugReplyCnt + ExtraLinesXmit))
            {
              string strMyDataLine = ugDataList[XmitLineNumber];
              if (strMyDataLine.Length > 2)
              {
                string strDataLine = strMyDataLine.Substring(2);
                SendToPort(ugHeader_3 + "0302;" + strDataLine + ";", "PGN");
                XmitLineNumber++;
                FailCnt_ug = 0;
                System.Threading.Thread.Sleep(3);
                ThreadTimer++;
                if (ThreadTimer > 30)
                {
                  return;
                }
              } //if (strMyDataLine.Length > 2)
              else
              {
                break;
              }
            } //if (XmitLineNumber < (ugReplyCnt + ExtraLinesXmit))
            else
            {
              break;
            }
          } //if ((XmitLineNumber == 0) || (ugReplyCnt > 0))
          else
          {
            break;
          }

        }//if (BuffStr.Contains("W"))
      } //while (true)

      int MaxFails = 200;
      if (XmitLineNumber > 1)
      {
        MaxFails = 20;
      }
      if (FailCnt_ug > MaxFails)
      {
        string thisMessage = "Write = " + XmitLineNumber.ToString() + " Reply = " + ugReplyCnt.ToString() +
          " List = " + ugDataList.Count.ToString();
        MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + thisMessage);
        ugSetState(UP_GRADE_DONE);
      }
    } //SendUpgradeBase_3

    private int CountW(string strData)
    {
      int CountReply = 0;
      char TestChar;
      foreach (char mychar in strData)
      {
        TestChar = mychar;
        if (TestChar == 'W')
        {
          CountReply++;
        }
      }
      return CountReply;
    } //CountW

    /// <summary>
    /// Same window scheme as SendUpgradeBase_3, but with ugLinesPerXfer lines in flight. Acks are
    /// "87070000", and "87070001" aborts with an error.
    /// </summary>
    private void SendUpgradeData_7()
    {
      string BuffStr;
      string strCmd;
      string strData;
      string strLineData;
      int LinesSent = 0;

      if (HundMs_Send)
      {
        HundMs_Send = false;
        FailCnt_ug++;
      }
      for (; ; )
      {
        BuffStr = ReadSerialLine();
        if ((BuffStr.Length >= 13) && (BuffStr.StartsWith("H")))
        {
          strCmd = BuffStr.Substring(5, 8);
          if (strCmd.Equals("87070000"))
          {
            ugReplyCnt++;
            FailCnt_ug = 0;
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "BAR");
            continue;
          }
          if (strCmd.Equals("87070001"))
          {
            ugError("Write Error during Product upgrade");
            return;
          }
        }
        if (XmitLineNumber >= ugDataList.Count)
        {
          if (ugReplyCnt >= (XmitLineNumber - 1))
          {
            ugNextState();
            return;
          }
          break;
        }
        if ((XmitLineNumber < (ugReplyCnt + ugLinesPerXfer)))
        {
          strData = ugDataList[XmitLineNumber];
          if (strData.Length > 2)
          {
            strLineData = strData.Substring(2);
            // Each line carries a 1-based index as four hex digits before the data, so list entry
            // 0 is sent as "0001".
            SendToPort(ugHeader_7 + "0707" + (XmitLineNumber + 1).ToString("X04") + strLineData);
            XmitLineNumber++;
            LinesSent++;
            if (LinesSent > 30)
            {
              return;
            }
          }
          else
          {
            break;
          }
        }
        else
        {
          break;
        }
      } //for (; ; )
      int MaxFails = 200;
      if (XmitLineNumber > 1)
      {
        MaxFails = 20;
      }
      if (FailCnt_ug > MaxFails)
      {
        ugError("Write TimeOut during Product upgrade");
      }

    } //SendUpgradeData_7

    /// <summary>
    /// Posts the error as a message box text and closes the upgrade through UpgradeDone, skipping
    /// notify and exit-to-application.
    /// </summary>
    private void ugError(string ErrMsg)
    {
      MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + ErrMsg);
      ugSetState(UP_GRADE_DONE);

    } //ugError

    private void ugReadCalcCheckSum()
    {
      if (PgnSupport == 7)
      {
        ReadCalcCheckSum_7();
        return;
      }

      ReadCalcCheckSum_3();
      return;
    } //ugReadCalcCheckSum

    /// <summary>
    /// Requests the bootloader's computed checksum every sixth tick, and on the first tick because
    /// of RcvRepeat = 99. A "0305" reply is checked with CompareCkSum. After six failed requests it
    /// gives up.
    /// </summary>
    private void ReadCalcCheckSum_3()
    {

      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if (BuffStr.StartsWith("H"))
        {
          string[] stringarray = BuffStr.Split(';');
          if ((stringarray.Length > 1) && (stringarray[0].Length > 5))
          {
            string strCmd = stringarray[0].Substring(5);
            if (strCmd.StartsWith("0305"))
            {
              AppCheckSum = stringarray[1];
              if (CompareCkSum())
              {
                ugNextState();
                return;
              }
              ugSetState(UP_GRADE_EXIT);
              return;
            } //if (strCmd.StartsWith("0305"))
          } //if ((stringarray.Length>1)&&(stringarray[0].Length>5))
        } //if (BuffStr.StartsWith("H"))

        RcvRepeat++;
        if (RcvRepeat > 5)
        {
          RcvRepeat = 0;
          if (FailCnt_ug > 5)
          {
            string strProgress = "Cannot Read CheckSum From Bootloader";
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
            ugSetState(UP_GRADE_EXIT);
            return;
          }
          else
          {
            ClearSerialRcv();
            SendToPort(ugHeader_3 + "0301;0;02;");
            FailCnt_ug++;
          }
        } //if (RcvRepeat > 5)
      } //if (HundMs_Send)
    } //ReadCalcCheckSum_3

    private void ReadCalcCheckSum_7()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
        {
          string strCmd = BuffStr.Substring(5, 4);
          if (strCmd.Equals("8709"))
          {
            AppCheckSum = BuffStr.Substring(9, 4);
            if (CompareCkSum())
            {
              ugNextState();
              return;
            }
            ugSetState(UP_GRADE_EXIT);
            return;
          } //if (strCmd.Equals("8709"))
        } //if ((BuffStr.StartsWith("H"))&&(BuffStr.Length>=13))

        RcvRepeat++;
        if (RcvRepeat > 5)
        {
          RcvRepeat = 0;
          if (FailCnt_ug > 5)
          {
            string strProgress = "Cannot Read CheckSum From Bootloader";
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
            ugSetState(UP_GRADE_EXIT);
            return;
          }
          else
          {
            ClearSerialRcv();
            // The request carries the start address and program size as 8 hex digits each, and the
            // "8709" reply is read as 4 characters.
            SendToPort(ugHeader_7 + "0709" + ugMinAddress.ToString("X08") + ugProgSize.ToString("X08"));
            FailCnt_ug++;
          }
        } //if (RcvRepeat > 5)
      } //if (HundMs_Send)
    } //ReadCalcCheckSum_7

    /// <summary>
    /// Only the first CheckSum= header is used. An empty header, one containing "$", or no header
    /// at all passes unchecked. Otherwise the device checksum is cut to the header's length.
    /// Example: header "AB12" against "AB12CD" compares "AB12" and passes.
    /// </summary>
    private bool CompareCkSum()
    {
      string strProgress = "";
      string CalcCkSum;
      int HeaderCkSumLen;
      string strBuff;
      foreach (string myHeaderLine in ugHeaderList)
      {
        if (myHeaderLine.StartsWith("CheckSum="))
        {
          strBuff = myHeaderLine.Substring(9);
          strBuff = RemoveDash(strBuff);
          if (strBuff.Contains("$"))
          {
            strBuff = "";
          }
          HeaderCkSumLen = strBuff.Length;
          CalcCkSum = AppCheckSum;

          if (HeaderCkSumLen == 0)
          {

            return true;
          }

          AppCheckSum = RemoveDash(AppCheckSum);
          if (AppCheckSum.Length >= HeaderCkSumLen)
          {
            CalcCkSum = AppCheckSum.Substring(0, HeaderCkSumLen);
          }

          if (strBuff.Equals(CalcCkSum))
          {
            return true;
          }

          strProgress = "CheckSum Error. Expected \"" + strBuff + "\" Detected \"" + CalcCkSum + "\"";
          MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);

          return false;
        }
      }

      return true;
    } //CompareCkSum

    /// <summary>
    /// Drops one leading dash, then keeps only the text before the next dash. "-1234-5678" gives
    /// "1234".
    /// </summary>
    private string RemoveDash(string strCkSum)
    {
      if (strCkSum.StartsWith("-"))
        strCkSum = strCkSum.Substring(1);

      if (strCkSum.Contains("-"))
      {
        string[] stringarray = strCkSum.Split('-');
        strCkSum = stringarray[0];

      }
      return strCkSum;

    } //RemoveDash
    

    private void ugWriteCheckSum()
    {
      if (PgnSupport == 7)
      {
        WriteCheckSum_7();
        return;
      }
      WriteCheckSum_3();
      return;
    } //ugWriteCheckSum

    /// <summary>
    /// Sends the first-family checksum record once and advances without waiting for a reply.
    /// </summary>
    private void WriteCheckSum_3()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string strCkSumMsg = ugHeader_3 + WrAppCkSum(AppCheckSum);
        SendToPort(strCkSumMsg);
        ugNextState();
      }
    } //WriteCheckSum_3

    /// <summary>
    /// Sends "070A" with the checksum, start address and size, and waits for "870A0000". The retry
    /// and give-up rules match ReadCalcCheckSum_7.
    /// </summary>
    private void WriteCheckSum_7()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
        {
          string strCmd = BuffStr.Substring(5, 8);
          if (strCmd.StartsWith("870A0000"))
          {
            ugNextState();
            return;
          }
        }
        RcvRepeat++;
        if (RcvRepeat > 5)
        {
          RcvRepeat = 0;
          if (FailCnt_ug > 5)
          {
            string strProgress = "Cannot Read CheckSum From Bootloader";
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
            ugSetState(UP_GRADE_EXIT);
            return;
          }
          else
          {
            ClearSerialRcv();
            string strceck = ugHeader_7 + "070A" + AppCheckSum + ugMinAddress.ToString("X08") + ugProgSize.ToString("X08");
            SendToPort(strceck);
            FailCnt_ug++;
          }
        } //if (RcvRepeat > 5)
      } //if (HundMs_Send)
    } //WriteCheckSum_7

    //----CheckSum is written at the end sending the data
    private string WrAppCkSum(string MyString)
    {
      // Builds "0304;0;" followed by two zero words, 16 checksum characters padded with spaces as
      // hex, and a negated sum byte. For "AB": 0x41+0x42+14×0x20 = 0x243, giving byte 0xBD.
      // SendToPort then appends its own line checksum after the final ';'.
      int MyMod;
      byte MyByte;
      int iBytesLeft = 0;
      int iZeroFill = 0;
      long TotalSum = 0;
      TotalSum += (iBytesLeft / 256);
      TotalSum += (iBytesLeft % 256);
      TotalSum += (iZeroFill / 256);
      TotalSum += (iZeroFill % 256);
      MyString += "                "; //16 spaces
      string OutString = "0304;0;" + iBytesLeft.ToString("X04") + iZeroFill.ToString("X04");
      for (MyMod = 0; MyMod < 16; MyMod++)
      {
        MyByte = (byte)(MyString[MyMod]);
        OutString += MyByte.ToString("X02");
        TotalSum += MyByte;
      }
      TotalSum = (-TotalSum) & 0xFF;
      OutString += TotalSum.ToString("X02");
      OutString += ";";

      return OutString;

    } //WrAppCkSum

    /// <summary>
    /// On entry it clears the no-application flag and posts "DONE=" with the checksum, repeating
    /// this on each call until the first tick raises SubSeq. It then waits eleven ticks before
    /// moving on.
    /// </summary>
    private void ugNotifyDone()
    {
      if (SubSeq == 0)
      {
        NoApplication_connect = false;
        SetModuleNoApp(ugPartNumber, ugSerialNumber, NoApplication_connect);
        string strProgress1 = "CheckSum = " + AppCheckSum;
        MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "DONE=" + strProgress1);
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;
        SubSeq++;
      }
      if (SubSeq > 10)
      {
        ugNextState();
      }
    } //ugNotifyDone

    private bool ReadPageCheckSum_3()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if (BuffStr.StartsWith("H"))
        {
          MessageBox.Show(BuffStr);
          return true;
        }

        RcvRepeat++;
        if (RcvRepeat > 5)
        {
          RcvRepeat = 0;
          if (FailCnt_ug > 5)
          {
            string strProgress = "Cannot Read CheckSum Page From Bootloader";
            MsgToProduct(ugPartNumber, ugSerialNumber, "UPGRADE", "MSGBOX=" + strProgress);
            ugSetState(UP_GRADE_EXIT);
            return false;
          }
          else
          {
            ClearSerialRcv();
            SendToPort(ugHeader_3 + "0301;0;04;");
            FailCnt_ug++;
          }
        } //if (RcvRepeat > 5)
      } //if (HundMs_Send)
      return false;
    } //ReadPageCheckSum_3

    //Sends a reset, so all the changes can take affect
    private void ugExitToApplication()
    {
      // Both variants reset the unit into its application, using the command family found earlier.
      if (PgnSupport == 7)
      {
        ExitToApplication_7();
        return;
      }

      ExitToApplication_3();
      return;
    } //ugExitToApplication

    /// <summary>
    /// Sends "0301;0;01;" on four ticks and advances without waiting for a reply.
    /// </summary>
    private void ExitToApplication_3()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        SendToPort(ugHeader_3 + "0301;0;01;");
        FailCnt_ug++;
        if (FailCnt_ug > 3)
        {
          ugNextState();
        }
      }
    } //ExitToApplication_3

    /// <summary>
    /// Listens for "87020001" and sends "0702" only on the 10th and 20th ticks. It advances after
    /// 21 ticks even without the reply.
    /// </summary>
    private void ExitToApplication_7()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
        {
          string strCmd = BuffStr.Substring(5, 8);
          if (strCmd.StartsWith("87020001"))
          {
            ugNextState();
            return;
          }
        }
        FailCnt_ug++;
        if (FailCnt_ug == 10 || FailCnt_ug == 20 )
        {
          SendToPort(ugHeader_7 + "0702");
        }
        if (FailCnt_ug > 20)
        {
          ugNextState();
        }
      } //if (HundMs_Send)
    } //ExitToApplication_7

    /// <summary>
    /// Sub-step of the post-upgrade check: 0 exit to boot, 1 exit to application, 2 detect again, 3
    /// finish. ValidatingApp sends ugDetectApplication straight to these sub-steps.
    /// </summary>
    public int validAppState = 0;
    public bool ValidatingApp = false;
    /// <summary>
    /// Waits for a "0102" reply, which starts the post-upgrade validation. A probe goes out on
    /// failure counts 1, 41 and 81, and it gives up to UpgradeDone after 101 ticks.
    /// </summary>
    private void ugDetectApplication()
    {
      if (ValidatingApp)
      {
        UpgradeValidateApplication();
        return;
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 9))
        {
          string strCmd = BuffStr.Substring(5, 4);
          if (strCmd.StartsWith("0102"))
          {
            UpgradeValidateApplication();
            return;
          }
        }
        FailCnt_ug++;
        // When ShowADC removed a conflicting module, a blocking message box asks for it to be
        // reconnected before the first probe.
        if (FailCnt_ug == 1 || FailCnt_ug == 41 || FailCnt_ug == 81)
        {
          if (reconnect80)
          {
            MessageBox.Show("Reconnect " + mdToRemove.PartNumber + " " + mdToRemoveDesc + "\nClick Ok when connected");
            reconnect80 = false;
          }
          SendToPort(ugHeader_3 + "0101;0;01;");
        }
        if (FailCnt_ug > 100)
        {
          ugNextState();
        }
      } //if (HundMs_Send)
    } //ugDetectApplication

    /// <summary>
    /// Clears all upgrade data and ModuleList and restarts connection at state 1 with a queued Mff5
    /// identity request. The module list is then rebuilt from scratch.
    /// </summary>
    private void UpgradeDone()
    {
      XmitLineNumber = 0;
      ugHeaderList.Clear();
      ugDataList.Clear();

      RcvRepeat = 0;

      UpgradeState = 0;

      System.Console.WriteLine("-------------UPGRADE DONE------------------- " + PgnSupport);
      ReqPortSendBuff = baseHeader_3 + ConnectConstants.ReqPnSnMff5;
      RcvDeadCnt = 0;
      ConnectState = 1;
      ModuleList.Clear();
      validAppState = 0;
      ValidatingApp = false;
    } //UpgradeDone

    //validate the application after upgrade
    private void UpgradeValidateApplication()
    {
      // FailCnt_ug is not reset between these sub-steps, so each starts from the earlier count.
      // Example: after nine exit-to-boot sends (count 9), the first-family exit sends once and
      // reaches 10 > 3.
      switch (validAppState)
      {
        case 0:
          ValidatingApp = true;
          ugExitToBootOnValid();
          break;
        case 1:
          ugExitToApplicationOnValid();
          break;
        case 2: //end upgrade goes to detect application
          ValidatingApp = false;
          ugDetectApplication();
          validAppState++;
          break;
        case 3:
          ugNextState(); //calls upgrade done
          break;
      } //switch (validAppState)

    } //UpgradeValidateApplication
    /// <summary>
    /// Repeats the exit-to-boot request once per tick until FailCnt_ug passes 8. Units already
    /// known to lack an application skip it.
    /// </summary>
    private void ugExitToBootOnValid()
    {
      if (NoApplication_connect)
      {
        validAppState++;
        return;
      }
      if (HundMs_Send)
      {
        HundMs_Send = false;
        SendToPort(ugHeader_3 + "0101;0;03;");
        FailCnt_ug++;
        if (FailCnt_ug > 8)
        {
          validAppState++;
        }
      }
    } //ugExitToBootOnValid
    private void ugExitToApplicationOnValid()
    {
      if (PgnSupport == 7)
      {
        ExitToApplication_7OnValid();
        return;
      }

      ExitToApplication_3OnValid();
      return;
    } //ugExitToApplicationOnValid

    /// <summary>
    /// Sends the first-family restart once per tick until FailCnt_ug passes 3, without checking
    /// replies.
    /// </summary>
    private void ExitToApplication_3OnValid()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        SendToPort(ugHeader_3 + "0301;0;01;");
        FailCnt_ug++;
        if (FailCnt_ug > 3)
        {
          validAppState++;
        }
      }
    } //ExitToApplication_3OnValid

    /// <summary>
    /// Same as ExitToApplication_7, but it advances validAppState instead of UpgradeState.
    /// </summary>
    private void ExitToApplication_7OnValid()
    {
      if (HundMs_Send)
      {
        HundMs_Send = false;
        string BuffStr = ReadSerialLine();
        if ((BuffStr.StartsWith("H")) && (BuffStr.Length >= 13))
        {
          string strCmd = BuffStr.Substring(5, 8);
          if (strCmd.StartsWith("87020001"))
          {
            validAppState++;
            return;
          }
        }
        FailCnt_ug++;
        if (FailCnt_ug == 10 || FailCnt_ug == 20)
        {
          SendToPort(ugHeader_7 + "0702");
        }
        if (FailCnt_ug > 20)
        {
          validAppState++;
        }
      } //if (HundMs_Send)
    }//ExitToApplication_7OnValid

    #endregion
  } //class cConnect
} //namespace ZendaTia
