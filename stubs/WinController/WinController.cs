// Stand-in for the controller runtime's WinController.Extension and WinController.Common.Network,
// which cannot be had. The runtime hands the extension an IControllerDataAccessor; the
// redundant network card switch of the host is a device, and nothing here raises its event.
using System;
using System.Collections.Generic;

namespace WinController.Extension
{
    /// <summary>
    /// Access to the controller's PAL1131 variables and memory.
    /// </summary>
    public interface IControllerDataAccessor
    {
        List<ProcDCP.Variable> GetVariableInfo(string name);

        byte[] GetData(uint address, uint size);
    }
}

namespace WinController.Common.Network
{
    public class RedNetworkChangedEventArgs : EventArgs
    {
        public bool bActiveInterface { get; set; }
        public bool ActiveNICFound { get; set; }
    }

    public class RedundantNetwork
    {
        public static RedundantNetwork Instance { get; } = new RedundantNetwork();

        public event EventHandler<RedNetworkChangedEventArgs> OnRedNetworkChanged;
    }
}
