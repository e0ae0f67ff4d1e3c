using System.Collections.Generic;

namespace ZalleLor.Global
{
	#region Classes: StringUtilities

	public static class StringUtilities
	{
		#region ParseNextComma

		public static string ParseNextComma(ref string io_strSource)
		{
			var strFields = io_strSource.Split(',');

			if (strFields.Length > 0)
			{
				io_strSource = io_strSource.Remove(0, System.Math.Min(io_strSource.Length, strFields[0].Length + 1));
			}
			else
			{
				io_strSource = string.Empty;
			}

			if (strFields.Length > 0)
			{
				return strFields[0];
			}
			else
			{
				return string.Empty;
			}
		}

		#endregion

		#region ParseNextAlpha

		public static string ParseNextAlpha(ref string io_strSource)
		{
			var strFields = io_strSource.Split('@');

			if (strFields.Length > 0)
			{
				io_strSource = io_strSource.Remove(0, System.Math.Min(io_strSource.Length, strFields[0].Length + 1));
			}
			else
			{
				io_strSource = string.Empty;
			}

			if (strFields.Length > 0)
			{
				return strFields[0];
			}
			else
			{
				return string.Empty;
			}
		}

		#endregion

		#region ParseNextUserItem

		public static string ParseNextUserItem(ref string io_strSource, ref string i_strUserItem)
		{
			var strFields = io_strSource.Split(new[] { i_strUserItem }, System.StringSplitOptions.None);

			if (strFields.Length > 0)
			{
				io_strSource = io_strSource.Remove(0, System.Math.Min(io_strSource.Length, strFields[0].Length + i_strUserItem.Length));
			}
			else
			{
				io_strSource = string.Empty;
			}

			if (strFields.Length > 0)
			{
				return strFields[0];
			}
			else
			{
				return string.Empty;
			}
		}

		#endregion
	}

	#endregion

	#region Enums: ENUM_CHANNEL_TYPES

	public enum ENUM_CHANNEL_TYPES
	{
		// channel types that will be read/set from/in the DB
		CHAN_NONE = 255,
		CHAN_DIGITALIN = 0,
		CHAN_ANALOGIN = 1,
		CHAN_ANALOGOUT = 2,
		CHAN_DIGITALOUT = 3,
		CHAN_PULSEIN = 4,
		CHAN_AVERAGE = 5,
		CHAN_AFASSENSOR = 6,
		CHAN_PWMOUT = 7,
		CHAN_DIAGNOSTIC = 9,
		// PAL type of an analog output in mA, handled as an analog output
		IUC_MA = 8,
	}

	#endregion

	#region Enums: ENUM_ITEM_TYPE

	public enum ENUM_ITEM_TYPE
	{
		ITEM_ALL, // = 0
		ITEM_CHANNEL,
		ITEM_CONVTABLE,
		ITEM_POOLLIST,
		ITEM_PLUGIN_ON_XPROC,
		ITEM_STATUS_TEXT,
		ITEM_UNIT,
		ITEM_RXPLIST,
		ITEM_1131PLIST,
		ITEM_1131RFILE,
		ITEM_1131GRAPH,
		ITEM_INIT
	};

	#endregion

	#region Structs: POOL_LIST_RECORD

	// THIS IS COPIED FROM THE CHANNEL_UNION IS BECAUSE SOME CPP_CODE(CBLOBDATA) NEEDS THIS TYPE
	public struct POOL_LIST_RECORD
	{
		public CHANNEL_UNION cuChannel;
		public _OPTION uOption;

		public struct _OPTION
		{
			// this struct would typically work in combination with XML serialization, so 
			// we need to provide a little help for this scenario to work.
			public byte cBiasValue
			{
				get { return this.nActType; }
				set { this.nActType = value; }
			}
			public byte nActType;
		}
	}
	#endregion
}
