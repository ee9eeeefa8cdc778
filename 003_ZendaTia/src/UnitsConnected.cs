/*
 * Holds one connected unit's identity and status as plain public fields. Each field except
 * ApplicationReply has a get and set method, and SetAll fills most of them at once. Because the
 * fields are public, callers can also read or write them directly, bypassing the accessors.
 */
namespace ZendaTia
{
	public class UnitsConnected
	{
		public bool SubPort;
		public bool ApplicationDetected;
		/// <summary>
		/// An integer rather than a flag, stored and returned as given.
		/// </summary>
		public int ValidCkSum;
		public bool IdBlock;
		public bool AntiBrick;
		public bool EngRun;
		public string PartNumber = "";
		public string SerialNumber = "";
		public string SourceAddress = "";
		public string Description = "";
		/// <summary>
		/// Starts at 20 and has no accessor here; SetAll leaves it unchanged.
		/// </summary>
		public int ApplicationReply = 20;
		public string ComPort = "";
		public string ApplicationStatus = "";
		public bool isMod;

		public UnitsConnected()
		{
		}

		public void SetPartNumber(string PartNumber)
		{
			this.PartNumber = PartNumber;
		}

		public void SetSerialNumber(string SerialNumber)
		{
			this.SerialNumber = SerialNumber;
		}

		public void SetDescription(string Description)
		{
			this.Description = Description;
		}

		public void SetSourceAddress(string SourceAddress)
		{
			this.SourceAddress = SourceAddress;
		}

		public void SetSubPort(bool SubPort)
		{
			this.SubPort = SubPort;
		}

		public void SetApplicationDetected(bool ApplicationDetected)
		{
			this.ApplicationDetected = ApplicationDetected;
		}

		public void SetValidCheckSum(int ValidCkSum)
		{
			this.ValidCkSum = ValidCkSum;
		}

		public void SetValidIdBlock(bool IdBlock)
		{
			this.IdBlock = IdBlock;
		}

		public void SetAntiBrick(bool AntiBrick)
		{
			this.AntiBrick = AntiBrick;
		}

		public void SetEngRun(bool EngRun)
		{
			this.EngRun = EngRun;
		}

		public void SetComPort(string ComPort)
		{
			this.ComPort = ComPort;
		}

		public void SetApplicationStatus(string ApplicationStatus)
		{
			this.ApplicationStatus = ApplicationStatus;
		}

		public void SetisMod(bool isMod)
		{
			this.isMod = isMod;
		}

		public string GetPartNumber()
		{
			return PartNumber;
		}

		public string GetSerialNumber()
		{
			return SerialNumber;
		}

		public string GetDescription()
		{
			return Description;
		}

		public string GetSourceAddress()
		{
			return SourceAddress;
		}

		public bool GetSubPort()
		{
			return SubPort;
		}

		public bool GetApplicationDetected()
		{
			return ApplicationDetected;
		}

		public int GetValidCheckSum()
		{
			return ValidCkSum;
		}

		public bool GetValidIdBlock()
		{
			return IdBlock;
		}

		public bool GetAntiBrick()
		{
			return AntiBrick;
		}

		public bool GetEngRun()
		{
			return EngRun;
		}

		public string GetComPort()
		{
			return ComPort;
		}

		public string GetApplicationStatus()
		{
			return ApplicationStatus;
		}

		public bool GetisMod()
		{
			return isMod;
		}

		/// <summary>
		/// Assigns twelve of the fields through their setters. SubPort and ApplicationReply keep
		/// their earlier values, so SubPort must be set separately with SetSubPort.
		/// </summary>
		public void SetAll(string Pn,
						   string Sn,
						   string Desc,
						   string SrcAdr,
						   bool runingApp,
						   int ValidCkSum,
						   bool IdBlock,
						   bool antiB,
						   bool eng,
						   string comp,
						   string stat,
						   bool ismod)
		{

			SetPartNumber(Pn);
			SetSerialNumber(Sn);
			SetDescription(Desc);
			SetSourceAddress(SrcAdr);
			// The runingApp argument is stored in ApplicationDetected.
			SetApplicationDetected(runingApp);
			SetValidCheckSum(ValidCkSum);
			SetValidIdBlock(IdBlock);
			SetAntiBrick(antiB);
			SetEngRun(eng);
			SetComPort(comp);
			SetApplicationStatus(stat);
			SetisMod(ismod);
		}
	}
}
