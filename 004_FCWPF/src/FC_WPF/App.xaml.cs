/*
 * When started with at least three command-line arguments, runs one file operation without the
 * normal startup path, prints a console message and exits the process; otherwise defers to normal
 * WPF startup. The arguments are read as first file, operation symbol, second file and an optional
 * output path. FileCalculationCommandPrompt reorders them for some operations, turns each into a
 * zero-terminated ASCII byte array and passes pinned pointers to FileCalc.fnFCLib. Its progress
 * callback always answers true, so nothing here can stop a run.
 */
using System;
using System.Linq;
using System.Windows;

namespace FC_WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            int FCReturn;
            String Arg1 = string.Empty;
            String Arg2 = string.Empty;
            String Arg3 = string.Empty;
            String Arg4 = string.Empty;

            // Three arguments are the minimum, e.g. "a.txt + b.txt out.txt"; with two or fewer the
            // application starts normally.
            if ((e.Args != null) && (e.Args.Count() > 2))
            {
                Arg1 = e.Args[0].ToString();
                Arg2 = e.Args[1].ToString();
                Arg3 = e.Args[2].ToString();
                if (e.Args.Count() > 3)
                {
                    Arg4 = e.Args[3].ToString();
                }

                // The fifth string handed to the library is always empty here.
                FCReturn = FileCalculationCommandPrompt(Arg1, Arg2, Arg3, Arg4, string.Empty);
                // The returned value is only read for "c"; an operation outside these cases prints
                // nothing.
                switch (Arg2)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "d":
                    case "b":
                        {
                            Console.WriteLine("Operation Complete.");
                            break;
                        }
                    case "c":
                        {
                            if (FCReturn == 1)
                                Console.WriteLine("File1 is bigger.");
                            if (FCReturn == 2)
                                Console.WriteLine("File2 is bigger.");
                            if (FCReturn == 3)
                                Console.WriteLine("File1 is equal to File2.");
                            break;
                        }
                }
                // The process exit code is 0 whatever the library returned.
                Environment.Exit(0);
            }
            else
            {
                base.OnStartup(e);
            }
        }

        private int FileCalculationCommandPrompt(string ArgIn1, string ArgIn2, string ArgIn3, string ArgIn4, string ArgIn5)
        {
            FC_netlib.FileCalc FC = new FC_netlib.FileCalc();
            int iRetVal;
            string File1 = ArgIn1;
            string File2 = ArgIn3;

            // For "*" the shorter file goes first: lengths 500 and 200 swap the two paths, while
            // equal lengths keep the order. FileInfo.Length throws if a file does not exist.
            if (ArgIn2 == "*")
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(ArgIn1);
                System.IO.FileInfo fi2 = new System.IO.FileInfo(ArgIn3);

                long lengthFile1 = fi.Length;
                long lengthFile2 = fi2.Length;

                if (lengthFile1 > lengthFile2)
                {
                    File1 = ArgIn3;
                    File2 = ArgIn1;
                }
            }
            // For "d" and "b" the fourth argument is moved into the second input slot and the
            // output slot becomes empty, so the third argument is not passed on.
            if ((ArgIn2 =="b") || (ArgIn2 == "d"))
            {
                File2 = ArgIn4;
                ArgIn4 = string.Empty;
            }

            // An empty string becomes a single zero byte.
            sbyte[] InFile1 = StringToSByte.StringToSbyteArray(File1);
            sbyte[] Operation = StringToSByte.StringToSbyteArray(ArgIn2);
            sbyte[] InFile2 = StringToSByte.StringToSbyteArray(File2);
            sbyte[] OutFile = StringToSByte.StringToSbyteArray(ArgIn4);
            sbyte[] Misc = StringToSByte.StringToSbyteArray(ArgIn5);

            FC.ContinueExecution += c_ContinueExecution;

            unsafe
            {
                // Pinning keeps the arrays from moving while the library holds their addresses;
                // the pointers are valid only inside this block.
                fixed (sbyte* ArgInPtr1 = InFile1, ArgInPtr2 = Operation, ArgInPtr3 = InFile2, ArgInPtr4 = OutFile, ArgInPtr5 = Misc)
                {
                    iRetVal = FC.fnFCLib(ArgInPtr1, ArgInPtr2, ArgInPtr3, ArgInPtr4, ArgInPtr5);
                }
            }

            return iRetVal;
        }

        /// <summary>
        /// Always returns true and ignores both values.
        /// </summary>
        private bool c_ContinueExecution(int Location, int Size)
        {
            return true;
        }
    }
}
