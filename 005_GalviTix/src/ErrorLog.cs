using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace GalviTix
{
    /// <summary>
    /// Contains routines for creating a log a error messages.
    /// </summary>
    static internal class ErrorLog
    {
        /// <summary>
        /// Writes errors to a log file and displays the error to the user.
        /// </summary>
        /// <param name="objException">Object containing the details of the error.</param>
        /// <param name="MethodName">Name of the method where the error occured.</param>
        internal static void WriteErrorLog(Exception objException, string MethodName)
        {
            // The log file sits beside the executing assembly and is named after it, so each
            // assembly using this class keeps its own log.
            StreamWriter writer;            
            string strFilePath;
            string strAssemblyLocation = Assembly.GetExecutingAssembly().Location;            
            string strMessage = "An error has occured in " + strAssemblyLocation + ".  Please save your progress and re-start Visual Studio.";

            // The log is opened for append, so entries from earlier failures are kept and each new
            // entry starts after a blank line.
            strFilePath = strAssemblyLocation + "_ErrorLog.txt";
            try
            {
                //create a stream for writing error log information to a file
                writer = new StreamWriter(strFilePath, true); //open for append
                //log the error information                
                writer.WriteLine("");
                writer.WriteLine("Method     : " + MethodName);
                writer.WriteLine("Time     : " + System.DateTime.Now.ToString());
                writer.WriteLine("Error    : " + objException.Message);
                writer.WriteLine("Stack    : " + objException.StackTrace);
                writer.WriteLine("Source   : " + objException.Source);
                // An exception that was never thrown has no TargetSite, and its target is left
                // blank. A failure while writing falls through to the catch below, which shows
                // both messages.
                writer.WriteLine("Target   : " + objException.TargetSite?.Name);

                // The writer is flushed and closed before the message box appears, so the entry is
                // on disk while the modal box is waiting.
                writer.Flush();
                writer.Close();                                

                //show a message box to the user
                MessageBox.Show(strMessage + "  This error has been logged to: " + strFilePath, "Error In: " + strAssemblyLocation, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception err)
            {                
                //exception occured while logging the error messages
                strMessage = "  Error: " + objException.Message +
                " Logging Error: " + err.Message;
                //show a message box to the user
                MessageBox.Show(strMessage, "Error In: " + strAssemblyLocation, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

    }
}
