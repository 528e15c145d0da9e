/*
 * ILog that writes each message to standard output, prefixed with the local time in long time
 * format and a level tag of I, E or D.
 */
using System;


namespace Zenlelio.Licensing.EnforcementNet.Logging
{
    public class ConsoleLogger : ILog
    {
        public void Info(string message)
        {
            Console.WriteLine($"{DateTime.Now:T} [I] {message}");
        }


        public void Error(string message)
        {
            Console.WriteLine($"{DateTime.Now:T} [E] {message}");
        }


        public void Debug(string message)
        {
            Console.WriteLine($"{DateTime.Now:T} [D] {message}");
        }
    }
}
