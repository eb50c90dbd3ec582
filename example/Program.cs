using System;
using AlriRo;

namespace Example
{
    /// <summary>
    /// Logs a few lines at the level named by the first argument ("info" when none is given) and
    /// prints the path of the log file.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            LoggingLevels level = Logger.NameToLevel(args.Length > 0 ? args[0] : "info");
            Logger.ModuleName = "Example";
            Logger.LoggingLevel = level;
            Logger.VsOutputEnabled = true;

            Logger.LogMessage(LoggingLevels.Error, "An error line");
            Logger.LogMessage(LoggingLevels.Warning, "A warning line");
            Logger.LogMessage(LoggingLevels.Information, "An information line");
            Logger.LogMessage(LoggingLevels.Verbose, "A verbose line");

            using (new LoggingTimer("sum"))
            {
                long sum = 0;
                for (int i = 0; i < 1000000; i++)
                {
                    sum += i;
                }
                Logger.LogMessage(LoggingLevels.Information, "Sum is " + sum);
            }

            try
            {
                throw new InvalidOperationException("Something went wrong");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Caught an exception");
            }

            Console.WriteLine(Logger.CurrentLogFilePath);
        }
    }
}
