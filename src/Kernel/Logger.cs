/*
 * Writes log lines to the console; Error appends the exception's full text after the message.
 */
using System;

namespace JalviNo.Kernel
{
    public static class Logger
    {
        public static void Info(string message)
        {
            Console.WriteLine(message);
        }

        public static void Error(Exception exception, string message)
        {
            Console.WriteLine($"{message} {exception}");
        }
    }
}
