/*
 * Drives location board 1 of processor 1 through its lifecycle against a BoardPeer. Each test adds
 * the sample on a port base of its own, starts the peer and waits for the board's download to
 * finish before acting. Inputs travel from the peer through the processor to the channel and out
 * on the bus. Outputs travel from SetChannelValue to the peer's recorded requests. A silent peer
 * takes the board down, and a live one brings it back.
 */
using System.Linq;
using Libs.PraxisUDP.Messages;
using Xunit;
using ZalleLor.DotNet.IOServer;
using ZalleLor.DotNet.IOServer.Boards;
using ZalleLor.Global;

namespace ZalleLor.Tests
{
    /// <summary>
    /// The life of IO board 1 of the sample (a 24 mixed module: input BILGE1_HIGH on point 1, output
    /// BILGE1_PUMP on point 2) with a peer that plays the board on the CAN loopback.
    /// </summary>
    [Collection(IOServerAppCollection.Name)]
    public class BoardTests
    {
        private static IOServerApp App => IOServerApp.Instance;

        /// <summary>
        /// Looked up afresh on each access, so it always follows whichever sample was added last.
        /// </summary>
        private static ZalleLor.DotNet.IOServer.Boards.Board Board1 => App.GetProcessor(1).GetLocationBoard(1);

        /// <summary>
        /// Sets Groups1 of setting 1101 to 1 and, on request, reverses the board list before the
        /// processor starts. The peer is started only once the sample is in place, and the wait
        /// allows up to 5 s for the download. WaitUntil returns on timeout without failing, so
        /// callers assert the state themselves.
        /// </summary>
        private static BoardPeer AddSampleWithBoard(int portBase, bool boardsReversed = false)
        {
            IOServerAppCollection.AddSample(portBase, c =>
            {
                IOServerAppCollection.Setting(c, 1101).Groups1 = 1;
                c.Boards = boardsReversed ? c.Boards.Reverse().ToList() : c.Boards;
            });
            var board = new BoardPeer();
            BusPeer.WaitUntil(() => Board1.DownloadInfo.State == BoardDownloadState.DOWNLOAD_FINISHED, 5000);
            return board;
        }

        [Fact]
        public void BoardComesUpAndTheDownloadSendsEachPointsSetup()
        {
            using var board = AddSampleWithBoard(55300);

            Assert.Equal((BoardState.Good, BoardDownloadState.DOWNLOAD_FINISHED), (Board1.BoardState, Board1.DownloadInfo.State));
            // 2400 is the firmware version the peer sends on point 0 in answer to each keep-alive
            // from the processor.
            Assert.Equal(2400u, Board1.FirmwareVersion);
            // The input with its converted sensor type, the output, and the empty points as not
            // installed.
            Assert.Equal((uint)ENUM_CHANNEL_TYPES.CHAN_DIGITALIN, board.LastValue(1, ParameterID.PARAMETER_ID_CHANNEL_TYPE));
            Assert.Equal((uint)ENUM_IOBOARD_DITYPE.DIN_24V, board.LastValue(1, ParameterID.PARAMETER_ID_SENSOR_TYPE));
            Assert.NotNull(board.LastValue(1, ParameterID.PARAMETER_ID_SCAN_RATE));
            Assert.NotNull(board.LastValue(1, ParameterID.PARAMETER_ID_DI_SET_NC));
            Assert.Equal(((uint?)ENUM_CHANNEL_TYPES.CHAN_DIGITALOUT, (uint?)1), (board.LastValue(2, ParameterID.PARAMETER_ID_CHANNEL_TYPE), board.LastValue(2, ParameterID.PARAMETER_ID_SENSOR_TYPE)));
            // Only points 3 and 28 are checked, and each is expected to carry channel type 255.
            Assert.All(new ushort[] { 3, 28 }, p => Assert.Equal(255u, board.LastValue(p, ParameterID.PARAMETER_ID_CHANNEL_TYPE)));
        }

        [Fact]
        public void InputPointReachesItsChannelAndTheBus()
        {
            using var board = AddSampleWithBoard(55600);
            // A local processor sends its channel data to LOCALHOST.
            using var peer = new BusPeer(MGAddress.LOCALHOST);
            var input = App.GetChannel(1101).m_structChConfig;
            // Before the board reports the input, the low status nibble holds 0x02; it drops to 0
            // once the peer sends a value.
            Assert.Equal(0x02, input.cvrChannelValue.usStatus & 0x0F);

            // A hardware DI value of 1000 from the peer gives the channel a value of 0.0 with a
            // clear low nibble.
            board.SendPoint(1, ParameterID.PARAMETER_ID_HARDWARE_DI_VALUE, 1000);
            BusPeer.WaitUntil(() => (input.cvrChannelValue.usStatus & 0x0F) == 0);
            Assert.Equal((0.0, 0), (input.cvrChannelValue.dblValue, input.cvrChannelValue.usStatus & 0x0F));

            // Clearing first makes WaitFor match only a datagram received after the new value
            // arrived, not an earlier one.
            peer.Clear();
            var datagram = peer.WaitFor(MGAddress.XP01, d => d.OfType<ChannelDataMessage>().Any(m => m.BoardNumber == 1 && m.ChannelNumber == 1));
            Assert.NotNull(datagram);
            var record = datagram.OfType<ChannelDataMessage>().First(m => m.BoardNumber == 1 && m.ChannelNumber == 1);
            Assert.Equal((0, 0), (record.Value, record.Status & 0x07));
        }

        [Fact]
        public void OutputValueReachesTheBoard()
        {
            using var board = AddSampleWithBoard(55900);

            App.SetChannelValue(1102, 1);
            // Setting the output channel to 1 reaches the board as hardware value 1000 on point 2.
            BusPeer.WaitUntil(() => board.LastValue(2, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE) == 1000);
            Assert.Equal(1000u, board.LastValue(2, ParameterID.PARAMETER_ID_HARDWARE_CHANNEL_VALUE));
        }

        [Fact]
        public void SilentBoardGoesDownWithItsChannelsUnavailableAndComesBack()
        {
            // Boards listed 1, 0: board 1 is watched all the same.
            using var board = AddSampleWithBoard(56200, boardsReversed: true);
            var input = App.GetChannel(1101).m_structChConfig;
            var count = new ALARM_COUNT_LIST_RECORD();
            var records = new ALARMDATARECORD[20];
            uint length = 20;
            var groups = new CAMCLIENT_GROUPS_INUSE();
            groups.aruiGroups[1] = 0x10;
            // Queries up to 20 records of the unavailable alarm list over channel numbers 0 to
            // 99999 and reports whether channel 1101 is among the records returned.
            bool Unavailable()
            {
                App.GetAlarmXXXListCG((uint)ENUM_ALARM_TYPE.ALARMTYPE_LIST_UNAVAILABLE, 0, 20, ref groups, 0, 0, 0, 99999, ref count, records, ref length);
                return records.Take((int)length).Any(r => r.uiChannel == 1101);
            }

            // The silent peer neither sends keep-alives nor answers, and the wait allows 6 s for
            // the processor to mark the board Down; while the board is down the channel carries
            // status bit 0x80 and appears in the unavailable list.
            board.Alive = false;
            BusPeer.WaitUntil(() => Board1.BoardState == BoardState.Down, 6000);
            Assert.Equal(BoardState.Down, Board1.BoardState);
            Assert.Equal(0x80, input.cvrChannelValue.usStatus & 0x80);
            Assert.True(Unavailable());

            // Keep-alives resume and the download runs again; the wait covers both the end of the
            // download and the clearing of 0x80.
            board.Alive = true;
            BusPeer.WaitUntil(() => Board1.DownloadInfo.State == BoardDownloadState.DOWNLOAD_FINISHED && (input.cvrChannelValue.usStatus & 0x80) == 0, 5000);
            Assert.Equal(BoardState.Good, Board1.BoardState);
            Assert.Equal(0, input.cvrChannelValue.usStatus & 0x80);
            Assert.False(Unavailable());
        }
    }
}
