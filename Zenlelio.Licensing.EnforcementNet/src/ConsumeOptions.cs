/*
 * Carries server and timeout, nine seconds by default, for consuming features.
 */
namespace Zenlelio.Licensing.EnforcementNet
{
    public class ConsumeOptions
    {
        public string Server { get; set; } = null;
        public int TimeOutSeconds { get; set; } = 9;
    }
}
