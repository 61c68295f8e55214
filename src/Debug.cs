/*
 * Static console logger. Each public method reads the calling assembly's name as the sender, and
 * PrintLog writes one colored, time-stamped line tagged with that sender and the level.
 */
using System;
using System.Reflection;

namespace Akytos
{
    public static class Debug
    {
        private enum LogLevel
        {
            Trace,
            Info,
            Warn,
            Error
        }

        private const ConsoleColor TraceColor = ConsoleColor.White;
        private const ConsoleColor InfoColor = ConsoleColor.Green;
        private const ConsoleColor WarnColor = ConsoleColor.Yellow;
        private const ConsoleColor ErrorColor = ConsoleColor.Red;

        public static void Log(string message, params object[] args)
        {
            var sender = Assembly.GetCallingAssembly().ToString();
            PrintLog(TraceColor, LogLevel.Trace, sender, message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            var sender = Assembly.GetCallingAssembly().FullName;
            PrintLog(InfoColor, LogLevel.Info, sender, message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            var sender = Assembly.GetCallingAssembly().FullName;
            PrintLog(WarnColor, LogLevel.Warn, sender, message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            var sender = Assembly.GetCallingAssembly().FullName;
            PrintLog(ErrorColor, LogLevel.Error, sender, message, args);
        }

        public static void Assert(bool value, string message)
        {
            // Only a false value is logged. Nothing is thrown and execution continues.
            if (value) return;

            var sender = Assembly.GetCallingAssembly().FullName;
            PrintLog(ErrorColor, LogLevel.Error, sender, message);
        }

        private static void PrintLog(ConsoleColor color, LogLevel logLevel, string sender, string message, params object[] args)
        {
            // Keeps the text before the first comma, which for an assembly full name is its simple
            // name, later upper-cased, for example AKYTOS.
            var senderTrimmed = sender[..sender.IndexOf(',')];
            var header = $"{DateTime.Now} - [{senderTrimmed.ToUpper()}:{logLevel.ToString().ToUpper()}] :\t";
            Console.ForegroundColor = color;
            // The message is used as a composite format string with args filling {0}, {1} and so
            // on, so literal braces need doubling.
            Console.WriteLine(header + message, args);
            // Resets to White rather than restoring the previous console color.
            Console.ForegroundColor = ConsoleColor.White;
        }
    }
}
