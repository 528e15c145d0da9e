namespace Zenlelio.Licensing.ActivationLibrary
{
    /// <summary>
    /// Activation environment options
    /// </summary>
    public enum ActivationServiceEnvironment
    {
        /// <summary>
        /// Production environment
        /// </summary>
        Production = 0,

        /// <summary>
        /// Test environment
        /// </summary>
        Test = 1,

        /// <summary>
        /// Stage environment
        /// </summary>
        Stage = 2,

        /// <summary>
        /// Dev environment
        /// </summary>
        Dev = 3
    }
}
