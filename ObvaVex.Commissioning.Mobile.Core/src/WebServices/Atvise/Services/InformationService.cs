/*
 * Answers every request with a new default InfoResult, ignoring the request contents.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class InformationService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            return new InfoResult();
        }
    }
}
