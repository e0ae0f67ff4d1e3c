/*
 * Decodes primitive values from the front of a byte list and encodes them back to byte arrays, and
 * also reads and writes bit fields in a 32-bit word. Each reader removes the bytes it returns from
 * the caller's list, so successive calls walk a record field by field and must follow its layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalleLor.Global
{
	public class FennozaConverter
	{
		/// <summary>
		/// Only 0 and 1 are accepted; any other value throws, after the byte has already been
		/// removed.
		/// </summary>
		public static Boolean ToBoolean(List<Byte> buffer)
		{
			switch (ToByte(buffer))
			{
				case 0:
					return false;
				case 1:
					return true;
				default:
					throw new Exception("Parse failure");
			}
		}

		/// <summary>
		/// On an empty list nothing is removed and result[0] throws IndexOutOfRangeException.
		/// </summary>
		public static Byte ToByte(List<Byte> buffer)
		{
			var result = buffer.Take(1).ToArray();
			buffer.RemoveRange(0, result.Length);
			return result[0];
		}


		/// <summary>
		/// length must not exceed the list count, or RemoveRange(0, length) throws
		/// ArgumentException.
		/// </summary>
		public static Byte[] ToByteArray(List<Byte> buffer, Int32 length)
		{
			var result = buffer.Take(length).ToArray();
			buffer.RemoveRange(0, length);
			return result;
		}


		/// <summary>
		/// isBigEndian reverses the bytes before BitConverter, which reads in host order. On a
		/// little-endian host, bytes 01 02 give 513, or 258 when big-endian. With fewer than two
		/// bytes left, those bytes are still removed and BitConverter throws.
		/// </summary>
		public static Int16 ToInt16(List<Byte> buffer, Boolean isBigEndian = false)
		{
			var result = buffer.Take(2).ToArray();
			buffer.RemoveRange(0, result.Length);
			return BitConverter.ToInt16(isBigEndian ? result.Reverse().ToArray() : result, 0);
		}

		public static UInt16 ToUInt16(List<Byte> buffer, Boolean isBigEndian = false)
		{
			var result = buffer.Take(2).ToArray();
			buffer.RemoveRange(0, result.Length);
			return BitConverter.ToUInt16(isBigEndian ? result.Reverse().ToArray() : result, 0);
		}

		public static Int32 ToInt32(List<Byte> buffer, Boolean isBigEndian = false)
		{
			var result = buffer.Take(4).ToArray();
			buffer.RemoveRange(0, result.Length);
			return BitConverter.ToInt32(isBigEndian ? result.Reverse().ToArray() : result, 0);
		}

		public static UInt32 ToUInt32(List<Byte> buffer, Boolean isBigEndian = false)
		{
			var result = buffer.Take(4).ToArray();
			buffer.RemoveRange(0, result.Length);
			return BitConverter.ToUInt32(isBigEndian ? result.Reverse().ToArray() : result, 0);
		}

		public static Single ToSingle(List<Byte> buffer, Boolean isBigEndian = false)
		{
			var result = buffer.Take(4).ToArray();
			buffer.RemoveRange(0, result.Length);
			return BitConverter.ToSingle(isBigEndian ? result.Reverse().ToArray() : result, 0);
		}

		#region To Byte Arrays

		public static Byte[] ToBytes(Boolean value) => new[] { (Byte)(value ? 1 : 0) };
		public static Byte[] ToBytes(Byte value) => new[] { value };
		/// <summary>
		/// Inverse of the readers: passing the same isBigEndian value reproduces the bytes that
		/// were read.
		/// </summary>
		public static Byte[] ToBytes(Int16 value, Boolean isBigEndian = false) => isBigEndian ? BitConverter.GetBytes(value).Reverse().ToArray() : BitConverter.GetBytes(value);
		public static Byte[] ToBytes(UInt16 value, Boolean isBigEndian = false) => isBigEndian ? BitConverter.GetBytes(value).Reverse().ToArray() : BitConverter.GetBytes(value);
		public static Byte[] ToBytes(Int32 value, Boolean isBigEndian = false) => isBigEndian ? BitConverter.GetBytes(value).Reverse().ToArray() : BitConverter.GetBytes(value);
		public static Byte[] ToBytes(UInt32 value, Boolean isBigEndian = false) => isBigEndian ? BitConverter.GetBytes(value).Reverse().ToArray() : BitConverter.GetBytes(value);
		public static Byte[] ToBytes(Single value, Boolean isBigEndian = false) => isBigEndian ? BitConverter.GetBytes(value).Reverse().ToArray() : BitConverter.GetBytes(value);

		#endregion

		/// <summary>
		/// Subtraction binds tighter than shift, so mask = ((1 &lt;&lt; size) - 1) &lt;&lt; pos.
		/// Example with pos 4 and size 3: mask is 0x70, and word 0xFF with value 2 gives 0x8F |
		/// 0x20 = 0xAF; bits of value above size are cut off by the mask.
		/// </summary>
		public static UInt32 SetBits(UInt32 word, UInt32 value, Int32 pos, Int32 size)
		{
			var mask = (UInt32)((1 << size) - 1 << pos);
			word &= ~mask;
			word |= (value << pos) & mask;

			return word;
		}

		/// <summary>
		/// Uses the same mask as SetBits, so ReadBits(0xAF, 4, 3) returns 2.
		/// </summary>
		public static UInt32 ReadBits(UInt32 word, Int32 pos, Int32 size)
		{
			var mask = (UInt32)((1 << size) - 1 << pos);
			return (word & mask) >> pos;
		}
	}
}
