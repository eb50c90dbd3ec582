/*
 * Writes timestamped log lines tagged with their source location to a per-process file under the
 * common application data folder, and can also echo them to the console and raise message-box
 * alerts. Each public logging call finds its caller's file and line from the stack and passes the
 * line to LogToFile. Under _fileLock, LogToFile writes the line, or parks it in a ten-slot ring
 * buffer when it is more detailed than LoggingLevel; the buffer is flushed ahead of the next line
 * that is written. The file is opened when first needed and replaced when it nears FileSizeLimit,
 * when midnight passes or after ModuleName changes. Each new file starts with header lines and
 * prunes logs older than DaysToKeepLogs.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace AlriRo
{
    /// <summary>
    /// Static, process-wide logger. The writer, the size counter and the ring buffer are shared by
    /// every thread, so they are used only under _fileLock.
    /// </summary>
    public abstract class Logger
    {
        /// <summary>
        /// Alerts are shown only after AlertLevel has been assigned; ClearAlertLevel turns them off
        /// again without changing _alertLevel.
        /// </summary>
        private static bool _showAlerts;
        private static LoggingLevels _alertLevel;
        /// <summary>
        /// Enum order runs from Error (0) to Verbose (4), and a line is written when its level is
        /// at or below this value. The default Warning writes Error and Warning lines and buffers
        /// the rest.
        /// </summary>
        private static LoggingLevels _loggingLevel = LoggingLevels.Warning;
        /// <summary>
        /// Stored with invalid file-name characters replaced, because it becomes part of the logs
        /// directory name.
        /// </summary>
        private static string _moduleName = "";
        private static int _daysToKeep = 7;

        /// <summary>
        /// Null means no file is open; LogToFile opens one on demand through GetLogFile.
        /// </summary>
        private static StreamWriter _streamWriter = null;
        private static readonly object _fileLock = new object();

        /// <summary>
        /// Ring buffer of the most recent suppressed lines. _anticipationCount counts every line
        /// added since the last flush, not only those still held, and its value modulo 10 is the
        /// next slot to overwrite.
        /// </summary>
        private static readonly string[] _anticipationLines = new string[10];
        private static int _anticipationCount = 0;

        /// <summary>
        /// The midnight after the file was opened; once reached, LogFileIsValid fails and the next
        /// write starts a new file.
        /// </summary>
        private static DateTime? _expiryTime;
        /// <summary>
        /// Running total of bytes counted by Write for the current file, compared against
        /// FileSizeLimit; reset to zero when the file closes.
        /// </summary>
        private static int _bytesLogged;

        static Logger()
        {
            FileSizeLimit = 5000000;
            // SetDebugLevel is marked Conditional("DEBUG"), so this call exists only in DEBUG
            // builds, where it raises the starting level to Verbose.
            SetDebugLevel();
        }

        /// <summary>
        /// The number of days for which to keep logs, at a maximum. The default is one week.
        /// </summary>
        public static int DaysToKeepLogs
        {
            get { return _daysToKeep; }
            // Passing 1 lets GetSourceRef skip this setter too, so the logged change is attributed
            // to the code that assigned the property.
            set { SetDaysToKeepLogs(value, 1); }
        }

        public static LoggingLevels LoggingLevel
        {
            get { return _loggingLevel; }
            // As with DaysToKeepLogs, the 1 skips this setter so the level-change message names
            // the assigning code.
            set { SetLoggingLevel(value, 1); }
        }

        public static LoggingLevels AlertLevel
        {
            set
            {
                // Also switches alerts on; lines at this level or any more severe one (lower enum
                // value) raise a message box. For example, AlertLevel = Warning alerts on Error
                // and Warning but not on Information.
                _alertLevel = value;
                _showAlerts = true;
            }
        }

        public static void ClearAlertLevel()
        {
            _showAlerts = false;
        }

        /// <summary>
        /// If VsOutputEnabled is true, callls to LogMessage will also produce output such that the message
        /// appears in the VS output window.
        /// </summary>
        public static bool VsOutputEnabled { get; set; }

        public static string ModuleName
        {
            get { return _moduleName; }
            set { SetModuleName(value); }
        }

        public static string CurrentLogFilePath { get; private set; }

        public static string CurrentLogsDirectory
        {
            get { return GetLogsDirectory(); }
        }

        /// <summary>
        /// FileSizeLImit is the maximum size of the current log file, regardless of level.
        /// 5,000,000 (about 5 MB) is the default.
        /// </summary>
        public static int FileSizeLimit { get; private set; }

        public static void CloseLogFile()
        {
            // Monitor locks are reentrant, so GetLogFile, which already holds _fileLock inside
            // LogToFile, can call this without deadlocking.
            lock (_fileLock)
            {
                if (_streamWriter == null)
                {
                    return;
                }

                try
                {
                    // Clearing the path, expiry and byte count together means the next LogToFile
                    // finds no valid file and opens a fresh one whose count starts at zero.
                    CurrentLogFilePath = "";
                    _expiryTime = null;
                    _bytesLogged = 0;
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                    _streamWriter = null;
                }
                catch (Exception)
                {
                    // either the writer was already closed/disposed, or else we have a real problem;
                    // either way, nothing to be done
                }
            }
        }

        public static void LogMessage(LoggingLevels level, string message)
        {
            // Passes 1 so this overload's own frame is skipped as well and the reported source is
            // its caller.
            LogMessage(level, message, 1);
        }

        public static void LogMessage(LoggingLevels level, string message, int skipLevels)
        {
            // we want to skip the frame of LogMessage itself
            skipLevels++;
            // For a call through the two-argument overload, skipLevels arrives as 1 and becomes 2.
            // GetSourceRef then skips 1 + 2 = 3 frames (itself, this method and the overload), so
            // frame 0 is the application's call site.
            try
            {
                string filePath;
                int lineNo;
                GetSourceRef(out filePath, out lineNo, skipLevels);

                // The file step always runs, whatever the alert and console settings; LogToFile
                // decides by level between writing and buffering.
                LogToFile(level, message, filePath, lineNo);

                // Alert and console output ignore LoggingLevel, so a Verbose message still reaches
                // the console when VsOutputEnabled is set, even while the file only buffers it.
                if (_showAlerts && _alertLevel >= level)
                {
                    ShowAlert(level, message, filePath, lineNo);
                }

                LogToConsole(level, message, filePath, lineNo);
            }
            catch (Exception)
            {
                // drop out silently (clearly the logging infrastructure is borken, so what can you do . . .)
            }
        }

        public static void LogError(Exception ex, string description)
        {
            try
            {
                int lineNo;
                string filePath;
                // A skip of 1 passes over this method, so the location is LogError's caller.
                GetSourceRef(out filePath, out lineNo, 1);

                // Logs the whole exception chain and returns its text, which the alert shows with
                // real line breaks rather than the paragraph markers used in the file.
                string loggedString = LogException(ex, description, LoggingLevels.Error, filePath, lineNo);

                if (_showAlerts && _alertLevel >= LoggingLevels.Error)
                {
                    ShowAlert(LoggingLevels.Error, loggedString, filePath, lineNo);
                }
            }
            catch (Exception)
            {
                // drop out silently (clearly the logging infrastructure is borken, so what can you do . . .)
            }
        }

        public static void LogTimingStart(string id)
        {
            // Unlike LogMessage, this method catches nothing, so both these argument errors and
            // any failure while opening or writing the file reach the caller.
            if (id == null)
            {
                throw new ArgumentNullException("id", "Please provide an identifier for the timing period.");
            }
            if (id.Trim().Length == 0)
            {
                throw new ArgumentException("Please provide a non-empty identifier for the timing period.");
            }

            string filePath;
            int lineNo;
            GetSourceRef(out filePath, out lineNo, 1);

            // Timing lines are written only when LoggingLevel is Timing or more detailed; below
            // that they are dropped rather than buffered (see AddToAnticipationBuffer).
            LogToFile(LoggingLevels.Timing, "Start Timing: " + id, filePath, lineNo);
        }

        /// <summary>
        /// No check is made on id here, so a null id produces "Stop Timing: " with nothing after
        /// it.
        /// </summary>
        public static void LogTimingStop(string id)
        {
            string filePath;
            int lineNo;
            GetSourceRef(out filePath, out lineNo, 1);

            LogToFile(LoggingLevels.Timing, "Stop Timing: " + id, filePath, lineNo);
        }

        public static void LogTempFileCreate(string tempFilePath)
        {
            string message = string.Format("Created temp file \"{0}\"", tempFilePath);
            // A skip of 1 passes over this method (LogMessage skips its own frame), so the
            // reported source is the caller of LogTempFileCreate.
            LogMessage(LoggingLevels.Verbose, message, 1);
        }

        public static void LogTempFileDelete(string tempFilePath)
        {
            string message = string.Format("Deleted temp file \"{0}\"", tempFilePath);
            LogMessage(LoggingLevels.Verbose, message, 1);
        }

        public static void LogTrapezeMessage(LoggingLevels level, string trapezeMessage)
        {
            string trapezeText = string.Format(":TPZ: {0}", trapezeMessage);
            // Passes no source location, so the line carries only level, time, thread and text;
            // this path never raises an alert.
            LogToFile(level, trapezeText, null, 0);

            LogToConsole(level, trapezeText, null, 0);
        }

        /// <summary>
        /// Returns fixed capitalized names; any value outside the enum, such as a cast integer,
        /// yields "Unknown".
        /// </summary>
        public static string LevelToName(LoggingLevels level)
        {
            switch (level)
            {
                case LoggingLevels.Error:
                    return "Error";

                case LoggingLevels.Warning:
                    return "Warning";

                case LoggingLevels.Timing:
                    return "Timing";

                case LoggingLevels.Information:
                    return "Information";

                case LoggingLevels.Verbose:
                    return "Verbose";
            }
            return "Unknown";
        }

        public static LoggingLevels NameToLevel(string levelName)
        {
            // Matching tests whether the lowercased input is a prefix of each full word, in
            // severity order. "warn" gives Warning, "info" or "information" gives Information, and
            // an empty string passes the first test and gives Error. A null name throws here
            // before any test.
            levelName = levelName.ToLower();

            if ("errors".StartsWith(levelName)) // error
            {
                return LoggingLevels.Error;
            }
            if ("warnings".StartsWith(levelName)) // warning
            {
                return LoggingLevels.Warning;
            }
            if ("timing".StartsWith(levelName)) // timing
            {
                return LoggingLevels.Timing;
            }
            if ("informational".StartsWith(levelName)) // info
            {
                return LoggingLevels.Information;
            }
            if ("verbose".StartsWith(levelName)) // verbose
            {
                return LoggingLevels.Verbose;
            }
            // Reached for any input that is not a prefix of one of the words, for example "debug"
            // or "errs".
            throw new ArgumentException("Unrecognized level: " + levelName);
        }

        private static void SetDaysToKeepLogs(int newValue, int skipFrames)
        {
            // The new value takes effect when DeleteOldLogs next runs, which happens only as a new
            // log file is opened.
            _daysToKeep = newValue;

            string filePath;
            int lineNo;
            skipFrames++;
            GetSourceRef(out filePath, out lineNo, skipFrames);

            string loggedText = string.Format("Keep logs for {0} days", _daysToKeep);

            // Recorded at Information, so under the default Warning level this message goes into
            // the anticipation buffer instead of the file.
            LogToFile(LoggingLevels.Information, loggedText, filePath, lineNo);
        }

        private static void SetLoggingLevel(LoggingLevels newLevel, int skipFrames)
        {
            // Assigning the level that is already set logs nothing.
            if (_loggingLevel == newLevel)
            {
                return;
            }

            // Both names are taken before _loggingLevel changes so the message can report the old
            // and the new value.
            string oldLevelName = LevelToName(_loggingLevel);
            string levelName = LevelToName(newLevel);
            _loggingLevel = newLevel;

            string filePath;
            int lineNo;
            skipFrames++;
            GetSourceRef(out filePath, out lineNo, skipFrames);

            string loggedText = string.Format("Set logging level to \"{0}\" from \"{1}\"", levelName, oldLevelName);
            // Written after the level changes: raising the level to Information or beyond lets
            // this message reach the file directly, while lowering it to Warning buffers it.
            LogToFile(LoggingLevels.Information, loggedText, filePath, lineNo);
        }

        private static void SetModuleName(string newName)
        {
            if (_moduleName == newName)
            {
                return;
            }
            if (newName == null)
            {
                newName = string.Empty;
            }
            // Each invalid file-name character becomes '_' in a copy of the same length, so
            // indexes found in newName apply to cleanString; for example "a/b" becomes "a_b".
            var allBadChars = Path.GetInvalidFileNameChars();
            var cleanString = new StringBuilder(newName);
            int badCharIndex = newName.IndexOfAny(allBadChars, 0);
            while (badCharIndex >= 0)
            {
                cleanString[badCharIndex] = '_';
                badCharIndex = newName.IndexOfAny(allBadChars, badCharIndex + 1);
            }
            _moduleName = cleanString.ToString();

            // Closing the file makes the next write open a new one in the directory for the new
            // name.
            CloseLogFile();
        }

        private static string CreateLogLine(LoggingLevels level, string message, string filePath, int lineNo)
        {
            // Holds only the time of day; the date appears in the file name and header.
            string timeString = DateTime.Now.ToString("HH:mm:ss.fff");
            int threadId = Thread.CurrentThread.ManagedThreadId;
            string levelName = GetLevelName(level).Substring(0,1).ToUpper();

            // Embedded newlines causes us to lose the thread of the log
            // and gives very confusing output, so cleanse the message.
            const string alternateParagraphMarker = "\u00B6";
            // The platform newline is replaced before a lone "\n" so that a Windows "\r\n" becomes
            // one marker instead of leaving a stray "\r" behind.
            message = message.Replace(Environment.NewLine, alternateParagraphMarker);
            message = message.Replace("\n", alternateParagraphMarker);

            // if we don't have a place where the log call happened, then we can't put it in to the message
            if (filePath == null)
            {
                return string.Format("{0}:({1} {2}) {3}", levelName, timeString, threadId, message);
            }

            return string.Format("{0}:({1} {2}) {3} on line {4} in {5}",
                                    levelName, timeString, threadId, message, lineNo, filePath);
        }

        private static void LogToFile(LoggingLevels level, string message, string filePath, int lineNo)
        {
            lock (_fileLock)
            {
                // Higher enum values are more detailed, so with LoggingLevel Warning an
                // Information line (3 > 1) is buffered, not written.
                if (level > LoggingLevel)
                {
                    AddToAnticipationBuffer(level, message, filePath, lineNo);
                    return;
                }

                // Checked before each line that is written, so a closed, nearly full or expired
                // file is replaced first.
                if (!LogFileIsValid())
                {
                    GetLogFile();
                }
                string logLine = CreateLogLine(level, message, filePath, lineNo);
                // Buffered lines go out before the line that triggered the write, giving up to ten
                // lines of lower-level context before it. Only the final Write flushes, so the
                // batch reaches disk together.
                WriteAnticipationBuffer();
                Write(logLine);
            }
        }

        private static void Write(string logLine, bool flush = true)
        {
            // Counts the line's bytes in UTF-16 without the line terminator; this total is what
            // the size limit is checked against.
            _bytesLogged += Encoding.Unicode.GetByteCount(logLine);
            _streamWriter.WriteLine(logLine);
            if (flush)
            {
                _streamWriter.Flush();
            }
        }

        private static void WriteAnticipationBuffer()
        {
            // While fewer than ten lines are buffered they sit in slots 0 onward, so output starts
            // at slot 0.
            int linesToWrite = Math.Min(_anticipationCount, _anticipationLines.Length);
            // Once the buffer has wrapped, the oldest entry sits at _anticipationCount % 10. For
            // example, with 13 buffered lines the output starts at slot 3 and runs 3..9 then 0..2.
            int startLine = _anticipationCount >= _anticipationLines.Length ? _anticipationCount % _anticipationLines.Length : 0;
            for (int i = 0; i < linesToWrite; i++)
            {
                int nextLine = (startLine + i) % _anticipationLines.Length;
                Write(_anticipationLines[nextLine], false);
            }
            // Resetting the count empties the buffer logically; the old strings remain in the
            // array but are overwritten before they can be read again.
            _anticipationCount = 0;
        }

        private static void GetLogFile()
        {
            CloseLogFile();

            var currentProc = Process.GetCurrentProcess();
            string folderPath = GetLogsDirectory();
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(folderPath);

            const string fileDatePattern = "yyyy-MM-dd";
            string todayDate = DateTime.Now.ToString(fileDatePattern);

            const string fileTimePattern = "HH.mm.ss.fff";
            string timeString = DateTime.Now.ToString(fileTimePattern);

            // to reduce the likelihood of collisions because we start two logs instances in the same second
            string fileName = string.Format("{0}_{1}_{2}.log", todayDate, timeString, currentProc.Id);

            // Names follow yyyy-MM-dd_HH.mm.ss.fff_<process id>.log, so two processes starting in
            // the same millisecond still get different files.
            CurrentLogFilePath = Path.Combine(folderPath, fileName);
            _streamWriter = new StreamWriter(CurrentLogFilePath, append: false);
            _streamWriter.AutoFlush = false; // we need out entire log lines. If we write out partial ones, what should we do if the log is aborted in the middle?
            // Expires at the next midnight, so a process that runs across days starts a new file
            // each day.
            _expiryTime = DateTime.Today.AddDays(1);

            // The header lines go straight to Write, so they appear whatever LoggingLevel is, and
            // they stay unflushed until the caller's line is written.
            string loggedString = string.Format("*** Started logging {0}, level = {1}", todayDate.Replace('-', '/'), LoggingLevel);
            string logLine = CreateLogLine(LoggingLevels.Information, loggedString, null, 0);
            Write(logLine, flush:false);

            var mainModule = currentProc.MainModule;
            string version = mainModule.FileVersionInfo.FileVersion;
            string programText = string.Format("***   Program: {0} version {1}", Path.GetFileName(mainModule.FileName), version);
            logLine = CreateLogLine(LoggingLevels.Information, programText, null, 0);
            Write(logLine, flush: false);  // don't flush all the time

            string processText = string.Format("***   Process {0}, Terminal Services session {1}", currentProc.Id, currentProc.SessionId);
            logLine = CreateLogLine(LoggingLevels.Information, processText, null, 0);
            Write(logLine, flush: false);  // don't flush all the time

            // Pruning runs only when a new file is opened.
            DeleteOldLogs();
        }

        private static void DeleteOldLogs()
        {
            // With the default of 7 days, any file in the folder created more than seven days ago
            // is deleted.
            var oldestAllowed = DateTime.Now.AddDays(-1 * DaysToKeepLogs);
            string folder = CurrentLogsDirectory;
            
            string[] allLogFiles = Directory.GetFiles(folder);
            foreach (string filePath in allLogFiles)
            {
                // Goes by creation time and considers every file in the logs folder, whatever its
                // extension.
                var fileDate = File.GetCreationTime(filePath);
                if (fileDate < oldestAllowed)
                {
                    DeleteFile(filePath);
                }
            }
        }

        private static void DeleteFile(string filePath)
        {
            try
            {
                // A file that cannot be deleted now, for example one still open in another
                // process, is left for a later pass.
                File.Delete(filePath);
            }
            catch (Exception)
            {
                // don't sweat it, just go on
            }
        }

        private static bool LogFileIsValid()
        {
            if (_streamWriter == null)
            {
                return false;
            }

            // Size is checked before expiry; either one causes a new file to be opened.
            if (LogFileIsCloseToSizeLimit())
            {
                return false;
            }

            return LogFileIsExpired() == false;
        }

        private static bool LogFileIsExpired()
        {
            // A null expiry counts as not expired; LogFileIsValid has already handled the
            // no-writer case before calling this.
            return _expiryTime.HasValue && _expiryTime.Value <= DateTime.Now;
        }

        private static bool LogFileIsCloseToSizeLimit()
        {
            // write out a little bit less than the limit so a size limit message can be written without the log exceeding the limit.
            const int sizeOfSizeLimitMessage = 1000;
            // With the 5,000,000 limit, a new file is opened once 4,999,000 bytes have been
            // counted.
            return _bytesLogged + sizeOfSizeLimitMessage >= FileSizeLimit;
        }

        private static void AddToAnticipationBuffer(LoggingLevels level, string message, string filePath, int lineNo)
        {
            if(level == LoggingLevels.Timing)
            {
                // never starts or stops a timer in anticipation of an error
                return;
            }
                
            // Formatted now, so its time and thread id describe the original call, not the later
            // flush; the "Ant: " prefix marks it as having been buffered.
            string logLine = CreateLogLine(level, "Ant: " + message, filePath, lineNo);
            // For example, the eleventh line goes to slot 10 % 10 = 0 and overwrites the oldest.
            _anticipationLines[_anticipationCount++ % _anticipationLines.Length] = logLine;
        }

        private static string GetLogsDirectory()
        {
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The directory name comes from the folder that holds the main executable, not from
            // the executable's own name.
            var mainModule = Process.GetCurrentProcess().MainModule;
            string moduleDir = Path.GetDirectoryName(mainModule.FileName);
            string moduleName = Path.GetFileName(moduleDir);
            
            string baseDir = Path.Combine(commonAppData, "Lorrovik");
            string componentDebugFolder = Path.Combine(baseDir, moduleName);
            
            const string defaultDebugFolder = @"_logs";
            string subFolder = defaultDebugFolder;
            if (string.IsNullOrEmpty(ModuleName) == false)
            {
                subFolder = (ModuleName + "_logs");
            }
            // For example, with an empty ModuleName the path is CommonAppData\Lorrovik\<exe folder
            // name>\_logs.
            string debugFolder = Path.Combine(componentDebugFolder, subFolder);
            return debugFolder;
        }

        private static void LogToConsole(LoggingLevels level, string message, string filePath, int lineNo)
        {
            if (VsOutputEnabled == false)
            { // logging to VS Output is turned off; don't bother printing to the console
                return;
            }
            try
            {
                // Uses the same level letter as file lines but adds no time or thread.
                string levelName = GetLevelName(level).Substring(0, 1).ToUpper();

                string loggedText;
                // if we don't have a place where the log call happened, then we can't put it in to the message
                if (filePath != null)
                {
                    loggedText = string.Format("{0}: {1} on line {2} in {3}", levelName, message, lineNo, filePath);
                }
                else
                {
                    loggedText = string.Format("{0}: {1}", levelName, message);
                }
                System.Console.WriteLine(loggedText);
            }
            catch (Exception)
            {
                // drop out silently (dead logging infrastructure)
            }
        }

        private static void ShowAlert(LoggingLevels level, string message, string filePath, int lineNo)
        {
            // Runs outside _fileLock; MessageBox.Show is modal, so the logging thread waits until
            // the box is dismissed.
            string title = string.Format("DEBUG ALERT: Logging {0} in {1}", GetLevelName(level), Process.GetCurrentProcess().ProcessName);
            string output = "";
            if (filePath != null)
            {
                // Placeholder {0} is the newline, used twice to leave a blank line between the
                // location and the message.
                output = string.Format("On line {1} in file {2}{0}{0}{3}", Environment.NewLine, lineNo, filePath, message);
            }
            else
            {
                output = message;
            }
            System.Windows.Forms.MessageBox.Show(output, title, System.Windows.Forms.MessageBoxButtons.OK, GetIcon(level));
        }

        /// <summary>
        /// Unlike LevelToName, returns lower-case names for Error and Verbose and the enum's own
        /// name for the other levels; callers use only its first letter or put it in the alert
        /// title.
        /// </summary>
        private static string GetLevelName(LoggingLevels level)
        {
            switch (level)
            {
                case LoggingLevels.Error:
                    return "error";

                case LoggingLevels.Verbose:
                    return "verbose";

                default:
                    return level.ToString();
            }
        }

        private static string LogException(Exception ex, string description, LoggingLevels level, string filePath, int lineNo)
        {
            // Layout is the description, the message, the exception type in parentheses, a
            // newline, then the stack trace; CreateLogLine later turns the newlines into paragraph
            // markers in the file.
            string exceptionText = string.Format("{1}: {2}({3}){0}{4}", Environment.NewLine, description, ex.Message, ex.GetType(), ex.StackTrace);

            LogToFile(level, exceptionText, filePath, lineNo);

            var innerEx = ex.InnerException;
            if (innerEx != null)
            {
                // The recursion walks the whole InnerException chain. Each inner exception is
                // logged at Error as its own file line and appended to the returned text after a
                // blank line.
                exceptionText += (Environment.NewLine + Environment.NewLine + LogException(innerEx, "Inner exception", LoggingLevels.Error, "", 0));
            }

            // The console gets only the description and the message, without the stack trace.
            LogToConsole(level, string.Format("{0} {1}", description, ex.Message), filePath, lineNo);

            return exceptionText;
        }

        private static System.Windows.Forms.MessageBoxIcon GetIcon(LoggingLevels level)
        {
            // Error shows the Hand icon, Warning the Exclamation icon, and every other level the
            // Asterisk icon.
            switch (level)
            {
                case LoggingLevels.Error:
                    return System.Windows.Forms.MessageBoxIcon.Hand;

                case LoggingLevels.Warning:
                    return System.Windows.Forms.MessageBoxIcon.Exclamation;
            }
            return System.Windows.Forms.MessageBoxIcon.Asterisk;
        }

        // in debug compilation set the level to verbose
        [Conditional("DEBUG")]
        private static void SetDebugLevel()
        {
            _loggingLevel = LoggingLevels.Verbose;
        }

        private static void GetSourceRef(out string filePath, out int lineNo, int skipFrames)
        {
            try
            {
                // The extra 1 skips GetSourceRef itself. File and line come only when debug
                // symbols are available; otherwise the file name comes back null and the line
                // number 0.
                var stackTrace = new StackTrace(1 + skipFrames, fNeedFileInfo: true);
                // GetFrame(0) returns null when more frames are skipped than the stack holds.
                StackFrame stackFrame = stackTrace.GetFrame(0);
                if (stackFrame == null)
                {
                    // no caller, so return nothing
                    filePath = null;
                    lineNo = 0;
                    return;
                }
                // Keeps only the file name, dropping the directory.
                filePath = Path.GetFileName(stackFrame.GetFileName());
                lineNo = stackFrame.GetFileLineNumber();
            }
            catch (Exception)
            {
                // there's nothing can do if getting the information fails . . .
                filePath = null;
                lineNo = 0;
            }
        }
    }

    /// <summary>
    /// Ordered from most to least severe; every level comparison in Logger relies on this numeric
    /// order.
    /// </summary>
    public enum LoggingLevels
    {
        Error,
        Warning,
        Timing,
        Information,
        Verbose
    }
}
