using Zenlelio.Licensing.Data.Models;

namespace Zenlelio.Licensing.Data
{
    /// <summary>
    /// Envelope of every licence service reply; Error is set when the service refuses.
    /// </summary>
    public class Response
    {
        public Error Error { get; set; }
    }

    /// <summary>
    /// Envelope with the reply's data.
    /// </summary>
    public class Response<T> : Response
    {
        public T Data { get; set; }
    }
}
