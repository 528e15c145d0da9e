/*
 * ILog that forwards each level to the matching delegate passed in at construction. The delegates
 * run synchronously on the calling thread, and nothing is buffered or filtered here.
 */
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;


namespace Zenlelio.Licensing.EnforcementNet.Logging
{
    internal class LoggerDirector : ILog
    {
        private readonly LogMessageDelegate _Info;
        private readonly LogMessageDelegate _Error;
        private readonly LogMessageDelegate _Debug;

        public LoggerDirector(LogMessageDelegate info, LogMessageDelegate error, LogMessageDelegate debug)
        {
            _Info = info;
            _Error = error;
            _Debug = debug;
        }


        public void Info(string message)
        {
            _Info(message);
        }


        public void Error(string message)
        {
            _Error(message);
        }


        public void Debug(string message)
        {
            _Debug(message);
        }
    }
}
