using System;

namespace Zenlelio.Licensing.Data.Models
{
    /// <summary>
    /// Error information that the licence service sends in place of data; Code is the
    /// formatted error code, Message the text (it may hold {0}-style placeholders).
    /// </summary>
    public class Error
    {
        public String Code { get; set; }

        public String Message { get; set; }
    }
}
