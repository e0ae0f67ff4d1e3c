using ZalleLor.Global;

namespace ZalleLor.DotNet.Services
{
    /// <summary>
    /// Interface for ICE
    /// </summary>
    public interface IICEService
    {
        /// <summary>
        /// Initialize ICE
        /// </summary>
        /// <param name="iceAddress">Address </param>
        /// <param name="ioServer">IIOServerApp instance</param>
        void IceInitialize(MGAddress iceAddress, IOServer.IIOServerApp ioServer);
    }
}
