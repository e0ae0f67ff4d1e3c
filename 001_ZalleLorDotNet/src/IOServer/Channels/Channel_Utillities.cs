using ZalleLor.DotNet.IOServer.Global;

namespace ZalleLor.DotNet.IOServer.Channels
{
}
