namespace FC_netlib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// State shared by fnFCLib, Divide, Mult and Adder for one calculation. Numbers are unsigned
    /// and little-endian, byte 0 lowest, and the shifts and Complement work on InputSize bytes.
    /// </summary>
    internal static unsafe class NativeModule
    {
        public static byte* File1;
        public static byte* File2;
        public static byte* TempF1;
        public static byte* DivResult;
        public static string Op;
        public static int Size;
        public static int SizeSig;
        public static int InputSize;
        public static int Bit;
        public static int Div;
        public static int ByteShift;
        public static int BitShift;
        public static int DivSize;
        public static int DivPosition;
        public static int DivIndex;
        public static int MultCount;
        public static int MultIndex;
        public static int BitIndex;

        /// <summary>
        /// Returns size zeroed bytes of unmanaged memory, freed with NativeMemory.Free.
        /// </summary>
        public static void* Allocate(uint size)
        {
            return NativeMemory.AllocZeroed(size);
        }

        /// <summary>
        /// Doubles the number; the top bit of byte InputSize - 1 is lost.
        /// </summary>
        public static void ShiftLeft(byte* number)
        {
            for (int i = InputSize - 1; i > 0; i--)
            {
                number[i] = (byte) ((number[i] << 1) | (number[i - 1] >> 7));
            }
            number[0] = (byte) (number[0] << 1);
        }

        /// <summary>
        /// Halves the number; bit 0 of byte 0 is lost.
        /// </summary>
        public static void ShiftRight(byte* number)
        {
            for (int i = 0; i < InputSize - 1; i++)
            {
                number[i] = (byte) ((number[i] >> 1) | (number[i + 1] << 7));
            }
            number[InputSize - 1] = (byte) (number[InputSize - 1] >> 1);
        }

        /// <summary>
        /// Inverts every bit of the number.
        /// </summary>
        public static void Complement(byte* number)
        {
            for (int i = 0; i < InputSize; i++)
            {
                number[i] = (byte) ~number[i];
            }
        }
    }
}
