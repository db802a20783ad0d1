/*
 * Calls the library entry point directly, the way both front ends do. Each test converts paths and
 * the operation to zero-terminated sbyte arrays, pins them, and passes the pointers to fnFCLib. A
 * FileCalc instance's ContinueExecution handler decides whether the run goes on, and both a false
 * answer and a missing handler make the call return -1 with no result file. One test also checks
 * FileCalculation's division on the same inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using FC_Console;
using Xunit;

namespace FileCalculator.Tests
{
    /// <summary>
    /// Calls FC_netlib's fnFCLib as both programs do, and 002's FileCalculation.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("fc-tests-");

        public LibraryTests()
        {
            // a.bin holds 0x7FFF1234 and b.bin holds 0x0321, little-endian.
            File.WriteAllBytes(PathOf("a.bin"), new byte[] { 0x34, 0x12, 0xFF, 0x7F });
            File.WriteAllBytes(PathOf("b.bin"), new byte[] { 0x21, 0x03 });
        }

        public void Dispose()
        {
            folder.Delete(true);
        }

        [Theory]
        [InlineData("+")]
        [InlineData("-")]
        [InlineData("*")]
        [InlineData("/")]
        public void AHandlerAnsweringFalseStopsTheRunWithNoResult(string operation)
        {
            FC_netlib.FileCalc calc = new FC_netlib.FileCalc();
            // Refusing at the first call must stop every arithmetic operation and leave no result
            // file.
            calc.ContinueExecution += (location, size) => false;

            Assert.Equal(-1, Run(calc, "a.bin", operation, "b.bin", "r.bin"));

            Assert.False(File.Exists(PathOf("r.bin")));
        }

        [Fact]
        public void WithNoHandlerTheRunStopsAtOnce()
        {
            Assert.Equal(-1, Run(new FC_netlib.FileCalc(), "a.bin", "+", "b.bin", "r.bin"));

            Assert.False(File.Exists(PathOf("r.bin")));
        }

        [Fact]
        public void TheHandlerIsToldTheProgressOfEachByte()
        {
            List<(int Location, int Size)> calls = new List<(int Location, int Size)>();
            FC_netlib.FileCalc calc = new FC_netlib.FileCalc();
            calc.ContinueExecution += (location, size) =>
            {
                calls.Add((location, size));
                return true;
            };

            Assert.Equal(0, Run(calc, "a.bin", "+", "b.bin", "r.bin"));

            // With the 4-byte a.bin and an always-true handler, the handler sees locations 0 to 3,
            // each with size 3.
            Assert.Equal(new[] { (0, 3), (1, 3), (2, 3), (3, 3) }, calls);
        }

        [Fact]
        public void EachStringEndsWithTheZeroThatTheLibraryReadsUpTo()
        {
            // The conversion appends a 0 after the characters, the terminator the library reads up
            // to.
            Assert.Equal(new sbyte[] { (sbyte) 'a', (sbyte) '.', (sbyte) 'b', 0 }, StringToSByte.StringToSbyteArray("a.b"));
        }

        [Fact]
        public void AZeroDivisorThrows()
        {
            // Two zero bytes give a divisor whose value is zero, rather than an empty file.
            File.WriteAllBytes(PathOf("z.bin"), new byte[] { 0, 0 });
            FC_netlib.FileCalc calc = new FC_netlib.FileCalc();
            calc.ContinueExecution += (location, size) => true;

            Assert.Throws<DivideByZeroException>(() => Run(calc, "a.bin", "/", "z.bin", "r.bin"));
        }

        [Fact]
        public void FileCalculationWritesTheQuotientAndRemainder()
        {
            // 0x7FFF1234 is 2147422772 and 0x0321 is 801, so the quotient is 2680927 and the
            // remainder 245.
            Assert.Equal(0, global::FileCalc.FileCalc.FileCalculation(PathOf("a.bin"), "/", PathOf("b.bin"), PathOf("r.bin")));

            Assert.Equal(new BigInteger(0x7FFF1234 / 0x0321), new BigInteger(File.ReadAllBytes(PathOf("r.bin"))));
            Assert.Equal(new BigInteger(0x7FFF1234 % 0x0321), new BigInteger(File.ReadAllBytes(PathOf("r.bin.REM"))));
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder.FullName, name);
        }

        private unsafe int Run(FC_netlib.FileCalc calc, string file1, string operation, string file2, string result)
        {
            // fixed pins each array so the pointers stay valid while fnFCLib runs.
            fixed (sbyte* pPath1 = StringToSByte.StringToSbyteArray(PathOf(file1)),
                pOp = StringToSByte.StringToSbyteArray(operation),
                pPath3 = StringToSByte.StringToSbyteArray(PathOf(file2)),
                pOutPath = StringToSByte.StringToSbyteArray(PathOf(result)),
                pExt = StringToSByte.StringToSbyteArray(string.Empty))
            {
                return calc.fnFCLib(pPath1, pOp, pPath3, pOutPath, pExt);
            }
        }
    }
}
