/*
 * Public unsigned value, parameter ID and number fields, zero until set.
 */
using System; 

namespace ZalleLor.DotNet.IOServer.Channels {
	public class IOPoint {
		public UInt32 Value;
		public UInt16 ParameterID;
		public UInt16 Number;

		public IOPoint() {
		}
	}
}
