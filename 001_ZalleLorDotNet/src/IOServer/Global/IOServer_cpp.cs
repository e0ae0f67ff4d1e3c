/*
 * Converts doubles to int by rounding half away from zero, optionally after scaling by a power of
 * ten, and clamps results that fall outside the Int32 range.
 */
namespace ZalleLor.DotNet.IOServer.Global
{
	public static class IOServer_cpp
	{
		public const int LONG_MAX = 2147483647;
		public const int LONG_MIN = -2147483648;

		/// <summary>
		/// Index 0 rounds without scaling, 2 scales by 100 and 3 by 1000, and any other index, 1
		/// included, scales by 10. For example, 1.234 with index 2 becomes 123.4 and then 123.
		/// </summary>
		public static int Round_Value_MplBy_N(double i_dblValue, uint i_uiMplIndex)
		{
			switch (i_uiMplIndex)
			{
			case 0:
				return Round_Value(i_dblValue);
			case 2:
				i_dblValue *= 100.0;
				break;
			case 3:
				i_dblValue *= 1000.0;
				break;
			default:
				i_dblValue *= 10.0;
				break;
			}
			return RoundValueAndCheckLimits(i_dblValue);
		}

		/// <summary>
		/// Adding or subtracting 0.5 and then truncating rounds halves away from zero: 2.5 gives
		/// 3.0 and then 3, and -2.5 gives -3.0 and then -3. The clamp is tested after the shift, so
		/// 2147483647.6 returns LONG_MAX instead of overflowing the cast.
		/// </summary>
		public static int RoundValueAndCheckLimits(double i_dblValue)
		{
			if (i_dblValue >= 0.0)
			{
				i_dblValue += 0.5;
				if (i_dblValue > 2147483647.0)
				{
					return 2147483647;
				}
			}
			else
			{
				i_dblValue -= 0.5;
				if (i_dblValue < -2147483648.0)
				{
					return -2147483648;
				}
			}
			return (int)i_dblValue;
		}

		public static int Round_Value(double i_dblValue)
		{
			return IOServer_cpp.RoundValueAndCheckLimits(i_dblValue);
		}
	}
}
