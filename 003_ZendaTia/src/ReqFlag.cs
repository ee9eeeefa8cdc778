namespace ZendaTia
{
    /// <summary>
    /// The requests a product window sends; BuildReq (ProductForm.Layout.cs) turns each into its message.
    /// </summary>
    public enum ReqFlag
    {
        REQ_MFF_ID,
        REQ_MFF_FULL,
        REQ_DATA_FROM_TARGET,
        REQ_MONITOR,
        REQ_CLEAR_HISTORY,
        REQ_APPLICATION_ID,
        REQ_MODULE_LIST,
        REQ_DAQ_DIR_SIZE,
        REQ_DAQ_FILE_NAMES,
        REQ_DAQ_XFER_CANCEL,
        REQ_DAQ_ERASE_ALL,
        REQ_BOOT_PN_SN,
        REQ_BOOT_EXIT
    }
}
