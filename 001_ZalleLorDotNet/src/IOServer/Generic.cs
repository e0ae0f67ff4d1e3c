using System;

namespace ZalleLor.DotNet.IOServer
{
	/// <summary>
	/// Timer helpers based on a 32-bit millisecond counter that may wrap around.
	/// </summary>
	public static class Generic
	{
		/// <summary>
		/// Gets the time elapsed
		/// </summary>
		/// <param name="i_dwPrevTime">Previous time</param>
		/// <param name="i_dwNewTime">New time</param>
		/// <returns>Elapsed time in milliseconds</returns>
		public static uint GetTimeElapsed(uint i_dwPrevTime, uint i_dwNewTime)
		{
			if (i_dwPrevTime > i_dwNewTime)
			{
				// On wrap the counter passes 0 too. Example: prev 4294967290, new 5 gives
				// 4294967295 - 4294967290 + 5 + 1 = 11.
				return (uint.MaxValue - i_dwPrevTime + i_dwNewTime + 1);
			}
			else
			{
				return (i_dwNewTime - i_dwPrevTime);
			}
		}

		/// <summary>
		/// Gets the tick count.
		/// </summary>
		/// <returns></returns>
		public static uint GetTickCount()
		{
			var startOfTimeUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Milliseconds since 1970 are truncated to 32 bits, so the counter wraps about every
			// 49.7 days.
			return (UInt32)(UInt64)(DateTime.UtcNow - startOfTimeUTC).TotalMilliseconds;
		}

        /// <summary>
        /// Determines whether [is timer in sec elapsed] [the specified io pdw timer].
        /// </summary>
        /// <param name="io_pdwTimer">The io pdw timer.</param>
        /// <param name="i_dwTimerLengthInSec">The i_dw timer length in sec.</param>
        /// <returns>
        ///   <c>true</c> if [is timer in sec elapsed] [the specified io pdw timer]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTimerInSecElapsed(ref uint io_pdwTimer, uint i_dwTimerLengthInSec)
		{
			return (IsTimerInSecElapsed(ref io_pdwTimer, GetTickCount(), i_dwTimerLengthInSec));
		}

		/// <summary>
		/// Determines whether [is timer in sec elapsed] [the specified io pdw timer].
		/// </summary>
		/// <param name="io_pdwTimer">The io pdw timer.</param>
		/// <param name="i_dwCurrentTime">The i_dw current time.</param>
		/// <param name="i_dwTimerLengthInSec">The i_dw timer length in sec.</param>
		/// <returns>
		///   <c>true</c> if [is timer in sec elapsed] [the specified io pdw timer]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTimerInSecElapsed(ref uint io_pdwTimer, uint i_dwCurrentTime, uint i_dwTimerLengthInSec)
		{
			uint uiTimeElapsed = GetTimeElapsed(io_pdwTimer, i_dwCurrentTime);
			// The length in seconds times 1000 is computed in uint, so lengths above about 4294967
			// seconds overflow.
			if (uiTimeElapsed >= i_dwTimerLengthInSec * 1000)
			{
				// Once five or more periods are late the timer jumps to now instead of catching
				// up, which stops a burst of elapsed results.
				if (uiTimeElapsed >= i_dwTimerLengthInSec * 1000 * 5)
				{
					io_pdwTimer = i_dwCurrentTime;
				}
				else
				{
					// Advancing by exactly one period keeps the timer on its schedule, so small
					// delays do not add up over time.
					io_pdwTimer += i_dwTimerLengthInSec * 1000;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the milliseconds timer elapsed.
		/// </summary>
		/// <param name="io_pdwTimer">The io_pdw timer.</param>
		/// <param name="i_dwCurrentTime">The i_dw current time.</param>
		/// <param name="i_dwTimerLengthInmSec">The i_dw timer length in m sec.</param>
		/// <returns>
		///   <c>true</c> if [is timer i n m sec elapsed] [the specified io_pdw timer]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTimerInmSecElapsed(ref uint io_pdwTimer, uint i_dwCurrentTime, uint i_dwTimerLengthInmSec)
		{
			uint uiTimeElapsed = GetTimeElapsed(io_pdwTimer, i_dwCurrentTime);
			if (uiTimeElapsed >= i_dwTimerLengthInmSec)
			{
				// The same catch-up rule as the seconds version: when five or more periods are
				// missed, the timer resynchronizes to the current time.
				if (uiTimeElapsed >= i_dwTimerLengthInmSec * 5)
				{
					io_pdwTimer = i_dwCurrentTime;
				}
				else
				{
					io_pdwTimer += i_dwTimerLengthInmSec;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the milliseconds timer elapsed.
		/// </summary>
		/// <param name="io_pdwTimer">The io_pdw timer.</param>
		/// <param name="i_dwTimerLengthInmSec">The i_dw timer length in m sec.</param>
		/// <returns>
		///   <c>true</c> if [is timer i n m sec elapsed] [the specified io_pdw timer]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTimerInmSecElapsed(ref uint io_pdwTimer, uint i_dwTimerLengthInmSec)
		{
			return IsTimerInmSecElapsed(ref io_pdwTimer, GetTickCount(), i_dwTimerLengthInmSec);
		}
	}
}
