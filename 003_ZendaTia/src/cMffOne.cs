/*
 * Translates between line messages keyed by their first character and messages that begin with
 * HF92B and use semicolon-separated fields. MffReply takes an incoming line and returns the
 * HF92B-form reply, while MffTwoToMffOne turns an HF92B message into the line form. The two share
 * state. A serial-number request seen by MffTwoToMffOne arms sn_reply, so the next MffReply
 * decodes a 32-character hex answer. Settings and plot conversions arm ArmEndOfXfer, which
 * replaces the next monitor line with HF92B0204;00. MffLineNumber walks ReadMffOne's fixed table
 * after a GId line.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
	public class cMffOne
	{
		/// <summary>
		/// Defaults used in the Sn= reply until Id= and Sn= lines replace them.
		/// </summary>
		string PartNumber = "2351";
		string Description = "Fuel Booster";
		string SerialNumber = "00";
		/// <summary>
		/// Index of the next ReadMffOne entry; reset to 0 by a GId line.
		/// </summary>
		int MffLineNumber;
		/// <summary>
		/// Set when a settings or plot line is converted; consumed by the next monitor line.
		/// </summary>
		bool ArmEndOfXfer;
		/// <summary>
		/// Set by the serial-number request; cleared on the next MffReply whether or not that line
		/// has 32 characters.
		/// </summary>
		bool sn_reply;

		public cMffOne()
		{
		}

		public string MffReply(string strMsg)
		{
			string strRetMsg = "";

			// The checks below run in sequence, and a later match overwrites strRetMsg, so a
			// 32-character serial reply that starts with M is replaced by the monitor conversion.
			if (sn_reply)
			{
				sn_reply = false;

				// Decodes 16 hex byte pairs: the first 8 bytes form temp and the last 8 form
				// temp2, with invalid pairs becoming char 0. E.g. a first half of 3030303031323334
				// yields "00001234", which is sent as "1234".
				if (strMsg.Length == 32)
				{
					String temp = "";
					String Plain_Txt = strMsg;

					for (int i = 0; i < 8; i++)
					{
						temp += (char)ConvertToByte(Plain_Txt.Remove(2), 16);
						Plain_Txt = Plain_Txt.Substring(2);
					}
					String temp2 = "";
					for (int i = 0; i < 7; i++)
					{
						temp2 += (char)ConvertToByte(Plain_Txt.Remove(2), 16);
						Plain_Txt = Plain_Txt.Substring(2);
					}
					temp2 += (char)ConvertToByte(Plain_Txt, 16);

					strRetMsg = "HF92B0303;0;" + temp2.TrimEnd(' ') + ",," + temp.TrimStart('0') + ",,";
				}
			}

			// GId also starts with G, so the next check returns entry 0 and advances the index to
			// 1.
			if (strMsg.StartsWith("GId"))
			{
				MffLineNumber = 0;
			}

			// Each G line returns the next table entry; past entry 17 the reply is empty, but the
			// counter keeps rising.
			if (strMsg.StartsWith("G"))
			{
				strRetMsg = ReadMffOne(MffLineNumber++);
			}

			if (strMsg.StartsWith("Id="))
			{
				// E.g. Id=2351v1,x stores 2351; the Id= line itself gets no reply.
				PartNumber = GetPartNumber(strMsg);
				strRetMsg = "";
			}

			if (strMsg.StartsWith("Sn="))
			{
				SerialNumber = GetRightOfEqual(strMsg);
				strRetMsg = "HF92B0202;0;" + PartNumber + "," + Description + "," + SerialNumber + ",,,;\n";
			}

			if(strMsg.StartsWith("DataEnd"))
			{
				strRetMsg = "HF92B0204;0;";
			}

			if (strMsg.Contains("BOOT"))
			{
				strRetMsg = "BOOT";
			}
			
			if (strMsg.StartsWith("W"))
			{
				strRetMsg = "W";
			}

			if (strMsg.StartsWith("-"))
			{
				strRetMsg = "HF92B0305;" + strMsg + ";\n";
			}

			// First-character dispatch comes last, so it overrides any reply chosen above for
			// lines starting with these letters.
			if (strMsg.Length > 0)
			{
				char FirstChar = strMsg[0];
				switch(FirstChar)
				{
					case 'M':
						strRetMsg = MffOneToTwoMonitor(strMsg);
						break;
					case 'L':
						strRetMsg = MffOneToTwoSettings(strMsg);
						break;
					case 'P':
						strRetMsg = MffOneToTwoPlot(strMsg);
						break;
					case 'Y':
						strRetMsg = MffOneToTwoAlertList(strMsg);
						break;
					case 'U':
						strRetMsg = MffOneToTwoAlertMsg(strMsg);
						break;
					case 'Z':
						strRetMsg = MffOneToTwoTestMsg(strMsg);
						break;
					case 'T':
						strRetMsg = MffOneToTwoBootMsg(strMsg);
						break;
					default:
						break;
				}
			}

			// Every non-empty reply is newline-terminated here.
			if (strRetMsg.Length > 0)
			{
				strRetMsg += "\n";
			}

			return strRetMsg;
		}


		/// <summary>
		/// The first matching prefix wins, and an unmatched message returns an empty string; every
		/// reply built here already carries its own trailing newline.
		/// </summary>
		public string MffTwoToMffOne(string strMsg)
		{
			string strRet = "";

			if (strMsg.StartsWith("HF92B0301;0;01;"))
			{
				strRet = "T$\n";
			}
			else if (strMsg.StartsWith("HF92B0301;0;02;"))
			{
				strRet = "T+\n";
			}
			else if (strMsg.StartsWith("HF92B0301;0;03;"))
			{
				strRet = "T#00000000000000000000000000000000000000000000000000\n";
				// Makes MffReply treat the next incoming line as the serial-number answer.
				sn_reply = true;
			}
			else if (strMsg.StartsWith("HF92B0302;"))
			{
				// Drops the 10-character HF92B0302; prefix and forwards the rest.
				strRet = "T:" + strMsg.Substring(10) + "\n";
			}
			else if (strMsg.StartsWith("HF92B0304;0;"))
			{
				// Drops the 12-character HF92B0304;0; prefix.
				strRet = "T*" + strMsg.Substring(12) + "\n";
			}
			else if (strMsg.StartsWith("HF92B0101;0;01;"))
			{
				strRet = "I\n";
			}
			else if (strMsg.StartsWith("HF92B0201;0;02;"))
			{
				strRet = "I\n";
			}
			else if (strMsg.StartsWith("HF92B0101;0;02;"))
			{
				strRet = "G00\n";
			}
			else if (strMsg.StartsWith("HF92B0201;0;03;"))
			{
				strRet = "X00\n";
			}
			else if (strMsg.StartsWith("HF92B0101;0;03;"))
			{
				strRet = "B\n";
			}
			else if (strMsg.StartsWith("HF92B0201;0;01;"))
			{
				strRet = "M00\n";
			}
			else if (strMsg.StartsWith("HF92B0203;1;S,1,1;"))
			{
				strRet = MffTwoToOneSettings(strMsg);
			}
			else if (strMsg.StartsWith("HF92B0203;2;P,1,1;"))
			{
				strRet = MffTwoToOnePlot(strMsg);
			}
			else if (strMsg.StartsWith("HF92B0201;0;04;"))
			{
				strRet = MffSetDefaults();
			}

			return strRet;
		}

		/// <summary>
		/// Fixed 18-entry table indexed from 0; any other number returns an empty string.
		/// </summary>
		public string ReadMffOne(int LineNumber)
		{
			string strvar = "";

			switch (LineNumber)
			{
				case 0:
					strvar = "HF92B0102;0;02,0.1,Nov 18 2009 14:40:00,2351,Fuel Booster;";
					break;
				case 1:
					strvar = "HF92B0103;M1;BATTERY,U1,MAP,U2,PUMP VOLTS,U3,LOAD,U4;";
					break;
				case 2:
					strvar = "HF92B0103;M5;ACTUAL TEMP,U5,MAX TEMP,U6;";
					break;
				case 3:
					strvar = "HF92B0104;U1;4,U,50,200;VOLTS,1,*0.1,12 1 6 0 4 6 18;VOLTS,1,*0.1,12 1 6 0 4 6 18;";
					break;
				case 4:
					strvar = "HF92B0104;U2;4,U,0,250;KPA,0,*1,10 25 0 0 4 0 250;PSIA,1,*0.145,8 5 0 0 4 0 40;";
					break;
				case 5:
					strvar = "HF92B0104;U3;4,U,120,220;VOLTS,1,*0.1,10 1 12 0 4 12 22;VOLTS,1,*0.1,10 1 12 0 4 12 22;";
					break;
				case 6:
					strvar = "HF92B0104;U4;4,U,50,200;AMPS,1,*0.1,8 5 0 0 4 0 40;AMPS,1,*0.1,8 5 0 0 4 0 40;";
					break;
				case 7:
					strvar = "HF92B0104;U5;4,U,400,1500;DEGC,0,*0.1,6 25 0 0 4 0 150;DEGF,0,*0.1 +40 *1.8 -40,6 50 0 0 4 0 300;";
					break;
				case 8:
					strvar = "HF92B0104;U6;2,U,40,150;DEGC,0,*1,6 25 0 0 4 0 150;DEGF,0,+40 *1.8 -40,6 50 0 0 4 0 300;";
					break;
				case 9:
					strvar = "HF92B0104;U7;2,U,0,255;,0,*1,6 25 0 0 4 0 150;,0,+40 *1.8 -40,6 50 0 0 4 0 300;";
					break;
				case 10:
					strvar = "HF92B0104;U8;2,U,0,50;KPA,0,*5,;PSIA,1,*0.145 *5,;";
					break;
				case 11:
					strvar = "HF92B0104;U9;2,U,120,220;VOLTS,1,*0.1,7 2 6 0 3 6 20;VOLTS,1,*0.1,7 2 6 0 3 6 20;";
					break;
				case 12:
					strvar = "HF92B0104;U10;2,U,0,50;KPA,0,*1,;PSIA,1,*0.145,;";
					break;
				case 13:
					strvar = "HF92B0104;U11;2,U,120,220;VOLTS,0,*1,;VOLTS,0,*1,;";
					break;
				case 14:
					strvar = "HF92B0105;1;SETTINGS,FUEL BOOST;";
					break;
				case 15:
					strvar = "HF92B0106;1;1;Press to Reset MAX TEMP,U7;;B;";
					break;
				case 16:
					strvar = "HF92B0108;2;PUMP;M2,M3,U8,U9,U10,U11;0,120,50,220,5,0.1,5,10,4;1,1;";
					break;
				case 17:
					strvar = "HF92B010A;";
					break;
			}

			return strvar;
		}

		private string GetPartNumber(string strMsg)
		{
			string strRight = GetRightOfEqual(strMsg);
			string[] split = strRight.Split('v');
			string strPartNumber = split[0];
			return strPartNumber;
		}

		/// <summary>
		/// Returns the text between the first = and the next comma, or an empty string when there
		/// is no =; e.g. Sn=123,ab gives 123, and a=b=c gives b.
		/// </summary>
		private string GetRightOfEqual(string Buff)
		{
			string strRet = "";

			string[] split = Buff.Split('=');
			if (split.Length > 1)
			{
				string[] split2 = split[1].Split(',');
				if (split2.Length > 0)
				{
					strRet = split2[0];
				}
			}

			return strRet;
		}

		public string MffOneToTwoPlot(string DataStr)
		{
			string strRet = "";

			if (DataStr.Length >= 9)
			{
				ArmEndOfXfer = true;
				// Drops the first 9 characters, so a 9-character line gives an empty payload.
				strRet = "HF92B0203;2;P,1,1;" + DataStr.Substring(9) + ";";
			}
			return strRet;
		}

		public string MffTwoToOnePlot(string DataStr)
		{
			string strRet = "";

			string[] split = DataStr.Split(';');
			if (split.Length > 3)
			{
				// Field 3, after splitting on ';', is the data; its length divided by 4 is written
				// as two hex digits, e.g. 16 characters give p00000004 followed by the data.
				int BytesPerLine = split[3].Length / 4;
				strRet = "p000000" + BytesPerLine.ToString("X2") + split[3] + "\n";
			}

			return strRet;
		}

		public string MffSetDefaults()
		{
			string strRet = "p00000002128C24B4\n";
			return strRet;
		}

		public string MffOneToTwoSettings(string DataStr)
		{
			string strRet = "";

			if (DataStr.Length >= 7)
			{
				ArmEndOfXfer = true;
				// Keeps everything from index 5 onward, although at least 7 characters are
				// required.
				strRet = "HF92B0203;1;S,1,1;" + DataStr.Substring(5) + ";";
			}

			return strRet;
		}

		public string MffTwoToOneSettings(string DataStr)
		{
			string strRet = "";

			string[] split = DataStr.Split(';');
			if (split.Length > 3)
			{
				strRet = "l0000" + split[3] + "\n";
			}

			return strRet;
		}

		public string MffOneToTwoMonitor(string DataStr)
		{
			string strRet = "";

			if (DataStr.Length >= 5)
			{
				strRet = "HF92B0205;01;" + DataStr.Substring(3) + ";00";
			}

			// An armed flag replaces the monitor data, so that one monitor line is not forwarded.
			if (ArmEndOfXfer)
			{
				ArmEndOfXfer = false;
				strRet = "HF92B0204;00";
			}

			return strRet;
		}

		public string MffOneToTwoAlertList(string DataStr)
		{
			string strRet = "";

			string strSelect2 = "";
			string strFaultDesc = "";

			if (DataStr.Length >= 10)
			{
				if (DataStr.StartsWith("YFault "))
				{
					// The two characters after "YFault " are mapped to a list number, but the
					// description still starts with the original code, e.g. YFault 12 X becomes
					// HF92B0109;1,12 X;00.
					strSelect2 = DataStr.Substring(7, 2);
					strSelect2 = MffOneAlertMsgNumber(strSelect2);
					strFaultDesc = DataStr.Substring(7);
					strRet = "HF92B0109;" + strSelect2 + "," + strFaultDesc + ";00";
				}
			}
			return strRet;
		}

		/// <summary>
		/// Maps eight known codes to 1 through 8; any other code is returned unchanged.
		/// </summary>
		private string MffOneAlertMsgNumber(string strSelect)
		{
			if (strSelect == "12")
			{
				return "1";
			}
			if (strSelect == "13")
			{
				return "2";
			}
			if (strSelect == "14")
			{
				return "3";
			}
			if (strSelect == "21")
			{
				return "4";
			}
			if (strSelect == "22")
			{
				return "5";
			}
			if (strSelect == "23")
			{
				return "6";
			}
			if (strSelect == "24")
			{
				return "7";
			}
			if (strSelect == "31")
			{
				return "8";
			}
			return strSelect;
		}

		public string MffOneToTwoAlertMsg(string DataStr)
		{
			string strRet = "";

			if (DataStr.Length >= 3)
			{
				strRet = "HF92B0206;" + DataStr.Substring(3) + ";00";
			}

			return strRet;
		}

		public string MffOneToTwoTestMsg(string DataStr)
		{
			string strRet = "";

			if (DataStr.Length >= 3)
			{
				// Only the leading character is dropped.
				strRet = "HF92B0207;1;" + DataStr.Substring(1) + ";00";
			}

			return strRet;
		}

		private string MffOneToTwoBootMsg(string str)
		{
			string strRet = "";
			// A bare T# line gets no reply; any other T line is echoed unchanged.
			switch (str)
			{
				case "T#":
					break;
				default:
					strRet = str;
					break;
			}
			return strRet;
		}

		/// <summary>
		/// Returns 0 instead of throwing when the text is not a valid byte in the given base, e.g.
		/// G1 in base 16.
		/// </summary>
		public byte ConvertToByte(string strData, int FromBase)
		{
			byte bData = 0;
			try
			{
				bData = Convert.ToByte(strData,FromBase);
			}
			catch { }

			return bData;
		}
	}
}
