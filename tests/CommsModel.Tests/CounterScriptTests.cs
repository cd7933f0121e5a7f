/*
 * Covers the register script grammar without a unit. CounterScriptModel parses a whole script into
 * stacks, checks it, renumbers operands and writes it back, while CounterScriptStack parses a
 * single stack. CountersModel reads "name|script" strings from flash entries and types each
 * register by the shape of its script. The sequential register parser is checked against how many
 * lines it is given and whether any register slot is free.
 */
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Register scripts: stacks of operands (L line, E external input, C register, G, A) and
    /// operators, one stack to each ';', as CounterScriptModel, CounterScriptStack and the register
    /// parsers read and write them.
    /// </summary>
    public class CounterScriptTests
    {
        private const string Build = "42.4.1.600";

        [Fact]
        public void AScriptIsParsedCheckedRenumberedAndWrittenBack()
        {
            var script = new CounterScriptModel();
            // Three stacks, one per ';': two lines with T, G and *, then C0 alone, then C1
            // followed by '-'.
            script.ParseCounterScript("L0,L1,T,G,*;C0;C1,-;");

            Assert.True(script.CheckScriptModel());
            Assert.Equal(3, script.GetNumStacks());
            Assert.Equal(1, script.TotalPersistantStateOperatorCount());
            Assert.True(script.ContainsOperand(CounterScriptOperand.CreateOperandFromString("C1")));
            // Every C1 operand is renumbered to C4, so the written script differs from the parsed
            // one only in that operand. Copy must then produce an equal model.
            script.ChangeAllOperandIndexes(CounterScriptOperand.CreateOperandFromString("C1"), 4);
            Assert.Equal("L0,L1,T,G,*;C0;C4,-;", script.CreateCounterScriptString());
            Assert.Equal(script, CounterScriptModel.Copy(script));
        }

        [Theory]
        [InlineData("L0,&;")]          // a binary operator needs two values
        [InlineData("L0,L1;")]         // two values left over
        [InlineData("L0,!,L1;")]       // and after a unary operator
        [InlineData("L16;")]           // there are 16 lines, L0 to L15
        [InlineData("E10;")]           // and 10 external inputs
        [InlineData("L0,L1,&")]        // no closing ';'
        [InlineData("L0,L1,T,L2,T,L3,T,L4,T,L5,T,L6,T,L7,T,L8,T,L9,T,L10,T,G,*;")] // longer than 55 characters
        public void AMalformedScriptIsRejected(string malformed)
        {
            // Each malformed string must fail both as a whole script and as a single stack. A
            // stack whose parse threw must not then pass CheckStack.
            Assert.Throws<InvalidScriptStackException>(() => new CounterScriptModel().ParseCounterScript(malformed));

            var stack = new CounterScriptStack();
            Assert.Throws<InvalidScriptStackException>(() => stack.ParseStackString(malformed));
            Assert.False(stack.CheckStack());
        }

        [Fact]
        public void RegistersAreTypedByTheirScriptAndABadScriptIsCorrupt()
        {
            var entries = new List<BlackfinFlashEntry>();
            string[] registers = { "In|L0;", "Door|E2;", "Through|L0,L1,T,G,*;", "Either|L0,L1,|,G,*,S;", "Net|C0;C1,-;", "Tamper|A;", "Odd|L0,L1,&;", "Bad|L0,&;", "Mixed|L0,L1,&;C2;" };
            // All 32 register slots get a string entry at 7696 plus the slot. Slots past the
            // listed scripts are given empty strings, and slot 9 reads back as DISABLED.
            for (ushort slot = 0; slot < 32; slot++)
            {
                entries.Add(FlashEntryCreation.CreateStringFlashEntry((ushort)(7696 + slot), slot < registers.Length ? registers[slot] : string.Empty));
            }
            entries.Add(FlashEntryCreation.CreateByteArrayFlashEntry(7680, new byte[] { 1, 3, 1, 1, 1, 1, 1, 1, 1, 0 }));

            var counters = new CountersModel();
            counters.ParseFlashEntries(entries, Build);

            // Odd and Mixed read as CUSTOM, while Bad, whose binary operator lacks a second value,
            // reads as CORRUPT.
            Assert.Equal("BASIC_LINE BASIC_EXTERNAL SEQUENTIAL ALTERNATIVE SUMMATION TAMPER CUSTOM CORRUPT CUSTOM DISABLED",
                string.Join(" ", counters.Counters.Take(10).Select(counter => counter.CounterType)));
            Assert.True(counters.Counters[1].RelayOutputEnabled);
            Assert.Equal(2, BasicExternalCounterParser.ExtractBasicExternalCounterInformation(counters.Counters[1]).ExternalNumber);
            // Only Net refers to the first register through C0, so it is the sole dependant found
            // by a C-type search.
            Assert.Equal(new[] { counters.Counters[4] }, counters.GetDependantCounters(counters.Counters[0], CountersModel.DepedancySearchType.C_TYPE_ONLY));
            // A corrupt register is not written back, so the unit keeps what it has.
            Assert.DoesNotContain(counters.CreateFlashEntries(Build), entry => entry.KeyID == 7696 + 7);
        }

        [Fact]
        public void ASequentialRegisterNeedsTwoLinesAndAFreeSlot()
        {
            var counters = new CountersModel();
            // Every one of the 32 slots is given a register, so a new register has nowhere to go.
            counters.ParseFlashEntries(Enumerable.Range(0, 32).Select(slot => FlashEntryCreation.CreateStringFlashEntry((ushort)(7696 + slot), "R" + slot + "|L0;"))
                .Concat(new[] { FlashEntryCreation.CreateByteArrayFlashEntry(7680, Enumerable.Repeat((byte)1, 32).ToArray()) }).ToList(), Build);
            var lines = new CountLinesModel();
            var info = new SeqCounterParserInfo { CounterName = "Through" };
            info.LineList.Add(new IndividualCountLineModel(7184, Build));

            // With one line the sequential parser throws. With a second line it passes that check
            // but returns null, because no slot is free.
            Assert.Throws<System.InvalidOperationException>(() => SeqCounterParser.CreateSeqCounter(counters, info));
            info.LineList.Add(new IndividualCountLineModel(7185, Build));
            Assert.Null(SeqCounterParser.CreateSeqCounter(counters, info));
        }
    }
}
