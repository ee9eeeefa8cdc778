namespace ZendaTia
{
	public class Module
	{
		public string PartNumber = "";
		public string SerialNumber = "";
		public string SourceAddress = "";
		public string Description = "";
		public bool SubPort;
		//------------------------------
		private bool DuplicatePnSn;
		/// <summary>
		/// An application reply pins ApplicationReply at 100, and DetectNoApp stops counting once
		/// ApplicationDetected is set.
		/// </summary>
		public bool ApplicationDetected;  //will be set to true if a upgrade reply is received.
		private int ApplicationReply = 20; //default = 20

		public Module(string Pn, string Sn, string Desc, string SrcAdr, bool NoApp, bool MySub)
		{
			this.PartNumber = Pn;
			this.SerialNumber = Sn;
			this.Description = Desc;
			this.SourceAddress = SrcAdr;
			// This is the opposite of Set_NoApp: here NoApp true gives 20, while Set_NoApp(true)
			// gives 0.
			if (!NoApp) ApplicationReply = 0;
			else ApplicationReply = 20;
			this.SubPort = MySub;
			this.DuplicatePnSn = false;
		}

		public void Set_NoApp(bool NoApp)
		{//will set to 0 if NoApp is true, otherwise 20
			if (NoApp) ApplicationReply = 0;
			else ApplicationReply = 20;
		}

		public bool Get_NoApp()
		{//will return true when ApplicationReply == 0
			bool temp = false;
			if (ApplicationReply == 0) temp = true;
			return temp;
		}

		public void Application_Reply()
		{
			ApplicationDetected = true;
			ApplicationReply = 100;
		}

		public void DetectNoApp()
		{//will decrement ApplicationReply to 0 if no reply is received for APplicationReply times for this PN/SN
			// Starting from 20, twenty calls with no reply bring the count to 0, after which
			// Get_NoApp returns true.
			if ((!ApplicationDetected) && (ApplicationReply > 0)) ApplicationReply--;
		}

		public bool GetDuplicatePnSn()
		{//returns true if a duplicate PN/SN has been found
			return DuplicatePnSn;
		}

		public void SetDuplicatePnSn(bool status)
		{//Sets duplicate PN/SN status.
			DuplicatePnSn = status;
		}

		//------------------------------
		public bool isModule()
		{//return true if this module has the Subport status bit set
			return SubPort;
		}

		public void ReqGoToApp()
		{
		}

	}
}
