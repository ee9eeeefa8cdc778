namespace ZendaTia
{
    /// <summary>
    /// Codes of the DAQ group (05) replies, the two hex digits at offset 7 of a product line.
    /// </summary>
    public enum daq_msg_code
    {
        DAQ_END_DIRECTORY = 0x0B,
        DAQ_REQ_FILE_XFER = 0x0C,
        DAQ_FILE_XFER = 0x0D,
        DAQ_FILE_DONE = 0x0E,
        DAQ_FILE_ERROR = 0x0F,
        DAQ_FILE_DELETE = 0x11,
        DAQ_DIR_SIZE = 0x12,
        DAQ_FILE_NAMES = 0x13
    }
}
