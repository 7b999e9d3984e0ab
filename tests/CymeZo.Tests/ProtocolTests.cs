/*
 * Unit tests of the frame format written by Protocol.PripareDataForSend and parsed by
 * PripareDataForRead, and of CRCclass, with no phone involved. The parser keeps state between
 * calls on the same instance. So frames are fed whole, in 20-byte pieces, with trailing bytes,
 * oversized or with a wrong end byte. Each test checks the reported state and whether the next
 * frame still parses.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace CymeZo.Tests
{
    /// <summary>The frame rules of the core's Protocol and CRCclass.</summary>
    public class ProtocolTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so parser state never carries from one
        /// test to the next.
        /// </summary>
        readonly Protocol protocol = new Protocol();

        [Fact]
        public void CrcIsXmodemOverTheData()
        {
            var crc = new CRCclass(CRCclass.InitialCrcValue.Zeros);
            // 0x31C3 is the standard XMODEM check value for "123456789": CRC-16 with polynomial
            // 0x1021 and a zero start.
            Assert.Equal(0x31C3, crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789"), 9));
        }

        [Fact]
        public void SentFrameIsReadBackWhole()
        {
            byte[] frame = protocol.PripareDataForSend(new byte[] { 1, 2, 3, 250 }, 0x0123, 4, 5, 6, 7);
            // The assertion fixes the layout: 0xEF, data length 4 low byte first (4, 0), command
            // 0x0123 low byte first (0x23, 0x01), the four options, then the data. The last byte
            // is 0xEE.
            Assert.Equal(new byte[] { 0xEF, 4, 0, 0x23, 0x01, 4, 5, 6, 7, 1, 2, 3, 250 }, frame.Take(13));
            Assert.Equal(0xEE, frame[^1]);

            var packet = protocol.PripareDataForRead(frame, out int state);

            Assert.Equal(Protocol.State_OK, state);
            Assert.Equal((ushort)0x0123, packet.Command);
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, new[] { packet.Option1, packet.Option2, packet.Option3, packet.Option4 });
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, packet.Data);
        }

        [Fact]
        public void FrameSplitOverSeveralIndicationsIsJoined()
        {
            // A 60-byte payload makes a frame of more than 60 bytes, fed below in 20-byte pieces
            // as separate indications would bring it.
            byte[] frame = protocol.PripareDataForSend(Enumerable.Range(0, 60).Select(i => (byte)i).ToArray(), 9, 1, 0, 0, 0);
            int state = -1;
            Protocol.DataPacketStruct packet = default;
            for (int at = 0; at < frame.Length; at += 20)
            {
                // Every piece before the last must leave the state not OK; only the final piece
                // completes the frame.
                Assert.NotEqual(Protocol.State_OK, state);
                packet = protocol.PripareDataForRead(frame.Skip(at).Take(20).ToArray(), out state);
            }
            Assert.Equal(Protocol.State_OK, state);
            Assert.Equal(60, packet.Data.Length);
            Assert.Equal((byte)59, packet.Data[59]);
        }

        [Fact]
        public void BadCrcGivesError()
        {
            byte[] frame = protocol.PripareDataForSend(new byte[] { 10, 20 }, 3, 0, 0, 0, 0);
            // With the 9 header bytes before it, index 9 is the first data byte; inverting it
            // makes the CRC disagree.
            frame[9] ^= 0xFF;

            protocol.PripareDataForRead(frame, out int state);

            Assert.Equal(Protocol.State_ERROR, state);
        }

        [Fact]
        public void BytesAfterTheEndAndAnOverlongFrameLeaveTheNextFrameReadable()
        {
            byte[] frame = protocol.PripareDataForSend(new byte[] { 1, 2 }, 3, 0, 0, 0, 0);
            // The five extra bytes are the start of a second copy of the frame; the first frame
            // must still read OK.
            var packet = protocol.PripareDataForRead(frame.Concat(frame.Take(5)).ToArray(), out int state);
            Assert.Equal(Protocol.State_OK, state);
            Assert.Equal(new byte[] { 1, 2 }, packet.Data);

            // A frame longer than the parser takes is dropped.
            protocol.PripareDataForRead(protocol.PripareDataForSend(new byte[995], 4, 0, 0, 0, 0), out state);
            // A 995-byte payload is over the parser's limit and gives NotReady. The short frame
            // read next must still parse OK after both the leftover bytes and the dropped frame.
            Assert.Equal(Protocol.State_NotReady, state);
            packet = protocol.PripareDataForRead(frame, out state);
            Assert.Equal(Protocol.State_OK, state);
            Assert.Equal(new byte[] { 1, 2 }, packet.Data);
        }

        [Fact]
        public void WrongEndByteDropsTheFrame()
        {
            byte[] bad = protocol.PripareDataForSend(new byte[] { 10, 20 }, 3, 0, 0, 0, 0);
            // An end byte other than 0xEE gives NotReady, not ERROR.
            bad[^1] = 0x00;
            protocol.PripareDataForRead(bad, out int state);
            Assert.Equal(Protocol.State_NotReady, state);

            // The parser looks for a new frame afterwards.
            var packet = protocol.PripareDataForRead(protocol.PripareDataForSend(new byte[] { 7 }, 5, 0, 0, 0, 0), out state);
            Assert.Equal(Protocol.State_OK, state);
            // The next frame's command 5 shows the parser started afresh.
            Assert.Equal((ushort)5, packet.Command);
        }
    }
}
