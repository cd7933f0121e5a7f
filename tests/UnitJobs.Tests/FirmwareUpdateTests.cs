using System.Collections.Generic;
using System.Linq;
using CommsModel;
using CommsModel.Tests;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using Xunit;

namespace UnitJobs.Tests
{
    /// <summary>Firmware update: init, erase, blocks, commit, status, read back and abort tasks against a stand-in unit.</summary>
    public class FirmwareUpdateTests : IClassFixture<UnitLink>
    {
        private const uint Start = 0x00040000;
        private const ushort BlockSize = 1024;

        private readonly UnitLink link;

        public FirmwareUpdateTests(UnitLink link)
        {
            this.link = link;
        }

        private static ProgramInitCommsTask Init(byte[] image)
        {
            return new ProgramInitCommsTask
            {
                Version = new VirtualBlackfin.FirmwareVersion { Build = 7, Major = 3, Minor = 12, Revision = 5 },
                StartAddress = Start,
                Size = (uint)image.Length,
                BlockSize = BlockSize,
                Timestamp = 1700000000,
                Checksum = 0x1234,
                Comments = "test image",
            };
        }

        private static ProgramBlockCommsTask Block(byte[] image, int index)
        {
            // Block i covers bytes i·1024 to i·1024+1023, and Take shortens the last one, so a
            // 2500-byte image gives blocks of 1024, 1024 and 452 bytes.
            return new ProgramBlockCommsTask { Index = (ushort)index, Data = image.Skip(index * BlockSize).Take(BlockSize).ToArray() };
        }

        [Fact]
        public void AnImageSentInBlocksAndCommittedIsTheImageTheUnitHolds()
        {
            byte[] image = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7 + 3)).ToArray();
            // The erase covers the three block addresses 0x40000, 0x40400 and 0x40800.
            var tasks = new List<ICommsTask> { Init(image), new ProgramEraseCommsTask { BlockAddresses = new List<uint> { Start, Start + BlockSize, Start + 2 * BlockSize } } };
            tasks.AddRange(Enumerable.Range(0, 3).Select(i => Block(image, i)));
            var get = new ProgramGetCommsTask { StartAddress = Start + 100, Length = 64 };
            // Eight tasks in all; the read-back asks for 64 bytes at Start + 100.
            tasks.AddRange(new ICommsTask[] { new ProgramCommitCommsTask(), new ProgramStatusCommsTask(), get });

            QueueOutcome outcome = this.link.Execute(this.link[1], tasks.ToArray());

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            // All seven tasks before the read-back must report Ok.
            Assert.All(tasks.Take(7), t => Assert.Equal(ProgramStatusCommsTaskResultPayload.ProgramStatus.Ok, outcome.Payload<ProgramStatusCommsTaskResultPayload>(t).Status));
            // The read-back must equal image bytes 100 to 163.
            Assert.Equal(image.Skip(100).Take(64), outcome.Payload<ProgramStatusCommsTaskResultPayload>(get).BlockData);
            StandInUnit unit = this.link.Unit(1);
            Assert.Equal(image, unit.FirmwareImage);
            Assert.Equal("test image", unit.FirmwareComment);
        }

        [Fact]
        public void AnAbortedUpdateLeavesTheOldImage()
        {
            StandInUnit unit = this.link.Unit(2);
            byte[] old = unit.FirmwareImage;
            byte[] image = Enumerable.Repeat((byte)0x5A, 2048).ToArray();
            var abort = new ProgramAbortCommsTask();

            QueueOutcome outcome = this.link.Execute(this.link[2], Init(image), Block(image, 0), abort);

            Assert.Equal(CommsTaskResult.PASS, outcome.Result);
            Assert.Equal(ProgramStatusCommsTaskResultPayload.ProgramStatus.Ok, outcome.Payload<ProgramStatusCommsTaskResultPayload>(abort).Status);
            // Same instance: the abort must not replace the stored image array.
            Assert.Same(old, unit.FirmwareImage);
            Assert.False(unit.Programming);
        }

        [Fact]
        public void ACommitWithBlocksMissingIsRefused()
        {
            byte[] image = Enumerable.Repeat((byte)0x11, 2048).ToArray();
            var commit = new ProgramCommitCommsTask();

            // 2048 bytes make two blocks and only block 1 is sent, so block 0 is missing at
            // commit. The abort that follows leaves unit 2, which the fixture shares, out of
            // programming, as the abort test shows.
            QueueOutcome outcome = this.link.Execute(this.link[2], Init(image), Block(image, 1), commit, new ProgramAbortCommsTask());

            Assert.Equal(ProgramStatusCommsTaskResultPayload.ProgramStatus.Error, outcome.Payload<ProgramStatusCommsTaskResultPayload>(commit).Status);
        }
    }
}
