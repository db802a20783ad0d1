/*
 * Exercises each console operation end to end. Every test writes input files into its own
 * temporary folder, runs FCConsole.dll in a child process whose working directory is that folder,
 * and checks the printed message and the files it writes. Inputs are random unsigned little-endian
 * numbers, and expected values come from BigInteger arithmetic on the same bytes, so result files
 * must use that byte order. Dispose removes the folder after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using Xunit;

namespace FileCalculator.Tests
{
    /// <summary>
    /// Runs the built FCConsole as a user does, on files written into a temporary folder.
    /// </summary>
    public class ConsoleTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("fc-tests-");
        /// <summary>
        /// The fixed seed makes every run write the same input bytes, so a failure can be
        /// reproduced.
        /// </summary>
        private readonly Random random = new Random(20261213);

        public void Dispose()
        {
            folder.Delete(true);
        }

        [Fact]
        public void AddWritesTheSumWithItsCarryOut()
        {
            // Both top bytes are large (0xFF + 0xF0 = 0x1EF), so the sum overflows 300 bytes and
            // the carry must appear as a 301st byte.
            BigInteger a = WriteNumber("a.bin", 300, 0xFF);
            BigInteger b = WriteNumber("b.bin", 300, 0xF0);

            Assert.Equal("Operation Complete.", RunConsole("a.bin", "+", "b.bin", "r.bin"));

            Assert.Equal(a + b, ReadNumber("r.bin"));
            Assert.Equal(301, File.ReadAllBytes(PathOf("r.bin")).Length);
        }

        [Fact]
        public void SubtractWritesTheDifferenceOfAShorterFile()
        {
            // The minuend is longer than the subtrahend, so the difference stays positive.
            BigInteger a = WriteNumber("a.bin", 300, 0x10);
            BigInteger b = WriteNumber("b.bin", 200, 0xFF);

            Assert.Equal("Operation Complete.", RunConsole("a.bin", "-", "b.bin", "r.bin"));

            Assert.Equal(a - b, ReadNumber("r.bin"));
        }

        [Fact]
        public void MultiplyWritesTheProductWithTheLongerFileFirst()
        {
            BigInteger a = WriteNumber("a.bin", 300, 0xFF);
            BigInteger b = WriteNumber("b.bin", 120, 0xFF);

            Assert.Equal("Operation Complete.", RunConsole("a.bin", "*", "b.bin", "r.bin"));

            Assert.Equal(a * b, ReadNumber("r.bin"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DivideWritesTheQuotientAndARemainderOnlyWhenNotExact(bool exact)
        {
            // A top byte of 0x01 keeps the 120-byte divisor nonzero.
            BigInteger b = WriteNumber("b.bin", 120, 0x01);
            BigInteger a = WriteNumber("a.bin", 300, 0xFF);
            if (exact)
            {
                // Subtracting the remainder leaves a multiple of b, and the file is rewritten as
                // unsigned little-endian bytes to match the new value.
                a -= a % b;
                File.WriteAllBytes(PathOf("a.bin"), a.ToByteArray(true));
            }

            Assert.Equal("Operation Complete.", RunConsole("a.bin", "/", "b.bin", "r.bin"));

            Assert.Equal(a / b, ReadNumber("r.bin"));
            // The .REM file must appear exactly when the remainder is nonzero.
            Assert.Equal(!exact, File.Exists(PathOf("r.bin.REM")));
            if (!exact)
            {
                Assert.Equal(a % b, ReadNumber("r.bin.REM"));
            }
        }

        /// <summary>
        /// Comparison goes by value, not by length or first byte: {1,0,3} is 0x030001 and beats
        /// 0x020909, and trailing zero bytes do not make a file bigger.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 1, 0, 3 }, new byte[] { 9, 9, 2 }, "File1 is bigger.")]
        [InlineData(new byte[] { 9, 9, 2 }, new byte[] { 1, 0, 3 }, "File2 is bigger.")]
        [InlineData(new byte[] { 7, 200 }, new byte[] { 7, 200, 0, 0 }, "File1 is equal to File2.")]
        public void CompareTellsWhichValueIsBigger(byte[] file1, byte[] file2, string expected)
        {
            File.WriteAllBytes(PathOf("a.bin"), file1);
            File.WriteAllBytes(PathOf("b.bin"), file2);

            // Compare takes no result file, so only the message is checked.
            Assert.Equal(expected, RunConsole("a.bin", "c", "b.bin"));
        }

        [Fact]
        public void BinaryToDecimalWritesTheNumberAsTextToTheThirdFile()
        {
            BigInteger a = WriteNumber("a.bin", 300, 0xFF);

            Assert.Equal("Operation Complete.", RunConsole("a.bin", "d", "a.txt"));

            Assert.Equal(a.ToString(), File.ReadAllText(PathOf("a.txt")));
        }

        [Fact]
        public void DecimalToBinaryWritesTheTextAsBytesToTheThirdFile()
        {
            BigInteger a = BigInteger.Pow(10, 700) + 12345;
            // The text ends with a line ending, which the conversion must accept after the digits.
            File.WriteAllText(PathOf("a.txt"), a + Environment.NewLine);

            Assert.Equal("Operation Complete.", RunConsole("a.txt", "b", "a.bin"));

            Assert.Equal(a, ReadNumber("a.bin"));
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder.FullName, name);
        }

        /// <summary>
        /// Writes length random bytes whose top byte is top, and returns their unsigned value.
        /// </summary>
        private BigInteger WriteNumber(string name, int length, byte top)
        {
            byte[] bytes = new byte[length];
            random.NextBytes(bytes);
            bytes[length - 1] = top;
            File.WriteAllBytes(PathOf(name), bytes);
            return new BigInteger(bytes, true);
        }

        private BigInteger ReadNumber(string name)
        {
            return new BigInteger(File.ReadAllBytes(PathOf(name)), true);
        }

        private string RunConsole(params string[] args)
        {
            // DOTNET_HOST_PATH, when set, names the host that runs the tests; otherwise dotnet is
            // looked up on the path.
            ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                WorkingDirectory = folder.FullName,
            };
            // FCConsole.dll is expected beside the test assembly, and the relative file names in
            // args resolve against the working directory set above.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FCConsole.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process console = Process.Start(start);
            // Standard output is read to its end before waiting, so a full pipe buffer cannot
            // block the child.
            string output = console.StandardOutput.ReadToEnd();
            console.WaitForExit();
            Assert.Equal(0, console.ExitCode);
            // Trimming removes surrounding whitespace such as a line ending, so callers compare
            // the bare message.
            return output.Trim();
        }
    }
}
