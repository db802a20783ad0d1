/*
 * Treats files as big integers: the "+", "-", "*" and "/" operations combine the raw bytes of two
 * files and write the result as bytes to ResultPath, while "c" only compares them. "b" turns
 * File1's decimal text into bytes, and "d" writes File1's value as decimal text.
 */
using System.Numerics;
using System.IO;

namespace FileCalc {
    public static class FileCalc {
        //--main method
        public static int FileCalculation(string File1Path, string Operation, string File2Path, string ResultPath) {
            int result = 0;
            byte[] Arr1;
            byte[] Arr2;
            byte[] Arr3;
            byte[] Arr4;
            string x;
            BigInteger Int1 = 0;
            BigInteger Int2 = 0;
            BigInteger Int3 = 0;
            BigInteger Remainder = 0;
            // Both files are read only for the two-operand operations. new BigInteger(byte[])
            // reads the bytes as little-endian two's complement, so an empty file is zero.
            if (Operation == "+" || Operation == "-" || Operation == "*" || Operation == "/" || Operation == "c") {
                Arr1 = File.ReadAllBytes(File1Path);
                Int1 = new BigInteger(Arr1);
                Arr2 = File.ReadAllBytes(File2Path);
                Int2 = new BigInteger(Arr2);
            }
            switch (Operation) {
                case "+":
                    Int3 = BigInteger.Add(Int1, Int2);
                    break;
                case "-":
                    Int3 = BigInteger.Subtract(Int1, Int2);
                    break;
                case "*":
                    Int3 = BigInteger.Multiply(Int1, Int2);
                    break;
                case "/":
                    // Division truncates toward zero, so 7/2 gives 3. A zero second file throws
                    // DivideByZeroException.
                    Int3 = BigInteger.Divide(Int1, Int2);
                    break;
                case "b":
                    x = File.ReadAllText(File1Path);
                    Int3 = BigInteger.Parse(x);
                    break;
                case "d":
                    Arr1 = File.ReadAllBytes(File1Path);
                    Int1 = new BigInteger(Arr1);
                    x = Int1.ToString();
                    File.WriteAllText(ResultPath, x);
                    break;
                case "c":
                    //--equal
                    if (Int1 == Int2)
                        result = 3;
                    //--file1 > file2
                    else if (Int1 > Int2)
                        result = 1;
                    //--file1 < file2
                    else
                        result = 2;
                    break;
            }
            // An unrecognized operation also reaches this block and writes Int3, still zero, as a
            // single zero byte.
            if (Operation != "c" && Operation != "d") {
                Arr3 = Int3.ToByteArray();
                File.WriteAllBytes(ResultPath, Arr3);
                if (Operation == "/") {
                    Remainder = Int1 % Int2;
                    // The remainder takes the dividend's sign. For -7/2 it is -1, so no .REM file
                    // is written.
                    if (Remainder > 0) {
                        Arr4 = Remainder.ToByteArray();
                        File.WriteAllBytes(ResultPath + ".REM", Arr4);
                    }
                }
            }
            // Nonzero only for "c".
            return (result);
        }
    }
}
