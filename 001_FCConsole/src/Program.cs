/*
 * Takes two file paths, an operator and an optional output path from the command line, passes them
 * to the FC_netlib.FileCalc library as zero-terminated byte strings, and prints a message chosen
 * by the operator. Main gathers the arguments. FileCalculationCommandPrompt reorders the paths for
 * "*", encodes and pins them, and calls fnFCLib. StringToSByte supplies the encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace FC_Console
{
    class Program
    {
        static void Main(string[] args)
        {
            int lngResult = 0;
            string file1Path = string.Empty;
            string calcOperator = string.Empty;
            string file2Path = string.Empty;
            string outFilePath = string.Empty;

            // With fewer than three arguments no work is done, and Main returns without printing
            // anything.
            if (args != null && args.Count() > 2)
            {
                file1Path = args[0].ToString();
                calcOperator = args[1].ToString();
                file2Path = args[2].ToString();

                if (args.Count() > 3)
                {
                    outFilePath = args[3].ToString();
                }

                // The result only matters for "c", where 1, 2 and 3 each select a message; any
                // other value prints nothing.
                lngResult = FileCalculationCommandPrompt(file1Path, calcOperator, file2Path, outFilePath, string.Empty);

                switch (calcOperator)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "d":
                    case "b":
                        Console.WriteLine("Operation Complete.");
                        break;
                    case "c":
                        if (lngResult == 1)
                        {
                            Console.WriteLine("File1 is bigger.");
                        }
                        if (lngResult == 2)
                        {
                            Console.WriteLine("File2 is bigger.");
                        }
                        if (lngResult == 3)
                        {
                            Console.WriteLine("File1 is equal to File2.");
                        }
                        break;
                    default:
                        break;
                }

                // The exit code is 0 whatever the library returned.
                Environment.Exit(0);
            }
        }

        private unsafe static int FileCalculationCommandPrompt(string ArgIn1, string ArgIn2, string ArgIn3, string ArgIn4,
                                                      string ArgIn5)
        {
            FC_netlib.FileCalc fc = new FC_netlib.FileCalc();

            int result = 0;

            string arg1 = ArgIn1;
            string arg3 = ArgIn3;

            // For "*" the shorter file goes first. With File1 of 10 bytes and File2 of 4 bytes,
            // the library receives File2 then File1; equal lengths keep the given order.
            if (ArgIn2 == "*")
            {
                FileInfo f1 = new FileInfo(ArgIn1);
                FileInfo f3 = new FileInfo(ArgIn3);

                long f1Length = f1.Length;
                long f3Length = f3.Length;

                if (f1Length > f3Length)
                {
                    arg1 = ArgIn3;
                    arg3 = ArgIn1;
                }
            }

            sbyte[] arrArg1 = StringToSByte.StringToSbyteArray(arg1);
            sbyte[] arrArg2 = StringToSByte.StringToSbyteArray(ArgIn2);
            sbyte[] arrArg3 = StringToSByte.StringToSbyteArray(arg3);
            sbyte[] arrArg4 = StringToSByte.StringToSbyteArray(ArgIn4);
            sbyte[] arrArg5 = StringToSByte.StringToSbyteArray(ArgIn5);

            // The handler is attached before the call, so any ContinueExecution raised during
            // fnFCLib reaches it.
            fc.ContinueExecution += new FC_netlib.FileCalc.ContinueEventHandler(c_ContinueExecution);

            // An omitted output path, and the always-empty fifth argument, reach the library as
            // empty strings.
            fixed (sbyte* pPath1 = arrArg1)
            {
                fixed (sbyte* pOp = arrArg2)
                {
                    fixed (sbyte* pPath3 = arrArg3)
                    {
                        fixed (sbyte* pOutPath = arrArg4)
                        {
                            fixed (sbyte* pExt = arrArg5)
                            {
                                // Each pointer refers to a pinned array, so the garbage collector
                                // cannot move the bytes while fnFCLib reads them.
                                result = fc.fnFCLib(pPath1, pOp, pPath3, pOutPath, pExt);
                            } 
                        }
                    }
                }    
            }

            return result;
        }

        /// <summary>
        /// Answers true to every call and ignores Location and Size.
        /// </summary>
        static bool c_ContinueExecution(int Location, int Size)
        {
            return true;
        }

    }


    public static class StringToSByte
    {
        public static sbyte[] StringToSbyteArray(string strIn)
        {
            System.Text.ASCIIEncoding asen = new System.Text.ASCIIEncoding();
            // ASCIIEncoding replaces every non-ASCII character with '?', so a path containing such
            // characters reaches the library altered. Each array holds the encoded bytes and the
            // trailing zero that the library reads up to.
            byte[] bta = asen.GetBytes(strIn);
            // BlockCopy never writes the extra element, so it keeps its default of zero. For
            // example, "+" encodes to one byte and yields the two-element array {43, 0}.
            sbyte[] arr = new sbyte[bta.Length + 1];
            Buffer.BlockCopy(bta, 0, arr, 0, bta.Length);
            return arr;
        }
    }
}
