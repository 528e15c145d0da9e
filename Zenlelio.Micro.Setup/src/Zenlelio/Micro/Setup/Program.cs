namespace Zenlelio.Micro.Setup
{
    class Program
    {
        /// <summary>
        /// Entry point
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Results are reported only on the console; Main returns no exit code.
            var setupExec = new SetupExecutor();
            setupExec.Run();
        }
    }
}
