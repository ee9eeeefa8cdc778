namespace ZendaTia
{
	/// <summary>
	/// One serial port as Windows lists it: its COM name and the PnP device id it belongs to.
	/// </summary>
	public class VidPort
	{
		public string PortName;
		public string VidName;

		public VidPort(string MyPortName, string MyVidName)
		{
			PortName = MyPortName;
			VidName = MyVidName;
		}
	}
}
