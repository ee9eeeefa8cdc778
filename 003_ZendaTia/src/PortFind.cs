/*
 * Polls the system's serial ports on a background thread and reports them, grouped by kind, to the
 * owning cConnectHub. Every 100 ms the loop reads the port names. When they change or 2 s have
 * passed, it rebuilds VidPortList from WMI serial ports and appends FTDI devices found through WMI
 * and the registry. It then sorts the names into comma-separated Bluetooth, MffOne and USB strings
 * and hands each to the hub. Finally, using flags shared with MainHub, it checks whether any
 * product port's FTDI latency timer differs from 1 and, after asking the user, starts an elevated
 * helper to change it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using Microsoft.Win32;


namespace ZendaTia
{
	public class PortFind
	{
		cConnectHub connect_hub;
		MainHub main_hub;
		private string strUsbPorts = "";
		private string strBtPorts = "";
		private string strMffOnePorts = "";
		private string strCanPorts = "";
		private Thread m_PortFindThread;
		private bool StopPortFindThread;
		public bool PortFindThreadClosed;
		/// <summary>
		/// Rebuilt on each scan by GetVidPortList, then extended by GetFtdiPortList, and read by
		/// LoadPortNames to build the reported strings.
		/// </summary>
		private List<VidPort> VidPortList;
		/// <summary>
		/// FTDI entries only, kept so GetDeviceId can map a COM name back to its PnP device ID.
		/// </summary>
		private List<VidPort> FtdiPortList;
		/// <summary>
		/// Ports already latency-checked since the last ReqEnableLatency; created lazily in
		/// CheckFtdiLatency, so it is null until the first check runs.
		/// </summary>
		private List<String> FtdiCheckedList;

		public PortFind(cConnectHub MyHub)
		{
			connect_hub = MyHub;
			main_hub = connect_hub.main_hub;
			VidPortList = new List<VidPort>();
			FtdiPortList = new List<VidPort>();
		}

		public void StartPortFindThread()
		{
			try
			{
				m_PortFindThread = new Thread(new ThreadStart(PortFindThread));
				m_PortFindThread.Name = "PortFindThread";
				m_PortFindThread.IsBackground = true;
				m_PortFindThread.Priority = ThreadPriority.BelowNormal;
				m_PortFindThread.Start();

				// Waits until the new thread is running, so when this returns the loop has
				// started.
				while (!m_PortFindThread.IsAlive)
				{
					Thread.Sleep(1);
				}

			}
			catch (Exception mye)
			{
				MessageBox.Show("Start PortFind Thread Error = " + mye.Message);
			}
		}

		public void ClosePortFindThread()
		{
			StopPortFindThread = true;
			if (m_PortFindThread != null)
			{
				// Gives the loop up to 10 s to notice StopPortFindThread before aborting it;
				// PortFindThreadClosed is only set when the loop leaves on its own.
				if (!m_PortFindThread.Join(10000))  //wait ms for readthread to exit
				{
					//Abort otherwise
					m_PortFindThread.Abort();
				}
				m_PortFindThread = null;
			}
		}

		private void PortFindThread()
		{
			DateTime _last_detect_time = DateTime.Now;
			string[] oldportlist = new string[0];

			while (!StopPortFindThread)
			{
				string[] text1 = SerialPort.GetPortNames();
				// Rescans when more than 2000 ms have passed or the name list differs in length,
				// content or order; e.g. COM3,COM4 becoming COM3 triggers a scan on the next 100
				// ms pass.
				bool skipports = ((DateTime.Now - _last_detect_time).TotalMilliseconds > 2000) || !MatchList(oldportlist, text1);

				if (skipports)
				{
					_last_detect_time = DateTime.Now;
					// Stores a separate copy as the snapshot for the next comparison.
					oldportlist = ListCopy(text1);

					// Order matters: GetVidPortList clears VidPortList and GetFtdiPortList then
					// appends to it, so swapping the two calls would drop the FTDI ports from the
					// reported strings.
					GetVidPortList();
					GetFtdiPortList();
					LoadPortNames();
					connect_hub.ReportFindUsbPorts(strUsbPorts);
					connect_hub.ReportFindBtPorts(strBtPorts);
					connect_hub.ReportFindMffOnePorts(strMffOnePorts);
					connect_hub.ReportFindCanPorts(strCanPorts);

					CheckFtdiLatency();
				}
				Thread.Sleep(100);
			}
			PortFindThreadClosed = true;
		}

		/// <summary>
		/// Order-sensitive: true only when both arrays have the same length and equal strings at
		/// every index; two empty arrays match.
		/// </summary>
		bool MatchList(string[] strListA, string[] strListB)
		{
			int La = strListA.Length;
			int Lb = strListB.Length;
			if (La != Lb)
			{
				return false;
			}
			for (int i = 0; i < La; i++)
			{
				if (strListA[i] != strListB[i])
				{
					return false;
				}
			}
			return true;
		}

		string[] ListCopy(string[] strListSrc)
		{
			int ListLen = strListSrc.Length;
			string[] strListDest = new string[ListLen];
			for (int i = 0; i < ListLen; i++)
			{
				strListDest[i] = strListSrc[i];
			}
			return strListDest;
		}

		private void GetVidPortList()
		{//requires DeviceID and PNPDeviceID
			ManagementObjectCollection Ports;
			// The query only returns devices whose ConfigManagerErrorCode is 0.
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select DeviceID,PNPDeviceID From Win32_SerialPort WHERE ConfigManagerErrorCode = 0");

			using (searcher)
			{
				Ports = searcher.Get();
			}

			VidPortList.Clear();
			foreach (ManagementObject Port in Ports)
			{
				string vname;
				if (Port != null)
				{
					vname = (string)Port.GetPropertyValue("PNPDeviceID");
					if (vname != null)
					{
						// Keeps only entries whose PNPDeviceID contains VID or BTHENUM; other
						// serial ports are not listed.
						if (vname.Contains("VID") || vname.Contains("BTHENUM"))
						{
							VidPort pp = new VidPort((string)Port.GetPropertyValue("DeviceID"), (string)vname);
							VidPortList.Add(pp);
						}
					}
				}
			}
			Ports.Dispose();
		}

		private void GetFtdiPortList()
		{//requires DeviceID and PNPDeviceID
			ManagementObjectCollection Ports;
			// Searches all PnP entities rather than Win32_SerialPort, so the COM name has to come
			// from the registry instead of DeviceID.
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select DeviceID,PNPDeviceID FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");

			using (searcher)
			{
				Ports = searcher.Get();
			}

			FtdiPortList.Clear();
			foreach (ManagementObject Port in Ports)
			{
				string vname;
				if (Port != null)
				{
					vname = (string)Port.GetPropertyValue("PNPDeviceID");
					if (vname != null)
					{
						if (vname.Contains("FTDI"))
						{
							// Empty when the device has no Device Parameters key or PortName value
							// in the registry.
							string strP = FindFtdiComPort(vname);

							VidPort pp = new VidPort(strP, vname);
							// Added to both lists: VidPortList so LoadPortNames classifies and
							// reports it like any other port, and FtdiPortList for the latency
							// check.
							VidPortList.Add(pp);
							FtdiPortList.Add(pp);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each port lands in at most one string, tested in order: BTHENUM IDs that pass ValidBt,
		/// then IDs containing VID_04D8&amp;PID_FF3A, then everything else; BTHENUM ports failing
		/// ValidBt are dropped. E.g. COM3 and COM7 give "COM3,COM7".
		/// </summary>
		private void LoadPortNames()
		{
			strUsbPorts = "";
			strBtPorts = "";
			strMffOnePorts = "";

			foreach (VidPort pp in VidPortList)
			{
				if (pp.VidName.Contains("BTHENUM"))
				{
					if (ValidBt(pp.VidName))
					{
						if (strBtPorts.Length > 0) strBtPorts += ",";
						strBtPorts += pp.PortName;
					}
				}
				else if (pp.VidName.Contains("VID_04D8&PID_FF3A"))
				{
					if (strMffOnePorts.Length > 0) strMffOnePorts += ",";
					strMffOnePorts += pp.PortName;
				}
				else
				{
					if (strUsbPorts.Length > 0) strUsbPorts += ",";
					strUsbPorts += pp.PortName;
				}
			}
		}

		/// <summary>
		/// True when the last &amp;-separated segment is longer than 4 characters, contains '_',
		/// and its text before the first '_' has any character other than '0'. E.g.
		/// "A&amp;B&amp;1A2B_C" gives "1A2B" and true; "A&amp;000000_1" gives false; an ID without
		/// '&amp;' is false.
		/// </summary>
		private bool ValidBt(string strVidName)
		{
			string[] split0 = strVidName.Split('&');
			if (split0.Length > 1)
			{
				string first = split0[split0.Length - 1];
				if (first.Length > 4)
				{
					string[] split1 = first.Split('_');
					if (split1.Length > 1)
					{
						first = split1[0];
						char[] chArray = first.ToCharArray();
						foreach (char ch in chArray)
						{
							if (ch != '0') return true;
						}
					}
				}
			}
			return false;
		}

		private string FindFtdiComPort(string PnpDeviceID)
		{
			string RetPort = "";

			//open registry "\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\<PnpDeviceID>\Device Parameters"
			RegistryKey MyRegistry = Registry.LocalMachine;
			if (MyRegistry != null)
			{
				RegistryKey PnpKey = MyRegistry.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\" + PnpDeviceID);

				if (PnpKey != null)
				{
					RegistryKey FtdiKey = PnpKey.OpenSubKey("Device Parameters");

					if (FtdiKey != null)
					{
						RetPort = (string)FtdiKey.GetValue("PortName");
						FtdiKey.Close();
					}
					PnpKey.Close();
				}
				MyRegistry.Close();
			}
			return RetPort;
		}

		private void CheckFtdiLatency()
		{
			// ReqEnableLatency restarts the check: the flag is consumed here, FtdiLatencyDone is
			// cleared, the prompt is re-enabled and the set of already-checked ports is forgotten.
			if (main_hub.ReqEnableLatency)
			{//new download so we set this
				main_hub.ReqEnableLatency = false;
				main_hub.FtdiLatencyDone = (false);
				main_hub.CheckForLatency = true;
				if (FtdiCheckedList != null) FtdiCheckedList.Clear();
			}
			// Once any port has been found needing a change, checking stops until the next
			// ReqEnableLatency.
			if (!main_hub.FtdiLatencyDone)
			{
				if (FtdiCheckedList == null)
				{
					FtdiCheckedList = new List<string>();
				}
				string strPorts = connect_hub.GetProductPorts();
				string[] split = strPorts.Split(',');
				foreach (string strP in split)
				{
					// Each product port is examined once per round; empty entries from the split,
					// such as from a trailing comma, are skipped.
					if (strP.Length > 0 && !FtdiCheckedList.Contains(strP))
					{
						FtdiCheckedList.Add(strP);
						string DeviceId = GetDeviceId(strP);
						// Ports with no entry in FtdiPortList get an empty ID and are skipped.
						if (DeviceId.Length > 0)
						{
							int CurrentLatency = GetFtdiLatency(DeviceId);
							// A value of 1 needs nothing. Any other value, including the 0
							// returned when the device's keys are missing, marks the round done
							// and offers the update.
							if (CurrentLatency != 1) //1ms
							{
								main_hub.FtdiLatencyDone = true;
								SetFtdiLatency(DeviceId); //lower FTDI latency
							}
						}
					}
				}
			}
		}

		private string GetDeviceId(string strPort)
		{
			foreach (VidPort vp in FtdiPortList)
			{
				if (vp.PortName == strPort)
				{
					return vp.VidName;
				}
			}
			return "";
		}

		private int GetFtdiLatency(string PnPDeviceId)
		{
			int RetVal = 0;

			//open registry "\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\<PnpDeviceID>\Device Parameters"
			RegistryKey MyRegistry = Registry.LocalMachine;
			if (MyRegistry != null)
			{
				RegistryKey PnpKey = MyRegistry.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\" + PnPDeviceId);

				if (PnpKey != null)
				{
					RegistryKey FtdiKey = PnpKey.OpenSubKey("Device Parameters");

					if (FtdiKey != null)
					{
						RetVal = (int)FtdiKey.GetValue("LatencyTimer");
						FtdiKey.Close();
					}
					PnpKey.Close();
				}
				MyRegistry.Close();
			}
			return RetVal;
		}

		private void SetFtdiLatency(string PnpDeviceID)
		{
			// CheckForLatency is cleared when AskToUpdate sees button 3, which suppresses this
			// prompt until ReqEnableLatency sets it again.
			if (main_hub.CheckForLatency)
			{
				if (AskToUpdate())
				{
					Process build_proc = new Process();
					try
					{
						build_proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						build_proc.StartInfo.FileName = "WriteLatency.exe";
						// Quoted so the whole device ID reaches the helper as one argument.
						build_proc.StartInfo.Arguments = "\"" + PnpDeviceID + "\"";
						build_proc.StartInfo.CreateNoWindow = false;
						// The runas verb, which asks Windows to start the helper elevated,
						// requires UseShellExecute; the helper is started without waiting for it
						// to finish.
						build_proc.StartInfo.UseShellExecute = true;
						build_proc.StartInfo.Verb = "runas";
						build_proc.Start();
					}
					catch (Exception e)
					{
						MessageBox.Show("SetFtdiLatency " + e.Message);
					}
				}
			}
		}

		private bool AskToUpdate()
		{
			bool RetVal = false;

			Dialog2Button cBox = new Dialog2Button();
			cBox.pictureBox1.Image = SystemIcons.Question.ToBitmap();
			cBox.Text = "Ask to update registry";
			cBox.label1.Text = "For faster communication\nUpdate registry settings.";
			cBox.button1.Text = "&Update";
			cBox.Button1Key = 'U';
			cBox.button2.Visible = false;
			cBox.checkBox1.Visible = true;

			// Only an OK result counts: ButtonPushed 1 means update, 3 turns off further prompts,
			// and any other value declines just this time.
			if (cBox.ShowDialog() == DialogResult.OK)
			{
				if (cBox.ButtonPushed == 1) RetVal = true;
				if (cBox.ButtonPushed == 3)
				{
					main_hub.CheckForLatency = false;
				}
			}

			cBox.Dispose();

			return RetVal;
		}
	}
}
