/*
 * Turns an analog input into an engineering value and derives its limit, inhibit and sensor-fail
 * status bits and its acknowledge bits. ProcessVirtualChannel drives each pass:
 * GetOtherChannelValue fills the input value and input alarm status,
 * GetChannelValueInEngineeringUnits applies the optional linear formula and clamps,
 * IsChannelInHibited and IsChannelInSensorFail decide bits 0x200 and 0x40, and GetChannelLimit
 * supplies the low four limit bits. Three tick-count timers (alarm delay, after-inhibit delay and
 * sensor-fail detection) share the data server's process-channel handler. Whichever timer starts
 * registers the channel, and ProcessVirtualChannel removes it once all three are zero.
 * SetConfigChannel loads the setup, the formula factors and the dead band, and runs a first forced
 * pass for retain channels.
 */
namespace ZalleLor.DotNet.IOServer.Channels
{
    using ZalleLor.DotNet.IOServer.Boards;
    using ZalleLor.DotNet.IOServer.Global;
    using ZalleLor.DotNet.IOServer.XProcessors;
    using ZalleLor.Global;
    using Libs.PraxisLogger;
    using System;
    using System.Diagnostics;
    using XPSetup;

    /// <summary>
    /// Adds to Channel the three delay timers, the formula factors, the dead band and the linked
    /// inhibit and sensor-fail channel numbers that analog processing needs.
    /// </summary>
    public class ChannelAnalogIn : Channel
    {
        /// <summary>
        /// Starts with every timer idle (zero) and no linked channels. It also sets status bit
        /// 0x100, the same bit ProcessVirtualChannel writes for a channel that is not active and
        /// set up and clears on every active pass.
        /// </summary>
        public ChannelAnalogIn()
        {
            this.m_structChConfig.nChannelType = (byte)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN;
            this.m_uiInHibChannelNr = 0;
            this.m_uiSensFailChannelNr = 0;
            this.m_dwTimeToAlarm = 0;
            this.m_dwInHibitionTimer = 0;
            this.m_dwSensorFailDetTimer = 0;
            this.m_dblFormulaAValue = 0.0;
            this.m_dblFormulaBValue = 0.0;
            this.m_dblDeadBand = 0.0;
            this.m_pDisplayFlags = new ChannelUtillities();
            this.m_structChConfig.usAlarmStatus = 0x400;
            this.m_structChConfig.cvrChannelValue.usStatus = 0x100;
        }

        /// <summary>
        /// After the base class changes the acknowledge bits, listeners are notified so they see
        /// the new acknowledge state without waiting for the next processing pass.
        /// </summary>
        public override void AcknowledgeChannel(uint i_uiAckIn)
        {
            base.AcknowledgeChannel(i_uiAckIn);
            this.OnPropertiesChanged();
        }

        /// <summary>
        /// The delay item goes through Round_Value_MplBy_N with 3, and the result is treated as
        /// milliseconds by IsTimerInmSecElapsed. A channel whose delay is set in minutes multiplies
        /// it by 60, so a result of 2000 becomes 120000. Zero means no delay, and the three timer
        /// users then act at once.
        /// </summary>
        public uint GetAlarmDelay()
        {
            uint uiAlarmDelay = (uint)IOServer_cpp.Round_Value_MplBy_N(base.GetValueFromItem(ref base.m_structChConfig.csConfig.ivAlarmDelay), 3);
            if ((uiAlarmDelay != 0) && this.IsChannelDelayInMinutes())
            {
                uiAlarmDelay *= 60;
            }
            return uiAlarmDelay;
        }

        /// <summary>
        /// Returns the virtual channel items, which hold the input value and the input alarm
        /// status, as a plain object.
        /// </summary>
        public override object GetChannelItems()
        {
            return base.m_structVirtualChannelItems;
        }

        /// <summary>
        /// Returns the new low four limit bits; the caller writes them into the status. The limit
        /// mode nSortLimits picks the rule. Mode 0 has no limits, mode 6 takes bits from the input
        /// alarm status, and modes 1 to 5 compare the value with the low and high limits. State 2
        /// comes from reaching a lower limit and state 4 from reaching an upper one, while 3 and 12
        /// add bit 1 or bit 8 for a second limit. Rising states can wait for the alarm delay, and
        /// falling states use the dead band as hysteresis.
        /// </summary>
        public uint GetChannelLimit(ref double i_dblInputValue) {
            uint uiNewLimitState;
            // The previous limit state is the low nibble of the stored status. Every branch
            // compares against it, and several branches keep it unchanged.
            uint uiOldLimitState = base.m_structChConfig.cvrChannelValue.usStatus & 15u;
            // With no limit mode, any pending alarm delay is dropped and the state is zero, so
            // limit bits clear on the next pass.
            if (base.m_structChConfig.csConfig.nSortLimits == 0) {
                this.m_dwTimeToAlarm = 0;
                return 0;
            }
            if (base.m_structChConfig.csConfig.nSortLimits == 6) {
                // Mode 6 uses only bits 2 and 4 of the input alarm status. For a from-channel
                // point type these come from the other channel through GetOtherChannelValue, so
                // the limits mirror that channel. An unchanged nonzero state leaves the timer as
                // it is.
                uiNewLimitState = base.m_structVirtualChannelItems.usVCAlarmStatusIn & 6u;
                if (uiNewLimitState == 0) {
                    this.m_dwTimeToAlarm = 0;
                } else if (uiOldLimitState != uiNewLimitState) {
                    // In mode 6, every change to a nonzero state waits for the delay, including a
                    // drop from 6 to 2. While the delay runs, the old state is returned through
                    // the assignment at the end of this branch.
                    bool bAlarmDelayElapsed = false;
                    uint uiAlarmDelay = this.GetAlarmDelay();
                    if (uiAlarmDelay != 0) {
                        if (this.m_dwTimeToAlarm == 0) {
                            // The first pass of a delay stores the start tick and registers the
                            // channel with the process-channel handler. ProcessVirtualChannel
                            // removes it only when all three timers are zero again.
                            this.m_dwTimeToAlarm = Generic.GetTickCount();
                            theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (Generic.IsTimerInmSecElapsed(ref this.m_dwTimeToAlarm, uiAlarmDelay)) {
                            this.m_dwTimeToAlarm = 0;
                            bAlarmDelayElapsed = true;
                        }
                    } else {
                        bAlarmDelayElapsed = true;
                    }
                    if (bAlarmDelayElapsed) {
                        this.m_dwTimeToAlarm = 0;
                        // Acknowledge bits are cleared only for bits that are new against the old
                        // state and not already in the status, and only when the channel
                        // unacknowledges on activation and is not inhibited. ANDing with (~new |
                        // old) clears exactly the newly set bits: from old 2 to new 6, only ack
                        // bit 4 clears.
                        if (this.IsChannelToBeUnAckedWhenAlarmBecomesActive() && !this.IsChannelStatusInhibitActive() && ((uiNewLimitState & ~uiOldLimitState) & ~base.m_structChConfig.cvrChannelValue.usStatus) != 0) {
                            base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & ((ushort) (~uiNewLimitState | uiOldLimitState)));
                        }
                    } else {
                        uiNewLimitState = uiOldLimitState;
                    }
                }
            } else {
                double dblLimitHighDeadBand;
                double dblLimitLowDeadBand;
                // Both dead-band thresholds start equal to the limits. A mode not listed in the
                // switch below keeps them that way and so has no hysteresis.
                double dblLimitLow = dblLimitLowDeadBand = this.GetValueFromItemI(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitLow);
                double dblLimitHigh = dblLimitHighDeadBand = this.GetValueFromItemI(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitHig);
                // The default result is the old state, so paths that set nothing keep the limit
                // bits as they were.
                uiNewLimitState = uiOldLimitState;
                // The dead band moves the threshold used when leaving a limit state. Modes 1 and 3
                // have two limits on the same side, so both thresholds shift the same way. Modes
                // 2, 4 and 5 shift the low threshold up and the high threshold down.
                switch (base.m_structChConfig.csConfig.nSortLimits) {
                    case 1:
                        dblLimitLowDeadBand = dblLimitLow + this.m_dblDeadBand;
                        dblLimitHighDeadBand = dblLimitHigh + this.m_dblDeadBand;
                        break;

                    case 2:
                    case 4:
                    case 5:
                        dblLimitLowDeadBand = dblLimitLow + this.m_dblDeadBand;
                        dblLimitHighDeadBand = dblLimitHigh - this.m_dblDeadBand;
                        break;

                    case 3:
                        dblLimitLowDeadBand = dblLimitLow - this.m_dblDeadBand;
                        dblLimitHighDeadBand = dblLimitHigh - this.m_dblDeadBand;
                        break;
                }
                // This condition is true when the value is in the normal region for the mode. Mode
                // 1 needs it above high, mode 4 above low, mode 5 below high, mode 2 strictly
                // between the limits and mode 3 below low. Inside the normal region a state can
                // only clear or step down.
                if ((((((base.m_structChConfig.csConfig.nSortLimits == 1) && (i_dblInputValue > dblLimitHigh)) || ((base.m_structChConfig.csConfig.nSortLimits == 4) && (i_dblInputValue > dblLimitLow))) || ((base.m_structChConfig.csConfig.nSortLimits == 5) && (i_dblInputValue < dblLimitHigh))) || ((((base.m_structChConfig.csConfig.nSortLimits == 2) && (i_dblInputValue < dblLimitHigh)) && (i_dblInputValue > dblLimitLow)) || ((base.m_structChConfig.csConfig.nSortLimits == 3) && (i_dblInputValue < dblLimitLow))))) {
                    // Already normal: the state stays 0 and any half-run alarm delay is dropped,
                    // so a short spike shorter than the delay never raises a limit.
                    if (uiOldLimitState == 0) {
                        this.m_dwTimeToAlarm = 0;
                        return uiNewLimitState;
                    }
                    switch (base.m_structChConfig.csConfig.nSortLimits) {
                        case 1:
                            // Mode 1 has two lower limits. A value back above high but within the
                            // dead band keeps or reduces the state to 2. With low 10, high 20 and
                            // dead band 1, state 3 at value 20.5 gives 2, and value 21.5 gives 0.
                            if (((uiOldLimitState == 3) || (uiOldLimitState == 2)) && (i_dblInputValue <= dblLimitHighDeadBand)) {
                                uiNewLimitState = 2;
                            } else {
                                this.m_dwTimeToAlarm = 0;
                                uiNewLimitState = 0;
                            }
                            return uiNewLimitState;

                        case 3:
                            // Mode 3 mirrors mode 1 for two upper limits. A value back below low
                            // but still at or above low minus the dead band keeps state 4. State
                            // 12 also drops straight to 4 here.
                            if (((uiOldLimitState == 12) || (uiOldLimitState == 4)) && (i_dblInputValue >= dblLimitLowDeadBand)) {
                                uiNewLimitState = 4;
                            } else {
                                this.m_dwTimeToAlarm = 0;
                                uiNewLimitState = 0;
                            }
                            return uiNewLimitState;
                    }
                    // For modes 2, 4 and 5, state 2 clears only once the value reaches low plus
                    // the dead band, and state 4 only once it falls to high minus the dead band.
                    // Until then the old state is kept and the timer is left alone.
                    if (((uiOldLimitState == 2) && (i_dblInputValue >= dblLimitLowDeadBand)) || ((uiOldLimitState == 4) && (i_dblInputValue <= dblLimitHighDeadBand))) {
                        this.m_dwTimeToAlarm = 0;
                        uiNewLimitState = 0;
                    }
                } else {
                    // Outside the normal region, the switch picks the target state, and the delay
                    // check after it may hold the old state instead.
                    bool bAlarmDelayElapsed = false;
                    uint uiAlarmDelay = this.GetAlarmDelay();
                    switch (base.m_structChConfig.csConfig.nSortLimits) {
                        case 1:
                            // In mode 1, a channel already in state 3 stays there until the value
                            // rises above low plus the dead band. With low 10 and dead band 1,
                            // 10.8 keeps 3 and 11.5 gives 2.
                            if ((uiOldLimitState != 3) || (i_dblInputValue > dblLimitLowDeadBand)) {
                                if (i_dblInputValue <= dblLimitLow) {
                                    uiNewLimitState = 3;
                                    break;
                                }
                                uiNewLimitState = 2;
                            }
                            break;

                        case 2:
                            // Mode 2 is outside its band here, so a value not at or below low must
                            // be at or above high.
                            if (i_dblInputValue <= dblLimitLow) {
                                uiNewLimitState = 2;
                                break;
                            }
                            uiNewLimitState = 4;
                            break;

                        case 3:
                            // In mode 3, state 12 is held until the value falls below high minus
                            // the dead band. Otherwise, reaching high gives 12 and anything lower
                            // gives 4.
                            if ((uiOldLimitState != 12) || (i_dblInputValue < dblLimitHighDeadBand)) {
                                if (i_dblInputValue >= dblLimitHigh) {
                                    uiNewLimitState = 12;
                                    break;
                                }
                                uiNewLimitState = 4;
                            }
                            break;

                        case 4:
                            uiNewLimitState = 2;
                            break;

                        case 5:
                            uiNewLimitState = 4;
                            break;
                    }
                    // The delay applies only to an escalation, where the new state is nonzero and
                    // different and keeps every old bit, such as 0 to 2, 2 to 3 or 4 to 12. Moves
                    // such as 3 to 2 or 2 to 4 fail the subset test and take effect at once.
                    if (((uiAlarmDelay != 0) && (uiNewLimitState != uiOldLimitState)) && ((uiOldLimitState & uiNewLimitState) == uiOldLimitState)) {
                        if (this.m_dwTimeToAlarm == 0) {
                            this.m_dwTimeToAlarm = Generic.GetTickCount();
                            theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (Generic.IsTimerInmSecElapsed(ref this.m_dwTimeToAlarm, uiAlarmDelay)) {
                            this.m_dwTimeToAlarm = 0;
                            bAlarmDelayElapsed = true;
                        } else {
                            // While the delay runs, the old state is reported, so the status does
                            // not show the new limit early.
                            uiNewLimitState = uiOldLimitState;
                        }
                    } else {
                        bAlarmDelayElapsed = true;
                    }
                    // Acknowledge bits are cleared only once a state is actually reported and adds
                    // bits that are not already in the status. The channel must also unacknowledge
                    // on activation and must not be inhibited.
                    if ((bAlarmDelayElapsed && ((uiNewLimitState & ~base.m_structChConfig.cvrChannelValue.usStatus) != 0)) && (this.IsChannelToBeUnAckedWhenAlarmBecomesActive() && !this.IsChannelStatusInhibitActive())) {
                        switch (uiNewLimitState) {
                            case 2:
                                base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & ((ushort) ~uiNewLimitState));
                                break;

                            case 3:
                                // For state 3, nothing changes unless ack bit 1 is set. Coming
                                // from 2, only bit 1 is cleared (0xfffe), because bit 2 was
                                // handled when 2 became active. From any other state, bits 1 and 2
                                // are cleared (0xfffc).
                                if ((base.m_structChConfig.cvrChannelValue.usAck & 1) > 0) {
                                    if (uiOldLimitState == 2) {
                                        base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & 0xfffe);
                                    } else {
                                        base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & 0xfffc);
                                    }
                                }
                                break;

                            case 4:
                                base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & ((ushort) ~uiNewLimitState));
                                break;

                            case 12:
                                // For state 12, nothing changes unless ack bit 8 is set. Coming
                                // from 4, only bit 8 is cleared (0xfff7). From any other state,
                                // bits 4 and 8 are cleared (0xfff3).
                                if ((base.m_structChConfig.cvrChannelValue.usAck & 8) > 0) {
                                    if (uiOldLimitState == 4) {
                                        base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & 0xfff7);
                                    } else {
                                        base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & 0xfff3);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            return uiNewLimitState;
        }

        /// <summary>
        /// Returns true when the engineering value counts as changed. Both outputs receive the
        /// value: the raw one is used for the sensor-fail range check, and the clamped one is used
        /// for limits and storage.
        /// </summary>
        public bool GetChannelValueInEngineeringUnits(ref double o_dblValueInEngUnits, ref double o_dblValueInEngUnitsClamped) {
            bool bValueChanged = false;
            if (base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.bUseFormula > 0) {
                // The formula is linear. With A 0.5 and B -2, an input of 10 gives 3.
                o_dblValueInEngUnits = (base.m_structVirtualChannelItems.dblValueIn * this.m_dblFormulaAValue) + this.m_dblFormulaBValue;
            } else {
                o_dblValueInEngUnits = base.m_structVirtualChannelItems.dblValueIn;
            }
            // When IsChannelValueChanged reports no change, the stored value is reused, so the
            // stored value and the sent value stay on the same number.
            if (this.IsChannelValueChanged(ref o_dblValueInEngUnits, ref base.m_structChConfig.cvrChannelValue.dblValue)) {
                bValueChanged = true;
            } else {
                o_dblValueInEngUnits = base.m_structChConfig.cvrChannelValue.dblValue;
            }
            // The value is clamped to the engineering range. With low 0 and high 100, a value of
            // 104 gives a clamped 100, while the raw 104 still reaches the sensor-fail check.
            if (o_dblValueInEngUnits > base.m_structChConfig.dblEnginHigh) {
                o_dblValueInEngUnitsClamped = base.m_structChConfig.dblEnginHigh;
            } else if (o_dblValueInEngUnits < base.m_structChConfig.dblEnginLow) {
                o_dblValueInEngUnitsClamped = base.m_structChConfig.dblEnginLow;
            } else {
                o_dblValueInEngUnitsClamped = o_dblValueInEngUnits;
            }
            return bValueChanged;
        }

        public void GetOtherChannelValue() {
            if (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_CHANNEL) {
                // The null-conditional call yields no channel when the data server is missing, and
                // the input then keeps its previous value and status.
                Channel locationChannel = theApp.m_pDataServer?.GetLocationChannel(Channel.GetSystemChannelNumber(base.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel));
                if (locationChannel != null) {
                    if (locationChannel is ChannelRemote) {
                        // A remote channel's value goes through ScaleValue as an int, so the cast
                        // drops any fraction first. Other channels pass their engineering value
                        // unchanged.
                        base.m_structVirtualChannelItems.dblValueIn = this.ScaleValue((int) locationChannel.m_structChConfig.cvrChannelValue.dblValue);
                    } else {
                        base.m_structVirtualChannelItems.dblValueIn = locationChannel.m_structChConfig.cvrChannelValue.dblValue;
                    }
                    // Bit 0x80 is dropped when the status is copied into the input alarm status.
                    base.m_structVirtualChannelItems.usVCAlarmStatusIn = (ushort) (locationChannel.m_structChConfig.cvrChannelValue.usStatus & 0xff7f);
                }
            } else {
                // For other point types, the channel's own status becomes the input alarm status.
                // Mode 6 limits and the 0x40 sensor-fail checks then read this channel's own bits.
                base.m_structVirtualChannelItems.usVCAlarmStatusIn = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xff7f);
            }
        }

        /// <summary>
        /// Only the hardware channel value parameter carries the value. It is scaled and processed
        /// at once with a forced send.
        /// </summary>
        public override void HandleCANMessage(Libs.PraxisCAN.Messages.PraxisCANIOPointDataSafeMessage iopoint) {
            if ((ParameterID)iopoint.ParameterID == ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE) {
                // The CAN value is cast to int before scaling, so any fraction is dropped.
                base.m_structVirtualChannelItems.dblValueIn = this.ScaleValue((int) iopoint.Value);
                this.ProcessVirtualChannel(true);
            }
        }

        /// <summary>
        /// Returns true while the channel is inhibited. An inhibit channel number of 0 disables
        /// inhibiting. A number equal to this channel's own number means its own limit bits inhibit
        /// it. Any other number uses that channel's limit-or-inhibit state. When the inhibit source
        /// clears, an already inhibited channel stays inhibited for the after-inhibit delay.
        /// </summary>
        public bool IsChannelInHibited() {
            if (this.m_uiInHibChannelNr > 0) {
                if (this.m_uiInHibChannelNr != base.m_structChConfig.uiChannelNr) {
                    Channel locationChannel = theApp.m_pDataServer.GetLocationChannel(this.m_uiInHibChannelNr);
                    // A linked channel that cannot be found is treated like one that is not
                    // active, and only the after-inhibit delay can keep the inhibit.
                    if ((locationChannel != null) && locationChannel.IsChannelStatusLimitActiveOrInhibited()) {
                        this.m_dwInHibitionTimer = 0;
                        return true;
                    }
                } else if ((base.m_structChConfig.cvrChannelValue.usStatus & 15) > 0) {
                    this.m_dwInHibitionTimer = 0;
                    return true;
                }
                if (this.IsChannelStatusInhibitActive()) {
                    // The after-inhibit delay is converted like the alarm delay: the result counts
                    // as milliseconds and is multiplied by 60 when it is set in minutes. A delay
                    // of zero lifts the inhibit on the same pass.
                    uint uiAfterInhDelay = (uint)IOServer_cpp.Round_Value_MplBy_N(base.GetValueFromItem(ref base.m_structChConfig.csConfig.ivAfterInhDelay), 3);
                    if (base.IsChannelDelayAfterInhibInMinutes()) {
                        uiAfterInhDelay *= 60;
                    }
                    if (uiAfterInhDelay > 0) {
                        if (this.m_dwInHibitionTimer == 0) {
                            this.m_dwInHibitionTimer = Generic.GetTickCount();
                            theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (!Generic.IsTimerInmSecElapsed(ref this.m_dwInHibitionTimer, uiAfterInhDelay)) {
                            return true;
                        }
                        // Elapsed: the timer is idle again, so the channel leaves the handler.
                        this.m_dwInHibitionTimer = 0;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the channel should be in sensor fail. Nothing is checked unless a mode
        /// is set and general sensor-fail detection is on. Each healthy case returns false and
        /// resets the detection timer. Every other case falls through to the delay. Any nonzero
        /// mode outside 2 to 5 has no healthy case, although SetConfigChannel resets such modes to
        /// 0.
        /// </summary>
        public bool IsChannelInSensorFail(ref double i_dblInputValue) {
            if ((base.m_structChConfig.csConfig.nuSensorFail != 0) && this.m_pDisplayFlags.IsGeneralSensFailDetectOn()) {
                switch (base.m_structChConfig.csConfig.nuSensorFail) {
                    case 2:
                        // Mode 2 is healthy when the raw value is inside the engineering range and
                        // the input status has no sensor-fail bit 0x40.
                        if (this.IsValueWithinEngUnits(i_dblInputValue) && ((base.m_structVirtualChannelItems.usVCAlarmStatusIn & 0x40) == 0)) {
                            this.m_dwSensorFailDetTimer = 0;
                            return false;
                        }
                        break;

                    case 3:
                        // Mode 3 follows the linked channel's sensor-fail status. If the linked
                        // channel is this channel, mode 3 behaves like mode 2. If the linked
                        // channel is not found, it counts as a failure.
                        if (this.m_uiSensFailChannelNr != base.m_structChConfig.uiChannelNr) {
                            Channel locationChannel = base.theApp.m_pDataServer.GetLocationChannel(this.m_uiSensFailChannelNr);
                            if ((locationChannel != null) && !locationChannel.IsChannelStatusSensorFailActive()) {
                                this.m_dwSensorFailDetTimer = 0;
                                return false;
                            }
                        } else if (this.IsValueWithinEngUnits(i_dblInputValue) && ((base.m_structVirtualChannelItems.usVCAlarmStatusIn & 0x40) == 0)) {
                            this.m_dwSensorFailDetTimer = 0;
                            return false;
                        }
                        break;

                    case 4:
                        // Mode 4 relies only on bit 0x40 of the input status, which for a
                        // from-channel input comes from the other channel.
                        if ((base.m_structVirtualChannelItems.usVCAlarmStatusIn & 0x40) == 0) {
                            this.m_dwSensorFailDetTimer = 0;
                            return false;
                        }
                        break;

                    case 5:
                        // Mode 5 counts an active, uninhibited limit on the linked channel as a
                        // sensor fail. If the linked channel is this channel, it returns false
                        // without resetting the timer.
                        if (this.m_uiSensFailChannelNr != base.m_structChConfig.uiChannelNr) {
                            Channel pSensFailChannel = base.theApp.m_pDataServer.GetLocationChannel(this.m_uiSensFailChannelNr);
                            if ((pSensFailChannel != null) && !pSensFailChannel.IsChannelStatusLimitActiveAndNotInhibited()) {
                                this.m_dwSensorFailDetTimer = 0;
                                return false;
                            }
                        } else {
                            return false;
                        }
                        break;
                }
                // A fail that is already active stays active with no delay. A new fail waits for
                // the alarm delay, and returning false during the wait keeps the timer running for
                // ProcessVirtualChannel.
                if (!this.IsChannelStatusSensorFailActive()) {
                    uint uiAlarmDelay = this.GetAlarmDelay();
                    if (uiAlarmDelay > 0) {
                        if (this.m_dwSensorFailDetTimer == 0) {
                            this.m_dwSensorFailDetTimer = Generic.GetTickCount();
                            base.theApp.m_pDataServer.AddToProcessChannelHandler(this);
                        }
                        if (Generic.IsTimerInmSecElapsed(ref this.m_dwSensorFailDetTimer, uiAlarmDelay)) {
                            this.m_dwSensorFailDetTimer = 0;
                            return true;
                        }
                    } else {
                        return true;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// CAN, mimic-pulse and remote-data point types are driven from outside; every other point
        /// type is not.
        /// </summary>
        protected override bool IsChannelExternalDriven() {
            ENUM_AI_POINTTYPE nPointType = (ENUM_AI_POINTTYPE) base.m_structChConfig.csConfig.nPointType;
            if ((nPointType != ENUM_AI_POINTTYPE.AIN_USE_CAN) && (nPointType != ENUM_AI_POINTTYPE.AIN_FROM_MIMIC_PULSE) && (nPointType != ENUM_AI_POINTTYPE.AIN_FROM_REMOTEDATA)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the mimic and mimic-pulse point types count here, and ProcessVirtualChannel's
        /// IsChannelFCMorRetainChannel check can route their values through
        /// SetChannelFCMorRetainValueVirtual.
        /// </summary>
        protected override bool IsChannelFCMChannel() {
            byte nPointType = base.m_structChConfig.csConfig.nPointType;
            if ((nPointType != (byte)ENUM_AI_POINTTYPE.AIN_FROM_MIMIC) && (nPointType != (byte)ENUM_AI_POINTTYPE.AIN_FROM_MIMIC_PULSE)) {
                return false;
            }
            return true;
        }

        public override bool IsMimicPulseChannel() {
            return (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_MIMIC_PULSE);
        }

        public override void ProcessVirtualChannel(bool i_bForceSendChannelValue) {
            if (!base.IsChannelActiveSetupped()) {
                // A channel that is not active and set up is forced to status 0x100 and ack 0x7f.
                // It sends only when one of them differs, so repeated passes stay quiet.
                if ((base.m_structChConfig.cvrChannelValue.usStatus != 0x100) || (base.m_structChConfig.cvrChannelValue.usAck != 0x7f)) {
                    base.m_structChConfig.cvrChannelValue.usStatus = 0x100;
                    base.m_structChConfig.cvrChannelValue.usAck = 0x7f;
                    base.UpdateChannelValue(true);
                }
            } else {
                // Status and ack are captured before any change, so the send test at the end can
                // tell whether this pass altered them.
                ushort usStatus = base.m_structChConfig.cvrChannelValue.usStatus;
                uint usAck = base.m_structChConfig.cvrChannelValue.usAck;
                double dblValueInEngUnits = 0.0;
                double dblValueInEngUnitsClamped = 0.0;
                this.GetOtherChannelValue();
                bool bValueChanged = this.GetChannelValueInEngineeringUnits(ref dblValueInEngUnits, ref dblValueInEngUnitsClamped);
                // Clearing 0x100 marks the channel as processed, which undoes the constructor's
                // and the inactive branch's value.
                base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xfeff);
                if ((base.m_structVirtualChannelItems.usVCAlarmStatusIn & 0x80) > 0) {
                    base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus | 0x80);
                } else {
                    base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xff7f);
                }
                // The inhibit bit 0x200 is refreshed on every pass. IsChannelInHibited may also
                // start the after-inhibit timer here.
                if (this.IsChannelInHibited()) {
                    base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus | 0x200);
                } else {
                    base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xfdff);
                }
                // On sensor fail, the value is stored only if display flags allow updates during a
                // fail. The limit bits are cleared and bit 0x40 is set only on the first
                // detection. A channel that alarms on its sensor fail bit also clears acknowledge
                // bit 0x40.
                if (this.IsChannelInSensorFail(ref dblValueInEngUnits)) {
                    if (this.m_pDisplayFlags.IsValueUpdateWithSensorFailOn()) {
                        if (this.IsChannelFCMorRetainChannel()) {
                            this.SetChannelFCMorRetainValueVirtual(ref dblValueInEngUnitsClamped);
                        } else {
                            base.m_structChConfig.cvrChannelValue.dblValue = dblValueInEngUnitsClamped;
                        }
                    }
                    if (!this.IsChannelStatusSensorFailActive()) {
                        base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus | 0x40);
                        base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xfff0);
                        if (this.IsAlarmChannel((uint)STATUS_BITNUMBERS.ST_SENSFA_BIT_NR)) {
                            base.m_structChConfig.cvrChannelValue.usAck = (ushort) (base.m_structChConfig.cvrChannelValue.usAck & 0xffbf);
                        }
                    }
                } else {
                    // No sensor fail: bit 0x40 is cleared.
                    base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xffbf);
                    // While sensor-fail detection is pending (timer nonzero), the value and limit
                    // bits stay frozen unless the display flags allow updates during a sensor
                    // fail.
                    if ((this.m_dwSensorFailDetTimer == 0) || this.m_pDisplayFlags.IsValueUpdateWithSensorFailOn()) {
                        // Limits are judged on the clamped value, and the result replaces the
                        // whole low nibble of the status.
                        uint channelLimit = this.GetChannelLimit(ref dblValueInEngUnitsClamped);
                        base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus & 0xfff0);
                        base.m_structChConfig.cvrChannelValue.usStatus = (ushort) (base.m_structChConfig.cvrChannelValue.usStatus | channelLimit);
                        if (this.IsChannelFCMorRetainChannel()) {
                            this.SetChannelFCMorRetainValueVirtual(ref dblValueInEngUnitsClamped);
                        } else {
                            base.m_structChConfig.cvrChannelValue.dblValue = dblValueInEngUnitsClamped;
                        }
                    }
                }
                // Sends when status or ack changed, when a send is forced, or when the engineering
                // value changed. Property notifications follow on every active pass regardless.
                if (((((usStatus != base.m_structChConfig.cvrChannelValue.usStatus) || (usAck != base.m_structChConfig.cvrChannelValue.usAck)) || i_bForceSendChannelValue) || bValueChanged)) {
                    base.UpdateChannelValue(true);
                }
                this.OnPropertyChanged("ChannelUpdated");
                this.OnPropertiesChanged();
            }
            // This check runs on both branches. A channel whose three timers are all idle leaves
            // the process-channel handler, including inactive channels.
            if ((this.m_dwSensorFailDetTimer == 0) && ((this.m_dwInHibitionTimer == 0) && (this.m_dwTimeToAlarm == 0))) {
                theApp.m_pDataServer.RemoveFromProcessChannelHandler(this);
            }
        }

        /// <summary>
        /// Stores a new value for mimic or retain channels. The retain value and the channel value
        /// are each updated only when IsChannelValueChanged reports a difference. A changed channel
        /// value sets bRetainValueModifiedClient.
        /// </summary>
        public void SetChannelFCMorRetainValueVirtual(ref double i_cdblNewRetainValue) {
            bool bRetainValueChanged = false;
            if (this.IsChannelValueChanged(ref base.m_structChConfig.dblRetainValue, ref i_cdblNewRetainValue)) {
                base.m_structChConfig.dblRetainValue = i_cdblNewRetainValue;
                bRetainValueChanged = true;
            }
            if (this.IsChannelValueChanged(ref base.m_structChConfig.cvrChannelValue.dblValue, ref i_cdblNewRetainValue)) {
                base.m_structChConfig.bRetainValueModifiedClient = true;
                base.m_structChConfig.cvrChannelValue.dblValue = i_cdblNewRetainValue;
            }
            // Only retain channels save, and only when the retain value changed. The pending flag
            // is true just for the duration of the save call, and while it is true, further
            // changes skip saving.
            if (this.IsChannelRetainChannel() && (bRetainValueChanged && !this.IsChannelRetainValueUpdatePending())) {
                base.m_structChConfig.bRetainValueUpdatePending = true;
                theApp.SaveRetainValueChange(base.m_structChConfig.uiChannelNr, i_cdblNewRetainValue);
                base.m_structChConfig.bRetainValueUpdatePending = false;
            }
        }

        public override bool SetConfigChannel(ChannelSetting i_prstSetup, bool i_bUseLocalNrs, bool i_bUseIOServerChannels, XProcessor i_pxprXProc = null, uint i_uiMaxChannelPool = 0) {
            // The base setup must succeed first. Otherwise nothing here runs and false is
            // returned.
            if (base.SetConfigChannel(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels, i_pxprXProc, i_uiMaxChannelPool)) {
                // The analog-specific setup below runs only when the setup describes an analog
                // input. The later steps, such as the dead band, factors and sensor-fail mode, run
                // for any setup the base accepted.
                if (i_prstSetup.ChannelType == (int)ENUM_CHANNEL_TYPES.CHAN_ANALOGIN) {
                    this.GetConfigChannelLinkedItems(i_prstSetup, i_bUseLocalNrs, i_bUseIOServerChannels);
                    // An OverflowException during the scan-rate conversion is logged with the
                    // setup's text, and the scan rate keeps its previous value.
                    try {
                        base.m_structChConfig.csConfig.u.anpoidef.usScanRate = (ushort)IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.ScanRate, 1);
                    } catch(OverflowException ex) {
                        PraxisLogger.EventLog.WriteEntry(ex.StackTrace + ":\r\nChannel " + i_prstSetup.ToString(), EventLogEntryType.Information);
                    }
                    // Thermocouple point types between J and K store their cold-junction channel
                    // in the same field that from-channel inputs use.
                    if ((base.m_structChConfig.csConfig.nPointType >= (byte)ENUM_AI_POINTTYPE.AIN_TC_J_0_TO_355) && (base.m_structChConfig.csConfig.nPointType <= (byte)ENUM_AI_POINTTYPE.AIN_TC_K_0_TO_1230)) {
                        if (!Channel.MakeChannelType((uint)i_prstSetup.ColdJunction, ref base.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel, i_bUseLocalNrs)) {
                            string.Format(string.Format("Channel {0} illegal CJC channelnumber : {1}.", i_prstSetup.Number, i_prstSetup.ColdJunction), new object[0]);
                        }
                    } else if ((base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_RTD_PT_100_M40_TO_145) || (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_RTD_PT_100_M40_TO_750)) {
                        // RTD point types store the two-wire offset in the shared CJC/PT100 field
                        // instead.
                        base.m_structChConfig.csConfig.CjcOrPt100.lPt100Offset = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.OffsetTwoWire, 3);
                    } else if (((base.m_structChConfig.csConfig.nPointType < (byte)ENUM_AI_POINTTYPE.AIN_MA_0_TO_20_MA) || (base.m_structChConfig.csConfig.nPointType > (byte)ENUM_AI_POINTTYPE.AIN_V_0_TO_1)) && (base.m_structChConfig.csConfig.nPointType != (byte)ENUM_AI_POINTTYPE.AIN_FROM_1131)) {
                        if (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_CHANNEL) {
                            if (!Channel.MakeChannelType((uint)i_prstSetup.FromChannel, ref base.m_structChConfig.csConfig.CjcOrPt100.cuCjcOtherChannel.ctChannel, i_bUseLocalNrs)) {
                                string.Format("Channel {0} illegal channelnumber: {1}.", i_prstSetup.Number, i_prstSetup.FromChannel);
                                // A from-channel input with an invalid source channel number is
                                // switched to not installed.
                                base.m_structChConfig.csConfig.nPointType = (byte)ENUM_AI_POINTTYPE.AIN_NOT_INSTALLED;
                            }
                            this.SetConfigChannelFormula(i_prstSetup);
                        } else if ((base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_MIMIC) || (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_MIN10V_10V)) {
                            this.SetConfigChannelFormula(i_prstSetup);
                        } else if (base.m_structChConfig.csConfig.nPointType != (byte)ENUM_AI_POINTTYPE.AIN_FROM_MIMIC_PULSE) {
                            if (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_REMOTEDATA) {
                                this.SetConfigChannelFormula(i_prstSetup);
                            } else if ((base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_FROM_1131) || (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_IOB_DRIVEN)) {
                                base.m_structChConfig.csConfig.bRetainValue = i_prstSetup.RetainValue ? ((byte)1) : ((byte)0);
                            }
                        } else {
                            base.m_structChConfig.csConfig.bRetainValue = i_prstSetup.RetainValue ? ((byte)1) : ((byte)0);
                        }
                    }
                    if (!string.IsNullOrEmpty(i_prstSetup.ChannelList)) {
                        // The channel list is parsed as one channel number. uint.Parse throws on
                        // text that is not a plain unsigned number.
                        base.m_structChConfig.uiAvChannel = uint.Parse(i_prstSetup.ChannelList);
                    }
                    base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.nTableNum = (byte)i_prstSetup.TableNum;
                }
                if (((base.m_structChConfig.szValueFormat == "%d:%02d:%02d") || (base.m_structChConfig.szValueFormat == "%d:%02d")) || (base.m_structChConfig.szValueFormat == "%d")) {
                    base.m_structChConfig.csConfig.lEnginLow = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.EnginLow, 3);
                    base.m_structChConfig.csConfig.lEnginHig = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.EnginHig, 3);
                }
                if ((base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_POTMETER) || (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_MA_0_TO_20_MA) || (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_MA_4_TO_20_MA)) {
                    // Only the last two decimal digits of the ROC channel are kept, so 1207 is
                    // stored as 7.
                    base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.unROCChannel = (byte)(i_prstSetup.ROCChannel % 100);
                }
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.unDeadBand = (byte)IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.DeadBand, 1);
                this.SetChannelRetainAndFactoryValue(i_prstSetup);
                this.m_dblFormulaAValue = i_prstSetup.FactorA;
                this.m_dblFormulaBValue = i_prstSetup.FactorB;
                // The dead band is a percentage of the engineering span. 2 percent of 0 to 500
                // gives 10 engineering units, and GetChannelLimit uses that figure.
                this.m_dblDeadBand = (i_prstSetup.DeadBand * (i_prstSetup.EnginHig - i_prstSetup.EnginLow)) / 100.0;
                // The inhibit channel is taken only when inhibit is on and the number is positive.
                // Otherwise the previous number stays, which is 0 after construction.
                if (((base.m_structChConfig.csConfig.bInhibitOn > 0) && (i_prstSetup.Inhibitor > 0))) {
                    this.m_uiInHibChannelNr = (uint)i_prstSetup.Inhibitor;
                }
                // Modes 3 and 5 need a linked channel number, and modes 2 and 4 need none. Every
                // other mode turns sensor-fail detection off.
                switch (base.m_structChConfig.csConfig.nuSensorFail) {
                    case 3:
                    case 5:
                        this.m_uiSensFailChannelNr = (uint)i_prstSetup.FailDetectNumber;
                        break;

                    case 2:
                    case 4:
                        break;

                    default:
                        base.m_structChConfig.csConfig.nuSensorFail = 0;
                        break;
                }
                // A retain channel gets its raw input back by inverting the formula, so the first
                // pass reproduces the retained value. With A 0.5, B -2 and retained value 3, the
                // input becomes (3 + 2) / 0.5 = 10.
                if (this.IsChannelRetainChannel()) {
                    if (base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.bUseFormula > 0) {
                        base.m_structVirtualChannelItems.dblValueIn = (i_prstSetup.ValueRetain - this.m_dblFormulaBValue) / this.m_dblFormulaAValue;
                    } else {
                        base.m_structVirtualChannelItems.dblValueIn = i_prstSetup.ValueRetain;
                    }
                    this.ProcessVirtualChannel(true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The formula is enabled only for a channel that uses a formula and does not retain its
        /// value. Otherwise both stored factors are zeroed. The double factors used in processing
        /// are set separately by SetConfigChannel.
        /// </summary>
        public void SetConfigChannelFormula(ChannelSetting i_prstSetup) {
            if (!i_prstSetup.RetainValue && i_prstSetup.UseFormula) {
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.bUseFormula = 1;
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorA = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.FactorA, 3);
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorB = IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.FactorB, 3);
            } else {
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorA = 0;
                base.m_structChConfig.csConfig.u.anpoidef.AnOrPulse.Analog.lFactorB = 0;
            }
            base.m_structChConfig.csConfig.bRetainValue = i_prstSetup.RetainValue ? ((byte)1) : ((byte)0);
        }

        /// <summary>
        /// A null setup changes nothing. With linked-channel setup data, the limits and the
        /// potmeter value are set through SetItemInfo with the linked items. Without it, they are
        /// stored as local values. Limits are rounded with the channel's number of decimals.
        /// </summary>
        protected override void SetConfigChannelLinkedItems(ChannelSetting i_prstSetup, ES_SETUP_LINKEDCHANNEL i_peslcSetupLinked, bool i_bUseLocalNrs, bool i_bUseIOServerChannels) {
            if (i_prstSetup != null) {
                base.SetConfigChannelLinkedItems(i_prstSetup, i_peslcSetupLinked, i_bUseLocalNrs, i_bUseIOServerChannels);
                if (i_peslcSetupLinked != null) {
                    this.SetItemInfo(ref i_peslcSetupLinked.m_ivConLimitLow, IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.LimitLow, base.m_structChConfig.nNrDecs), ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitLow, i_bUseLocalNrs, i_bUseIOServerChannels);
                    this.SetItemInfo(ref i_peslcSetupLinked.m_ivConLimitHigh, IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.LimitHig, base.m_structChConfig.nNrDecs), ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitHig, i_bUseLocalNrs, i_bUseIOServerChannels);
                    if (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_POTMETER) {
                        this.SetItemInfo(ref i_peslcSetupLinked.m_ivConPotMeter, IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.PotMeter, 3), ref base.m_structChConfig.csConfig.CjcOrPt100.ivPotmeterValue, i_bUseLocalNrs, i_bUseIOServerChannels);
                    }
                } else {
                    this.SetItemInfoLocal(IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.LimitLow, base.m_structChConfig.nNrDecs), ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitLow);
                    this.SetItemInfoLocal(IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.LimitHig, base.m_structChConfig.nNrDecs), ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitHig);
                    if (base.m_structChConfig.csConfig.nPointType == (byte)ENUM_AI_POINTTYPE.AIN_POTMETER) {
                        this.SetItemInfoLocal(IOServer_cpp.Round_Value_MplBy_N(i_prstSetup.PotMeter, 3), ref base.m_structChConfig.csConfig.CjcOrPt100.ivPotmeterValue);
                    }
                }
            }
        }

        public override bool UpdateChannelData(ref CHANUPDATERECORD o_pRecord) {
            string szSpecialValue = string.Empty;
            Channel pAvChannel = null;
            double dblAvValue = 0.0;
            string szAvValue = string.Empty;
            // Fills the display record: limits and value, an optional value from another channel,
            // and either display-formula conversion or a special text.
            if (!base.UpdateChannelData(ref o_pRecord)) {
                return false;
            }
            o_pRecord.dblLimitHigh = this.GetValueFromItemI(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitHig);
            o_pRecord.dblLimitLow = this.GetValueFromItemI(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitLow);
            base.GetChannelDisplayData(ref o_pRecord.cvrChannelValue);
            if (base.m_structChConfig.uiAvChannel > 0) {
                pAvChannel = theApp.m_pDataServer.GetLocationChannel(base.m_structChConfig.uiAvChannel);
                if (pAvChannel != null) {
                    dblAvValue = pAvChannel.GetConfigChannel().cvrChannelValue.dblValue;
                }
            }
            if (base.IsChannelUseDisplayConversion()) {
                // With display conversion, the value format holds a formula number, and int.Parse
                // throws if it is not numeric. Numbers are 1-based and valid up to the number of
                // display formulas, and other numbers leave the values unconverted.
                int idNr = int.Parse(base.m_structChConfig.szValueFormat);
                if ((idNr > 0) && (DataServer.sm_pszDisplayFormulas.Count >= idNr)) {
                    this.RecalcWithFormula(idNr, ref o_pRecord.dblLimitHigh);
                    this.RecalcWithFormula(idNr, ref o_pRecord.dblLimitLow);
                    this.RecalcWithFormula(idNr, ref o_pRecord.cvrChannelValue.dblValue);
                    if (pAvChannel != null) {
                        this.RecalcWithFormula(idNr, ref dblAvValue);
                    }
                }
            } else if (base.IsChannelUseSpecialFormat()) {
                // A special format builds text from the stored, unconverted channel value.
                szSpecialValue = this.GetSpecialValue(ref base.m_structChConfig.szValueFormat, ref base.m_structChConfig.cvrChannelValue.dblValue);
            }
            if (pAvChannel != null) {
                // The other channel's value uses a fixed-point format with that channel's display
                // scale as the decimal count, so 12.5 with scale 2 becomes "12.50".
                szAvValue = dblAvValue.ToString($"F{base.GetValueFromItemToUShort(ref pAvChannel.GetConfigChannel().csConfig.ivDispScale)}");
                o_pRecord.szAvValue = szAvValue;
            }
            o_pRecord.szSpecialValue = szSpecialValue;
            return true;
        }

        /// <summary>
        /// Fills the IO record with limits as integers from Round_Value_MplBy_N with 3 and applies
        /// the display formula to the integer limits and value. No other-channel value is added
        /// here.
        /// </summary>
        public override bool UpdateChannelData(ref CHANUPDATERECORDIO o_pRecord) {
            if (!base.UpdateChannelData(ref o_pRecord)) {
                return false;
            }
            o_pRecord.lLimitHigh = IOServer_cpp.Round_Value_MplBy_N(base.GetValueFromItem(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitHig), 3);
            o_pRecord.lLimitLow = IOServer_cpp.Round_Value_MplBy_N(base.GetValueFromItem(ref base.m_structChConfig.csConfig.u.anpoidef.ivLimitLow), 3);
            base.GetChannelDisplayData(ref o_pRecord.cvrChannelValue);
            if (base.IsChannelUseDisplayConversion()) {
                int idNr = int.Parse(base.m_structChConfig.szValueFormat);
                if ((idNr > 0) && (DataServer.sm_pszDisplayFormulas.Count >= idNr)) {
                    this.RecalcWithFormula(idNr, ref o_pRecord.lLimitHigh);
                    this.RecalcWithFormula(idNr, ref o_pRecord.lLimitLow);
                    this.RecalcWithFormula(idNr, ref o_pRecord.cvrChannelValue.lValue);
                }
            }
            return true;
        }

        // Fields
        protected uint m_dwInHibitionTimer;
        /// <summary>
        /// Start tick of the sensor-fail detection delay; 0 while idle.
        /// </summary>
        protected uint m_dwSensorFailDetTimer;
        /// <summary>
        /// Start tick of the alarm delay used by GetChannelLimit; 0 while idle.
        /// </summary>
        protected uint m_dwTimeToAlarm;
        /// <summary>
        /// Dead band in engineering units, derived from the setup's percentage and engineering
        /// span.
        /// </summary>
        protected double m_dblDeadBand;
        /// <summary>
        /// Formula factors A and B for A * input + B, used only when the stored formula flag is
        /// set.
        /// </summary>
        protected double m_dblFormulaAValue;
        protected double m_dblFormulaBValue;
        /// <summary>
        /// Channel that inhibits this one; 0 means none, and this channel's own number means it
        /// inhibits itself on its own limits.
        /// </summary>
        protected uint m_uiInHibChannelNr;
        /// <summary>
        /// Linked channel for sensor-fail modes 3 and 5; set only for those modes.
        /// </summary>
        protected uint m_uiSensFailChannelNr;
        protected ChannelUtillities m_pDisplayFlags = new ChannelUtillities();
    }
}
