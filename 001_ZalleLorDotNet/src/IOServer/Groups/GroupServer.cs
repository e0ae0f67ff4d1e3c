/*
 * Compares a channel's stored alarm and acknowledge bits with new values and reports which status
 * bits changed. For alarm bits, it adjusts the alarm and unacknowledged counters of every group
 * the channel belongs to. Groups form a 256-bit set held as 8 words of 32 bits. The helper methods
 * test, combine and set bits in that layout. The new statuses are written back only after all bits
 * are compared.
 */
using ZalleLor.DotNet.IOServer.Channels;
using ZalleLor.Global;

namespace ZalleLor.DotNet.IOServer.Groups
{
	public class GroupServer
	{
		public void ProcessGroupAlarms(ZalleLor.DotNet.IOServer.Channels.Channel io_pchChannel, ushort i_usNewAck, ushort i_usNewAlarm, byte[] o_arbChannelStatusChanged, byte[] o_arbNewChannelStatus)
		{
			CHANNELCONFIG chChannelConfig = io_pchChannel.GetConfigChannel();
			// Bit 9 set masks every checked alarm bit to "not in alarm" except bit 6. If bit 8 is
			// set in both the old and the new status, the group alarm count is not incremented,
			// and cleared alarms are not flagged as new status.
			bool bOldAlarmBit9 = (chChannelConfig.usAlarmStatus & 512) == 512;
			bool bNewAlarmBit9 = (i_usNewAlarm & 512) == 512;
			bool bBothAlarmBit8 = ((chChannelConfig.usAlarmStatus & 256) == 256) && ((i_usNewAlarm & 256) == 256);
			// Only status bits 0, 1, 5 and 6 are processed; bits 2 to 4 are skipped.
			for (uint uiStatusBit = 0; uiStatusBit < 7; uiStatusBit++)
			{
				if ((uiStatusBit != 2) && (uiStatusBit != 3) && (uiStatusBit != 4))
				{
					if (uiStatusBit == 6)
					{
						bOldAlarmBit9 = false;
						bNewAlarmBit9 = false;
					}
					// For example, bit 5 gives mask 32.
					ushort usBitMask = (ushort)(1 << (int)uiStatusBit);
					bool bOldAlarm = (((chChannelConfig.usAlarmStatus & usBitMask) == usBitMask) && (!bOldAlarmBit9));
					bool bNewAlarm = (((i_usNewAlarm & usBitMask) == usBitMask) && (!bNewAlarmBit9));
					bool bOldAck = (chChannelConfig.usAckStatus & usBitMask) == usBitMask;
					bool bNewAck = (i_usNewAck & usBitMask) == usBitMask;
					if ((bOldAlarm != bNewAlarm) || (bOldAck != bNewAck))
					{
						o_arbChannelStatusChanged[uiStatusBit] = 1;
					}
					// Non-alarm bits touch no group counters and are flagged in the new-status
					// array only when their alarm state flips.
					if (io_pchChannel.IsAlarmChannel(uiStatusBit))
					{
						if ((bOldAck != bNewAck) || (bOldAlarm != bNewAlarm))
						{
							for (uint uiGroupQuad = 0; uiGroupQuad < 8; uiGroupQuad++)
							{
								if (this.IsGroupQuadSet(uiGroupQuad, ref chChannelConfig.giGroups))
								{
									for (uint uiQuadBit = 0; uiQuadBit < 32; uiQuadBit++)
									{
										if (this.IsGroupQuadBitSet(uiGroupQuad, uiQuadBit, ref chChannelConfig.giGroups))
										{
											// Group number is word index times 32 plus bit index,
											// so word 2, bit 5 is group 69.
											ALARM_COUNT_RECORD acrGroupCount = IOServerApp.Instance.m_pAlarmServer.m_aagAlarmGroup.aragAlarmGroup[uiGroupQuad * 32 + uiQuadBit];
											// Counter decrements are guarded so counts never go
											// below zero.
											if (bOldAck)
											{
												if (bOldAlarm)
												{
													// An acknowledged active alarm that loses its
													// acknowledge leaves the alarm count and joins the
													// unacknowledged count.
													if (!bNewAck)
													{
														if (acrGroupCount.uiNrOfAlarms > 0)
														{
															acrGroupCount.uiNrOfAlarms--;
														}
														acrGroupCount.uiNrOfUnAckedAlarms++;
														o_arbNewChannelStatus[uiStatusBit] = 1;
													}
													else if (!bNewAlarm)
													{
														if (acrGroupCount.uiNrOfAlarms > 0)
														{
															acrGroupCount.uiNrOfAlarms--;
														}
														if ((!bBothAlarmBit8 && !bNewAlarmBit9))
														{
															o_arbNewChannelStatus[uiStatusBit] = 1;
														}
													}
												}
												else if (!bNewAck)
												{
													acrGroupCount.uiNrOfUnAckedAlarms++;
													o_arbNewChannelStatus[uiStatusBit] = 1;
												}
												else if (bNewAlarm)
												{
													acrGroupCount.uiNrOfAlarms++;
												}
											}
											else if (bOldAlarm)
											{
												if (bNewAck)
												{
													if (bNewAlarm)
													{
														if (!bBothAlarmBit8)
														{
															acrGroupCount.uiNrOfAlarms++;
														}
														if (acrGroupCount.uiNrOfUnAckedAlarms > 0)
														{
															acrGroupCount.uiNrOfUnAckedAlarms--;
														}
													}
													else
													{
														if (acrGroupCount.uiNrOfUnAckedAlarms > 0)
														{
															acrGroupCount.uiNrOfUnAckedAlarms--;
														}
														if ((!bBothAlarmBit8 && !bNewAlarmBit9))
														{
															o_arbNewChannelStatus[uiStatusBit] = 1;
														}
													}
												}
											}
											else if (bNewAck)
											{
												if (bNewAlarm)
												{
													if (!bBothAlarmBit8)
													{
														acrGroupCount.uiNrOfAlarms++;
													}
													if (acrGroupCount.uiNrOfUnAckedAlarms > 0)
													{
														acrGroupCount.uiNrOfUnAckedAlarms--;
													}
												}
												else
												{
													if (acrGroupCount.uiNrOfUnAckedAlarms > 0)
													{
														acrGroupCount.uiNrOfUnAckedAlarms--;
													}
													if ((!bBothAlarmBit8 && !bNewAlarmBit9))
													{
														o_arbNewChannelStatus[uiStatusBit] = 1;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else if (bNewAlarm != bOldAlarm)
					{
						o_arbNewChannelStatus[uiStatusBit] = 1;
					}
				}
			}
			// Written last because every comparison above reads the old values from the same
			// config.
			chChannelConfig.usAckStatus = i_usNewAck;
			chChannelConfig.usAlarmStatus = i_usNewAlarm;
		}

		/// <summary>
		/// Returns true as soon as any of the 8 words shares a set bit, and false if no group is
		/// shared.
		/// </summary>
		public static bool IsAnyGroupInBothRequests(ref GROUPS_INUSE i_pgiGroups1, ref GROUPS_INUSE i_pgiGroups2)
		{
			for (int iGroupQuad = 0; iGroupQuad < 8; iGroupQuad++)
			{
				if ((i_pgiGroups1.argiGroups[iGroupQuad] & i_pgiGroups2.argiGroups[iGroupQuad]) > 0)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsGroupQuadBitSet(uint i_uiGroupQuad, uint i_uiQuadBit, ref GROUPS_INUSE i_pgiGroups)
		{
			// The index arguments are not range-checked here; callers in this class pass words 0
			// to 7 and bits 0 to 31.
			return (i_pgiGroups.argiGroups[i_uiGroupQuad] & (1U << (int)i_uiQuadBit)) != 0;
		}

		public bool IsGroupQuadSet(uint i_uiGroupQuad, ref GROUPS_INUSE i_pgiGroups)
		{
			return i_pgiGroups.argiGroups[i_uiGroupQuad] != 0;
		}

		/// <summary>
		/// Group 70 sets bit 6 of word 2. Numbers outside 0 to 255 are ignored without error.
		/// </summary>
		public static void SetGroupActive(int i_iGroupNr, ref GROUPS_INUSE io_pgiGroups)
		{
			if (i_iGroupNr >= 0 && i_iGroupNr < 256)
				io_pgiGroups.argiGroups[i_iGroupNr / 32] |= 1U << i_iGroupNr % 32;
		}
	}
}
