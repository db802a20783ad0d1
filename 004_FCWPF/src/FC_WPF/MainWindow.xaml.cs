/*
 * Builds a window where the user chooses an operation and file paths, checks the paths, then runs
 * the calculation on a BackgroundWorker so the window stays responsive. While the library runs it
 * calls c_ContinueExecution, which pushes position and size into two dependency properties on the
 * UI thread and answers with the static ContinueExecuting flag. The Halt button clears that flag.
 * FileCalculation sets the flag before the call and clears it after. When the worker finishes, the
 * controls are re-enabled and a message reports the outcome, or for "c" which file is bigger.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FC_netlib;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls.Primitives;

namespace FC_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registered under the name of the matching CLR property, which wraps it with
        /// GetValue/SetValue.
        /// </summary>
        public static DependencyProperty LocationProperty =
            DependencyProperty.Register("MeterLocationValue", typeof (double), typeof (MainWindow));

        public static DependencyProperty MaxProperty =
            DependencyProperty.Register("MeterMaxValue", typeof (double), typeof (MainWindow));

        public MainWindow()
        {
            InitializeComponent();

            Loaded += MainWindow_Loaded;
            // The meter starts at 0 of 10 until the first progress callback.
            MeterMaxValue = 10;
            MeterLocationValue = 0;
            // Saved in a static property so the progress callback can reach this window.
            MainWindowRef = this;
            ControlsEnabled(true);
        }

        public double MeterMaxValue
        {
            get { return (double) GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public double MeterLocationValue
        {
            get { return (double) GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        private static MainWindow MainWindowRef { get; set; }

        /// <summary>
        /// Written on the UI thread by Halt and by FileCalculation on the worker thread, and read
        /// by the progress callback.
        /// </summary>
        private static bool ContinueExecuting { get; set; }

        /// <summary>
        /// Holds the Tag of the selected combo item, set in SetOperationLabel; it selects
        /// validation, labels and result messages.
        /// </summary>
        private string Operation { get; set; }

        private string File1 { get; set; }

        private string File2 { get; set; }

        private string ResultFile { get; set; }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetOperationLabel();
        }

        /// <summary>
        /// Returns true when the path is unusable and shows a message. Boxes 1 and 2 must name
        /// existing files; box 3, the result, only needs a non-empty path, so "out.txt" that does
        /// not exist yet passes. Any other box number gives a message with no file name.
        /// </summary>
        private bool FileMissing(string path, int box)
        {
            var messageBox = string.Empty;
            bool result = false;
            switch (box)
            {
                case 1:
                    {
                        messageBox = "File1";
                        break;
                    }
                case 2:
                    {
                        messageBox = "File2";
                        break;
                    }
                case 3:
                    {
                        messageBox = "Result File";
                        break;
                    }
            }
            if (String.IsNullOrEmpty(path))
            {
                MessageBox.Show(messageBox + " is missing.", "Missing File");
                result = true;
            }
            else if ((box !=3) && (!File.Exists(path)))
            {
                MessageBox.Show(path + " does not exist.", "Bad File");
                result = true;
            }
            return result;
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            bool BadFile = false;

            File1 = txtFile1Name.Text;
            File2 = txtFile2Name.Text;
            ResultFile = txtFileSave.Text;

            BadFile = BadFile || FileMissing(File1, 1);

            // Arithmetic needs File2 and the result path, "c" needs File2, "d" and "b" need only
            // the result path. With ||, once a check fails the later FileMissing calls are
            // skipped, so at most one message appears.
            switch (Operation)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                    {
                        if (!BadFile)
                        {
                            BadFile = BadFile || FileMissing(File2, 2);
                        }
                        else
                        {
                            BadFile = true;
                        }
                        BadFile = BadFile || FileMissing(ResultFile, 3);
                        break;
                    }
                case "c":
                    {
                        if (!BadFile)
                        {
                            BadFile = BadFile || FileMissing(File2, 2);
                        }
                        else
                        {
                            BadFile = true;
                        }
                        break;
                    }
                case "d":
                case "b":
                    {
                        if (BadFile)
                        {
                            BadFile = true;
                        }
                        else
                            BadFile = BadFile || FileMissing(ResultFile, 3);
                        break;
                    }
            }
            if (!BadFile)
            {
                // The worker reads the File1, File2, ResultFile and Operation properties, so input
                // is disabled until it completes.
                ControlsEnabled(false);
                var bw = new BackgroundWorker();
                bw.DoWork += bw_DoWork;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync();
                bw.WorkerSupportsCancellation = true;
                bw.CancelAsync();
            }
        }

        /// <summary>
        /// The status panel is enabled exactly when the inputs are not.
        /// </summary>
        private void ControlsEnabled(bool IsEnabled)
        {
            cbOperation.IsEnabled = IsEnabled;
            docFile1.IsEnabled = IsEnabled;
            docFile2.IsEnabled = IsEnabled;
            docFileSave.IsEnabled = IsEnabled;
            docOperation.IsEnabled = IsEnabled;
            docStatus.IsEnabled = !IsEnabled;
        }

        /// <summary>
        /// Runs on the UI thread; e.Result holds the int set in bw_DoWork. For "c", 1, 2 and 3 each
        /// map to a message and any other value shows none.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ControlsEnabled(true);
            switch (Operation)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                case "d":
                case "b":
                    {
                        MessageBox.Show("Operation Complete.");
                        break;
                    }
                case "c":
                    {
                        if ((int)e.Result == 1)
                            MessageBox.Show("File1 is bigger.");
                        if ((int)e.Result == 2)
                            MessageBox.Show("File2 is bigger.");
                        if ((int)e.Result == 3)
                            MessageBox.Show("File1 is equal to File2.");
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on a pool thread with the paths captured at the Execute click.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            int iRetVal = FileCalculation(File1, Operation, File2, ResultFile, string.Empty);

            e.Result = iRetVal;
        }

        /// <summary>
        /// Prepares arguments like App.FileCalculationCommandPrompt, but brackets the library call
        /// with the halt flag.
        /// </summary>
        private int FileCalculation(string ArgIn1, string ArgIn2, string ArgIn3, string ArgIn4, string ArgIn5)
        {
            FileCalc FC = new FileCalc();
            int iRetVal;
            string File1 = ArgIn1;
            string File2 = ArgIn3;

            // For "*" the shorter file goes first: lengths 500 and 200 swap the paths.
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
            // For "d" and "b" the result path goes into the second input slot and the output slot
            // is left empty.
            if ((ArgIn2 == "b") || (ArgIn2 == "d"))
            {
                File2 = ArgIn4;
                ArgIn4 = string.Empty;
            }

            SByte[] InFile1 = StringToSByte.StringToSbyteArray(File1);
            SByte[] Operation = StringToSByte.StringToSbyteArray(ArgIn2);
            SByte[] InFile2 = StringToSByte.StringToSbyteArray(File2);
            SByte[] OutFile = StringToSByte.StringToSbyteArray(ArgIn4);
            SByte[] Misc = StringToSByte.StringToSbyteArray(ArgIn5);

            // Reset here so a Halt pressed during an earlier run does not stop this one.
            ContinueExecuting = true;

            FC.ContinueExecution += c_ContinueExecution;

            unsafe
            {
                // Pinning keeps the byte arrays in place for the whole native call.
                fixed (SByte* ArgInPtr1 = InFile1, ArgInPtr2 = Operation, ArgInPtr3 = InFile2, ArgInPtr4 = OutFile, ArgInPtr5 = Misc)
                {
                    iRetVal = FC.fnFCLib(ArgInPtr1, ArgInPtr2, ArgInPtr3, ArgInPtr4, ArgInPtr5);
                }
            }

            ContinueExecuting = false;
            return iRetVal;
        }

        private bool c_ContinueExecution(int Location, int Size)
        {
            // Dependency properties may only be set on the window's thread, so the update is run
            // there and Invoke waits for it; e.g. Location 250 and Size 1000 put the meter at a
            // quarter of its range.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                new System.Action(
                    delegate
                    {
                        MainWindowRef.MeterMaxValue = Size;
                        MainWindowRef.MeterLocationValue = Location;
                    }));

            // After Halt this answers false at the next callback.
            return ContinueExecuting;
        }

        private void btnHalt_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the flag; the running call sees it at its next progress callback.
            ContinueExecuting = false;
        }

        private void cbOperation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetOperationLabel();
        }

        private void SetOperationLabel()
        {
            var mySelectedItem = cbOperation.SelectedItem as ComboBoxItem;
            // Operation is updated even while lblOperation is still null.
            Operation = mySelectedItem.Tag.ToString();

             if (lblOperation != null)
            {
                // Arithmetic shows both File2 and the result panel, "c" hides the result panel,
                // "d" and "b" hide File2.
                switch (Operation)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                        {
                            lblOperation.Content = "File1 " + Operation + " File2 = Result File";
                            docFile2.Visibility = Visibility.Visible;
                            docFileSave.Visibility = Visibility.Visible;
                            break;
                        }
                    case "c":
                        {
                            lblOperation.Content = "Compare File1 to File2";
                            docFile2.Visibility = Visibility.Visible;
                            docFileSave.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case "d":
                        {
                            lblOperation.Content = "Convert File1 from Binary to Decimal Result File.";
                            docFile2.Visibility = Visibility.Collapsed;
                            docFileSave.Visibility = Visibility.Visible;
                            break;
                        }
                    case "b":
                        {
                            lblOperation.Content = "Convert File1 from Decimal to Binary Result File.";
                            docFile2.Visibility = Visibility.Collapsed;
                            docFileSave.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
        }

        private void btnFile1Browse_Click(object sender, RoutedEventArgs e)
        {
            txtFile1Name.Text = GetOpenFilePath();
        }

        /// <summary>
        /// If the dialog is cancelled FileName stays empty, so the text box is cleared.
        /// </summary>
        private string GetOpenFilePath()
        {
            var selectedFile = string.Empty;
            var dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.DefaultExt = (string)".*";
            dlg.Filter = "All Files (.*)|*.*";

            dlg.ShowDialog();

            selectedFile = dlg.FileName;

            return selectedFile;
        }

        private void btnFile2Browse_Click(object sender, RoutedEventArgs e)
        {
            txtFile2Name.Text = GetOpenFilePath();
        }

        private void btnFileSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            // As with the open dialog, cancelling leaves FileName empty and clears the result
            // path.
            sfd.ShowDialog();

            txtFileSave.Text = sfd.FileName;
        }

        private void btnOpenHelp_Click(object sender, RoutedEventArgs e)
        {
            wpfHelpProvider.ShowZendatiaHelp(this);
        }
    }
}
