/*
 * Appends timestamped lines to a per-day log file in a ZKStronaSync folder under %appdata%, and
 * reads that file back. WriteLine picks the file name once per instance through
 * SetLogFilePathAsync, which creates the folder and an empty file if needed.
 * OdczytajZawartoscPliku recomputes the name on every call. SaveEnovaError writes the text that
 * GetErrors builds from an exception chain.
 */
using Soneta.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    public class LogDoPliku
    {
        public string LogFileName { get; set; } = string.Empty;
        private const string LogFilePath =
            @"%appdata%/ZKStronaSync";

        private string FilePath { get; set; }

        [DebuggerStepThrough]
        private bool CheckDirectory()
        {
            // Always returns true; a failure to create the folder surfaces as an exception
            // instead.
            if (!Directory.Exists(Environment.ExpandEnvironmentVariables(LogFilePath)))
            {
                Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(LogFilePath));
            }

            return true;
        }

        private async Task SetLogFilePathAsync()
        {
            // One file per day; the name uses the short date format of the current culture, so it
            // varies with regional settings; slashes become dashes so the date cannot split the path.
            LogFileName = "Log_" + DateTime.Today.ToShortDateString().Replace('/', '-') + ".log";
            string filePathTmp = Environment.ExpandEnvironmentVariables(Path.Combine(LogFilePath, LogFileName));

            if (CheckDirectory())
            {
                if (!File.Exists(filePathTmp))
                {
                    // Close releases the handle from File.Create at once, so the later append in
                    // WriteLine is not blocked.
                    File.Create(filePathTmp).Close();
                    // Polls every 10 ms until the file is visible.
                    while (!File.Exists(filePathTmp))
                    {
                        await Task.Delay(10).ConfigureAwait(false);
                    }
                }
                FilePath = filePathTmp;
            }
        }

        [DebuggerStepThrough]
        public void WriteLine(string message)
        {
            try
            {
                // The path is set only while LogFileName is empty, so one instance keeps writing
                // to the file of the day it first wrote, even after midnight.
                if (string.IsNullOrWhiteSpace(LogFileName))
                {
                    SetLogFilePathAsync().Wait();
                }

                // The file is opened for each line and closed at once, so no handle is held
                // between writes.
                using (FileStream fs = File.Open(FilePath, FileMode.Append, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine($"[{DateTime.Now.ToLongTimeString()}] {message}");
                }
            }
            catch (Exception ex)
            {
                // Any failure, not only a missing folder, is rethrown as a
                // DirectoryNotFoundException naming the folder, with the original exception
                // inside.
                throw new DirectoryNotFoundException("Nie można utwrzyć pliku .log w lokalizacji " + Environment.ExpandEnvironmentVariables(LogFilePath), ex);
            }
        }

        public void SaveEnovaError(Exception e, bool withStack = true)
        {
            WriteLine(GetErrors(e, withStack));
        }

        public string GetErrors(Exception e, bool withStack = true)
        {
            string report = e.Message;

            if (e.InnerException != null)
            {
                // Recurses down the inner exceptions. With two levels the text is "A\r\nINNER: B",
                // then B's stack, then A's stack.
                report += "\r\nINNER: " + this.GetErrors(e.InnerException, withStack);
            }

            if (e.StackTrace != null & withStack)
            {
                report += "\r\nSTACK: " + e.StackTrace;
            }

            return report;
        }

        public string OdczytajZawartoscPliku()
        {
            try
            {
                // Recomputes the name for today, so it reads the current day's file even if
                // WriteLine used an earlier one; a missing file is first created empty.
                SetLogFilePathAsync().Wait();
                using (FileStream fileStream = File.OpenRead(FilePath))
                using (StreamReader streamReader = new StreamReader(fileStream))
                    return streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception("Zła ścieżka do pliku z Logami", ex);
            }

        }
    }
}
