using System;
using System.Net;

namespace AlbeLix.Internet
{
    /// <summary>
    /// A WebClient that accepts and unpacks gzip and deflate answers.
    /// </summary>
    public class WebClientGzip : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
    }
}
