// Stands in for the outside library's device commands used by a firmware update (protocol:
// DESIGN.md). Each runs over the connection it is given.
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.SLICE
{
    public class QueryInFirmwareUpdateMode
    {
        private readonly ICommunication _com;

        public QueryInFirmwareUpdateMode(ICommunication com)
        {
            _com = com;
        }

        public bool InUpdateMode { get; private set; }

        public void SyncExecute()
        {
            InUpdateMode = ((EthernetSlice)_com).Request("QUERY_UPDATE_MODE") == "1";
        }
    }

    public class SwitchToFirmwareUpdateMode
    {
        private readonly ICommunication _com;

        public SwitchToFirmwareUpdateMode(ICommunication com)
        {
            _com = com;
        }

        public void SyncExecute()
        {
            ((EthernetSlice)_com).Request("SWITCH_UPDATE_MODE");
        }
    }

    public class Reboot
    {
        private readonly ICommunication _com;

        public Reboot(ICommunication com)
        {
            _com = com;
        }

        public void SyncExecute()
        {
            ((EthernetSlice)_com).Request("REBOOT");
        }
    }
}
