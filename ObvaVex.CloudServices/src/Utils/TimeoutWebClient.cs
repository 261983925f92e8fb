/*
 * WebClient that applies a fixed per-request timeout in milliseconds, 5000 by default, by setting
 * it on each WebRequest the base class creates.
 */
using System;
using System.Net;

using ObvaVex.Components;

namespace ObvaVex.CloudServices.Utils
{
    public class TimeoutWebClient : WebClient
    {
        int timeOut;
        public TimeoutWebClient(int timeOutMilliseconds = 5000)
        {
            this.timeOut = timeOutMilliseconds;
        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest lWebRequest = base.GetWebRequest(uri);
            if (lWebRequest != null)
            {
                lWebRequest.Timeout = this.timeOut;
            }
            return lWebRequest;
        }
    }
}
