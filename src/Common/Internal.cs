/*
 * A logging interface with a console writer that stamps each line with the local time and the
 * level.
 */
using System;

namespace Common.Internal
{
    public interface ITextLogger
    {
        void Debug(string message);
        void Info(string message, params object[] args);
        void Error(string message, params object[] args);
    }

    /// <summary>
    /// writes each message, with its arguments, to the console
    /// </summary>
    public class TextLogger : ITextLogger
    {
        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message, params object[] args) => Write("INFO", message, args);
        public void Error(string message, params object[] args) => Write("ERROR", message, args);

        private static void Write(string level, string message, params object[] args)
        {
            // The arguments are joined with spaces after the message, not formatted into it, so a
            // "{0}" stays in the text as written. Debug's empty array leaves a trailing space.
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {level} {message} {string.Join(" ", args)}");
        }
    }
}
