/*
 * Handles one HttpListener context per call and is disposable.
 */
using System;
using System.Net;

namespace ObvaVex.Commissioning.Mobile.WebServices.Contracts
{
    public interface IRequestManager : IDisposable
    {
        bool ManageRequest(HttpListenerContext context);
    }
}
