/*
 * Three processor states, with Unknow as the default value zero.
 */
namespace ZalleLor.DotNet.Core
{
	public enum ProcessorState
	{
		Unknow,
		Active,
		InActive
	}
}
