namespace uDTM.DataTypes
{
    /// <summary>
    /// States of the DTM state machine: offline, closed, connected to the device, online.
    /// </summary>
    public enum DTMState
    {
        FDT_ST_OPEN,
        XML_ST_OPEN,
        NEWDEVTYPE_ST_OPEN,
        FDT_ST_CLOSE,
        XML_ST_CLOSE,
        NEWDEVTYPE_ST_CLOSE,
        DEV_ST_OPEN,
        ONLINE_ST_OPEN
    }

    /// <summary>
    /// Values of DtmInfo.DtmDataState.
    /// </summary>
    public class DtmDataState
    {
        public const string AllDataLoaded = "allDataLoaded";
    }
}
