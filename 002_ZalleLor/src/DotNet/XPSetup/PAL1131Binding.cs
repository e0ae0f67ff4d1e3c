using System;
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
	public class PAL1131Binding
		{
		public int LinkNumber { get; set; }
		public int XProcessorNumber { get; set; }
		public int NumberInList { get; set; }
		public int Channel { get; set; }
		public int ChannelItemType { get; set; }
		public BindingDirection Direction { get; set; }
		public string VariableName { get; set; }
		public int VariableNr { get; set; }
		public VariableType VariableType { get; set; }
		public bool UsedIn1131 { get; set; }
		public int RangeFrom { get; set; }
		public int RangeTo { get; set; }
		public bool FromExtProc { get; set; }
		
		/// <summary>
		/// Returns true if the variable name contains an array index
		/// </summary>
        [NoDbField]
        public bool IsArray { get { return VariableName.Contains("["); } }
		/// <summary>
		/// Returns ex: "XP01.PST_IN.0.State"
		/// </summary>
        [NoDbField]
        public string VariableFullName { get { return string.Format("XP{0:00}.{1}", XProcessorNumber, VariableShortName); } }
		/// <summary>
		/// Returns VariableName without array index (ex: "PST_IN.0.State")
		/// </summary>
        [NoDbField]
        public string VariableShortName { 
			get 
				{
				if (IsArray)
					return VariableName.Substring(0, VariableName.IndexOf('['));
				else
					return VariableName;
				}
			}

		/// <summary>
		/// Returns offset to binary data address
		/// </summary>
		public uint GetAddressOffset()
			{
			if (IsArray)
				{
				// Count offset from array index
				var match = System.Text.RegularExpressions.Regex.Match(VariableName, @"\[(\d+)");

				if (match.Groups.Count == 2)
					{
					return ((uint.Parse(match.Groups[1].Value) - 1) * GetSizeOfVariable());
					}
				}
			return 0;
			}

		/// <summary>
		/// Returns the size of the variable in the PAL1131 module code
		/// </summary>
		public uint GetSizeOfVariable()
			{
			switch (VariableType)
				{
				case VariableType.VT_BOOL:
				case VariableType.VT_UI1:
				case VariableType.VT_I1:
					return 1;
				case VariableType.VT_UI2:
				case VariableType.VT_I2:
					return 2;
				case VariableType.VT_I4:
				case VariableType.VT_UI4:
				case VariableType.VT_FENNOZA_FINT:
				case VariableType.VT_R4:
					return 4;
				default:
					return 1;
				}
			}

		/// <summary>
		/// Converts a byte array to an integer or float value based on variable type
		/// </summary>
		public float GetValueFromBytes(byte[] data)
			{
			float value = 0;

			switch (VariableType)
				{
				// Bits, Bytes, UInt16, Int32
				case VariableType.VT_BOOL:
					{
					value = data[0];
					break;
					}
				case VariableType.VT_I1:
					{
					value = (sbyte)data[0];
					break;
					}
				case VariableType.VT_UI1:
					{
					value = data[0];
					break;
					}
				case VariableType.VT_I2:
					{
					value = BitConverter.ToInt16(data, 0);
					break;
					}
				case VariableType.VT_UI2:
					{
				    value = BitConverter.ToUInt16(data, 0);
					break;
					}
				case VariableType.VT_I4:
					{
					value = BitConverter.ToInt32(data, 0);
					break;
					}
				case VariableType.VT_R4:
					{
					value = BitConverter.ToSingle(data, 0);
					break;
					}
				case VariableType.VT_UI4:
					{
					value = BitConverter.ToUInt32(data, 0);
					break;
					}
				case VariableType.VT_FENNOZA_FINT:
					{
					value = ((float)BitConverter.ToInt32(data, 0)) / 1000;
					break;
					}
				}

			return value;
			}
		}
}
