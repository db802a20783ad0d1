/*
 * Does unsigned arithmetic of any size on numbers stored in files as little-endian bytes, and
 * converts or compares such numbers with BigInteger. fnFCLib reads the operands into native
 * buffers held in NativeModule's static fields. Adder, Mult and Divide all work on those shared
 * buffers and counters: Mult and Divide call Adder repeatedly, and subtraction is an add of an
 * operand passed through Complement, with carry-in 1. Progress and cancellation run through the
 * ContinueExecution event. Because the state is static, fnFCLib resets it at the start of each
 * arithmetic call and frees the buffers in a finally block.
 */
namespace FC_netlib
{
    using System;
    using System.IO;
    using System.Numerics;
    using System.Runtime.InteropServices;

    public class FileCalc
    {
        /// <summary>
        /// The arithmetic code polls this event with a position and a total and goes on only while
        /// a handler returns true. Adder polls once per byte, but only for "+" and "-"; Mult polls
        /// once per multiplier byte, and Divide once per quotient bit.
        /// </summary>
        public event ContinueEventHandler ContinueExecution;

        #region Delegates
        /// <summary>
        /// U1 makes the bool cross the native boundary as a single byte when this delegate is
        /// passed or called through interop.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool ContinueEventHandler(int Location, int Size);
        #endregion

        #region Events and Raisers
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_ContinueExecution(int value0, int value1)
        {
            ContinueEventHandler continueExecution = null;
            // Reading the event into a local first means a handler removed after the null check
            // cannot turn the call into a null invocation.
            continueExecution = this.ContinueExecution;
            if (continueExecution != null)
            {
                return continueExecution(value0, value1);
            }
            // With no subscriber the answer is false, so "+", "-", "*" and "/" all stop at their
            // first poll and fnFCLib returns -1.
            return false;
        }
        #endregion

        /// <summary>
        /// Runs one operation on files named by zero-terminated ASCII strings, as StringToSbyteArray
        /// makes them; a null pointer is an empty string. "+", "-", "*" and "/" write to resultFile
        /// (a remainder that is not zero to resultFile + ".REM"), "d" and "b" write to file2, and
        /// "c" writes nothing. Returns 0, for "c" 1, 2 or 3, and -1 when the host cancels.
        /// </summary>
        public unsafe int fnFCLib(sbyte* file1, sbyte* op, sbyte* file2, sbyte* resultFile, sbyte* misc)
        {
            string path1 = new string(file1);
            string path2 = new string(file2);
            string resultPath = new string(resultFile);
            // Op is kept in NativeModule because Adder reads its first character to decide whether
            // to raise progress events.
            NativeModule.Op = new string(op);
            switch (NativeModule.Op)
            {
                case "d":
                    // The bytes are read as an unsigned little-endian number: 01 02 becomes 0x0201
                    // and is written as the text 513.
                    File.WriteAllText(path2, new BigInteger(File.ReadAllBytes(path1), true).ToString());
                    return 0;
                case "b":
                    // This is the reverse of "d": the text 513 gives the bytes 01 02, with no sign
                    // byte because ToByteArray is asked for unsigned output.
                    File.WriteAllBytes(path2, BigInteger.Parse(File.ReadAllText(path1)).ToByteArray(true));
                    return 0;
                case "c":
                    int order = new BigInteger(File.ReadAllBytes(path1), true).CompareTo(new BigInteger(File.ReadAllBytes(path2), true));
                    // Maps CompareTo to 1 when the first file holds the larger number, 2 when it
                    // holds the smaller and 3 when they are equal. For example, the bytes 05 and
                    // 05 00 compare equal, since trailing zero bytes do not change a little-endian
                    // value.
                    return order > 0 ? 1 : order < 0 ? 2 : 3;
                case "+":
                case "-":
                case "*":
                case "/":
                    break;
                default:
                    // An unknown operator does nothing and reports 0, the same as success.
                    return 0;
            }

            byte[] arr1 = File.ReadAllBytes(path1);
            byte[] arr2 = File.ReadAllBytes(path2);
            // Both operands are zero-padded to Size, with one more zero byte for a carry.
            NativeModule.Size = Math.Max(arr1.Length, arr2.Length);
            // SizeSig counts the divisor's bytes up to its last non-zero one. So 05 00 00 gives 1,
            // and an all-zero or empty second file gives 0, which Divide rejects.
            NativeModule.SizeSig = arr2.AsSpan().LastIndexOfAnyExcept((byte) 0) + 1;
            // Bit is the byte count Divide compares from the top down, and InputSize is how many
            // bytes Adder walks; "*" widens the latter.
            NativeModule.Bit = NativeModule.Size;
            NativeModule.InputSize = NativeModule.Size;
            // NativeModule keeps its values between calls, so Div is reset here; Adder stores its
            // final carry only while Div is not 1.
            NativeModule.Div = 0;
            NativeModule.File1 = (byte*) NativeModule.Allocate((uint) NativeModule.Size + 1);
            NativeModule.File2 = (byte*) NativeModule.Allocate((uint) NativeModule.Size + 1);
            // Only "*" and "/" allocate these two; clearing them stops the finally block from
            // freeing pointers left over from an earlier call.
            NativeModule.TempF1 = null;
            NativeModule.DivResult = null;
            arr1.CopyTo(new Span<byte>(NativeModule.File1, arr1.Length));
            arr2.CopyTo(new Span<byte>(NativeModule.File2, arr2.Length));
            try
            {
                switch (NativeModule.Op)
                {
                    case "+":
                        if (this.Adder(NativeModule.File1, NativeModule.File2, 0) == -1)
                        {
                            return -1;
                        }
                        // Writing Size + 1 bytes keeps the carry byte: 01 + FF with Size 1 leaves
                        // 00 01, which is 256.
                        WriteNumber(resultPath, NativeModule.File2, NativeModule.Size + 1);
                        break;
                    case "-":
                        // File2 is passed through Complement and then added into File1 with
                        // carry-in 1. Setting Div to 1 makes Adder drop the carry out of the top
                        // byte, so the result stays within Size bytes of File1.
                        NativeModule.Complement(NativeModule.File2);
                        NativeModule.Div = 1;
                        if (this.Adder(NativeModule.File2, NativeModule.File1, 1) == -1)
                        {
                            return -1;
                        }
                        WriteNumber(resultPath, NativeModule.File1, NativeModule.Size);
                        break;
                    case "*":
                        // The product and the one bit that Mult shifts too far.
                        NativeModule.InputSize = (2 * NativeModule.Size) + 1;
                        NativeModule.TempF1 = (byte*) NativeModule.Allocate((uint) NativeModule.InputSize);
                        if (this.Mult() == -1)
                        {
                            return -1;
                        }
                        WriteNumber(resultPath, NativeModule.TempF1, NativeModule.InputSize);
                        break;
                    case "/":
                        if (this.Divide() == -1)
                        {
                            return -1;
                        }
                        // After Divide, File1 holds what is left of the dividend, so any non-zero
                        // byte in it is a remainder.
                        WriteNumber(resultPath, NativeModule.DivResult, NativeModule.Size);
                        if (new ReadOnlySpan<byte>(NativeModule.File1, NativeModule.Size).ContainsAnyExcept((byte) 0))
                        {
                            WriteNumber(resultPath + ".REM", NativeModule.File1, NativeModule.Size);
                        }
                        break;
                }
            }
            finally
            {
                // The finally block also runs on a -1 return and on a thrown
                // DivideByZeroException, so the buffers are released on every exit from the try.
                NativeMemory.Free(NativeModule.File1);
                NativeMemory.Free(NativeModule.File2);
                NativeMemory.Free(NativeModule.TempF1);
                NativeMemory.Free(NativeModule.DivResult);
            }
            return 0;
        }

        /// <summary>
        /// Writes the first length bytes of the number, less its high zero bytes.
        /// </summary>
        private static unsafe void WriteNumber(string path, byte* number, int length)
        {
            ReadOnlySpan<byte> bytes = new ReadOnlySpan<byte>(number, length);
            // LastIndexOfAnyExcept gives -1 for an all-zero number, so a zero result is written as
            // an empty file; 05 00 00 is written as the single byte 05.
            File.WriteAllBytes(path, bytes.Slice(0, bytes.LastIndexOfAnyExcept((byte) 0) + 1));
        }

        /// <summary>
        /// Performs binary long division of File1 by File2. The divisor is moved to the top of its
        /// buffer and shifted until its top bit is set. On each of DivPosition + 1 steps the
        /// divisor is compared with File1, subtracted when it is not larger, and shifted right,
        /// while DivResult takes one more quotient bit. Example, 13 / 5 with Size 1: 05 becomes A0
        /// after five shifts, so DivPosition is 5, and six steps give quotient 2 and leave 3 in
        /// File1.
        /// </summary>
        private unsafe int Divide()
        {
            byte carry = 0;
            int val;
            NativeModule.ByteShift = 0;
            NativeModule.BitShift = 0;

            /* Preparing the File2 for Divison */
            for (int i = 0; i <= NativeModule.SizeSig; i++)
            {
                NativeModule.File2[NativeModule.Size - i] = NativeModule.File2[NativeModule.SizeSig - i];
            }
            // Clears the bytes left below the divisor, and ByteShift counts them: three in that
            // example.
            for (int i = NativeModule.Size - NativeModule.SizeSig - 1; i >= 0; i--)
            {
                NativeModule.File2[i] = 0;
                NativeModule.ByteShift++;
            }

            /* Justify the divisor until its top bit is set */
            val = 1;
            NativeModule.DivSize = NativeModule.Size;
            // A zero divisor has no bit to bring to the top, so it is refused before the loop.
            if (NativeModule.SizeSig == 0)
            {
                throw new DivideByZeroException();
            }
            while (val != 0)
            {
                byte top = NativeModule.File2[NativeModule.Size - 1];
                if ((top & 0x80) != 0)
                {
                    val = 0;
                }
                else
                {
                    NativeModule.ShiftLeft(NativeModule.File2);
                    NativeModule.BitShift++;
                }
            }
            // DivPosition is the total shift in bits: 3 * 8 + 5 = 29 in that example, since 05
            // needs five shifts. The main loop runs one step more, giving 30 quotient bits, as
            // many as a 32-bit dividend over a 3-bit divisor can need.
            NativeModule.DivPosition = (NativeModule.ByteShift * 8) + NativeModule.BitShift;

            /* Prepare the quotient */
            NativeModule.DivResult = (byte*) NativeModule.Allocate((uint) NativeModule.Size);
            // Zeroes the quotient byte by byte before any bits are shifted into it.
            for (NativeModule.DivIndex = 0; NativeModule.DivIndex <= NativeModule.Size - 1; NativeModule.DivIndex++)
            {
                NativeModule.DivResult[NativeModule.DivIndex] = 0;
            }

            /* Main Loop */
            for (int i = 0; i <= NativeModule.DivPosition; i++)
            {
                if (!raise_ContinueExecution(i, NativeModule.DivPosition))
                {
                    return -1;
                }
                val = 1;
                // MultCount also serves as Adder's bit counter, so it is reset before each
                // compare.
                NativeModule.MultCount = 0;
                while (val != 0)
                {
                    // Scans from byte Bit - 1 down to the highest byte where File1 and the shifted
                    // divisor differ. carry becomes 1 when File1's byte is larger there, meaning
                    // the divisor fits and is subtracted.
                    if (NativeModule.File1[NativeModule.Bit - 1 - NativeModule.MultCount] != NativeModule.File2[NativeModule.Bit - 1 - NativeModule.MultCount])
                    {
                        if (NativeModule.File1[NativeModule.Bit - 1 - NativeModule.MultCount] >= NativeModule.File2[NativeModule.Bit - 1 - NativeModule.MultCount])
                        {
                            carry = 1;
                        }
                        else
                        {
                            carry = 0;
                        }
                        val = 0;
                    }
                    else
                    {
                        NativeModule.MultCount++;
                    }
                    //Dividend and divisor are equal
                    if (NativeModule.MultCount == NativeModule.Size)
                    {
                        val = 0;
                        carry = 1;
                    }
                }

                //Subtract if our carry = 1
                if (carry == 1)
                {
                    // File2 goes through Complement before the add with carry-in 1 and again after
                    // it, before it is shifted right. Adder's result is not checked because with
                    // Op "/" it raises no events and returns 0.
                    NativeModule.Complement(NativeModule.File2);
                    NativeModule.Div = 1;
                    this.Adder(NativeModule.File2, NativeModule.File1, 1);
                    NativeModule.Complement(NativeModule.File2);
                    NativeModule.ShiftRight(NativeModule.File2);

                    /* Compute Quotient */
                    NativeModule.ShiftLeft(NativeModule.DivResult);
                    NativeModule.DivResult[0]++;
                }
                else
                {
                    NativeModule.ShiftRight(NativeModule.File2);
                    /* Compute Quotient */
                    NativeModule.ShiftLeft(NativeModule.DivResult);
                }
            }
            return 0;
        }

        /// <summary>
        /// Multiplies by shift-and-add into TempF1. It walks File1's bytes from index Size down to
        /// 0 and each byte's bits from the top, adding File2 to TempF1 for a set bit and then
        /// shifting TempF1 left. Example, 3 * 2 with Size 1: byte 1 and the six high bits of byte 0
        /// add nothing. Bit 1 then gives 2, shifted to 4, and bit 0 gives 6, shifted to 12. The
        /// final right shift leaves 6.
        /// </summary>
        private unsafe int Mult()
        {
            byte c;

            //Main loop
            for (NativeModule.MultIndex = NativeModule.Size; NativeModule.MultIndex >= 0; NativeModule.MultIndex--)
            {
                // Reports progress from 0 up to Size, once per multiplier byte.
                if (!raise_ContinueExecution(NativeModule.Size - NativeModule.MultIndex, NativeModule.Size))
                {
                    return -1;
                }
                c = NativeModule.File1[NativeModule.MultIndex];
                for (NativeModule.BitIndex = 0; NativeModule.BitIndex <= 7; NativeModule.BitIndex++)
                {
                    //Check if the MSB is 1. If so, do the add
                    if ((c & 0x80) != 0)
                    {
                        // File2 is the first argument, so it is added into TempF1; with Op "*"
                        // Adder raises no events, so its result needs no check.
                        this.Adder(NativeModule.File2, NativeModule.TempF1, 0);
                        NativeModule.ShiftLeft(NativeModule.TempF1);
                    }
                    else
                    {
                        NativeModule.ShiftLeft(NativeModule.TempF1);
                    }
                    c = (byte) (c << 1);
                }
            }
            /* Place the final answer on tempF */
            NativeModule.ShiftRight(NativeModule.TempF1);
            return 0;
        }

        /// <summary>
        /// Adds File1 into File2 in place over InputSize little-endian bytes, bit by bit from the
        /// lowest, starting with the given carry. Each byte is built in val, which starts at 0xFF
        /// and is shifted right once per bit, with a 1 result bit added at 0x80. After eight steps
        /// the starting bits are gone and the first result bit sits at bit 0.
        /// </summary>
        private unsafe int Adder(byte* File1, byte* File2, int carry)
        {
            byte val, file1bit, file2bit;
            //We perform the following for all the chars in the file
            for (int i = 0; i <= NativeModule.InputSize - 1; i++)
            {
                if ((NativeModule.Op[0] == '+') || (NativeModule.Op[0] == '-'))
                {
                    if (!raise_ContinueExecution(i, NativeModule.InputSize - 1))
                    {
                        return -1;
                    }
                }

                /* Grab byte i from input array */
                //Files are padded
                if (i > NativeModule.Size)
                {
                    file1bit = 0;
                }
                else
                {
                    file1bit = File1[i];
                }
                file2bit = File2[i];

                //val is the result of every char
                val = 0xff;
                //Perform for all the bits in a char
                for (NativeModule.MultCount = 0; NativeModule.MultCount <= 7; NativeModule.MultCount++)
                {
                    //Both bits are 1
                    if (((file1bit & 1) != 0) && ((file2bit & 1) != 0))
                    {
                        if (carry == 1)
                        {
                            val = (byte) (val >> 1);
                            val = (byte) (val + 0x80);
                        }
                        else
                        {
                            val = (byte) (val >> 1);
                            carry = 1;
                        }
                    }
                    //XOR
                    else if (((file1bit & 1) != 0) || ((file2bit & 1) != 0))
                    {
                        //carry stays 1, result bit is 0
                        if (carry == 1)
                        {
                            val = (byte) (val >> 1);
                        }
                        //we get a 1 in the result and carry stays 0
                        else
                        {
                            val = (byte) (val >> 1);
                            val = (byte) (val + 0x80);
                            carry = 0;
                        }
                    }
                    //No ones, the carry becomes the result bit
                    else if (carry == 1)
                    {
                        val = (byte) (val >> 1);
                        val = (byte) (val + 0x80);
                        carry = 0;
                    }
                    else
                    {
                        val = (byte) (val >> 1);
                        carry = 0;
                    }
                    file1bit = (byte) (file1bit >> 1);
                    file2bit = (byte) (file2bit >> 1);
                }
                File2[i] = val;
            }
            // The last carry goes to NativeModule.File2 at index Size, whichever buffer was passed
            // as File2; subtraction and division set Div to 1, so it is dropped there.
            if ((carry == 1) && (NativeModule.Div != 1))
            {
                NativeModule.File2[NativeModule.Size] = 1;
            }
            return 0;
        }
    }
}
