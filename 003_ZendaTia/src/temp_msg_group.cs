namespace ZendaTia
{
    /// <summary>
    /// Message groups, the two hex digits at offset 5 of a product line.
    /// </summary>
    public enum temp_msg_group
    {
        MSG_DAQ = 0x05,
        MSG_BLUETOOTH = 0x0B
    }
}
