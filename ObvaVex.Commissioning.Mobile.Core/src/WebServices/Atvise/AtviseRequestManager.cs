using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Contracts;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise
{
    /// <summary>
    /// Answers the Atvise-style (webMI) requests of the HTML UI on the local server. The method is the first key of
    /// the query (<c>/webMI/?read</c>) or, failing that, the last element of the path (<c>/webMI/read</c>), one of
    /// <see cref="AtviseWebMiRequest"/>; the form-encoded body carries its arguments. Each method is answered by its
    /// <see cref="IAtviseResponseService"/> with a JSON object; a method with no service gets
    /// <see cref="AtviseErrors.UnknownMethod"/>.
    /// </summary>
    public class AtviseRequestManager : DisposableEntity, IRequestManager
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<AtviseWebMiRequest, Func<IAtviseResponseService>> services
            = new Dictionary<AtviseWebMiRequest, Func<IAtviseResponseService>>();

        /// <summary>
        /// The service class (in the namespace of <see cref="IAtviseResponseService"/>) that answers each method.
        /// A class that is not in this assembly leaves its method to <see cref="AtviseErrors.UnknownMethod"/>: the
        /// services that work on the workspace come into the build with it.
        /// </summary>
        private static readonly Dictionary<AtviseWebMiRequest, string> serviceNames = new Dictionary<AtviseWebMiRequest, string>
        {
            { AtviseWebMiRequest.info, nameof(InformationService) },
            { AtviseWebMiRequest.getserverinfo, nameof(GetServerInfoService) },
            { AtviseWebMiRequest.getlastnfcstatus, nameof(GetLastCommunicationStatusService) },
            { AtviseWebMiRequest.read, "ReadService" },
            { AtviseWebMiRequest.readformatted, "ReadFormattedService" },
            { AtviseWebMiRequest.write, "WriteService" },
            { AtviseWebMiRequest.subscribedata, "SubscribedataService" },
            { AtviseWebMiRequest.getenvvar, "GetVarService" },
            { AtviseWebMiRequest.setenvvar, "SetVarService" },
            { AtviseWebMiRequest.paraminfo, "ParameterInfoService" },
            { AtviseWebMiRequest.getenumdescription, "GetEnumDescriptionService" },
            { AtviseWebMiRequest.getalarms, "GetAlarmsService" },
            { AtviseWebMiRequest.navigateto, "NavigateToService" },
            { AtviseWebMiRequest.opendocument, "OpenDocumentService" },
            { AtviseWebMiRequest.opendisplay, "OpenDisplayService" },
            { AtviseWebMiRequest.invokecommand, "InvokeCommandService" },
            { AtviseWebMiRequest.getappconfig, "GetAppConfigService" },
            { AtviseWebMiRequest.setappconfig, "SetAppConfigService" },
            { AtviseWebMiRequest.getcapability, "GetCapabilitiesService" },
            { AtviseWebMiRequest.getconnectionchannel, "GetConnectionChannelService" },
        };

        /// <summary>
        /// Creates the manager with a service for every method of <see cref="serviceNames"/> whose class is built.
        /// </summary>
        public AtviseRequestManager()
        {
            Assembly assembly = typeof(IAtviseResponseService).Assembly;
            string servicesNamespace = typeof(IAtviseResponseService).Namespace;
            foreach (var item in serviceNames)
            {
                Type type = assembly.GetType(servicesNamespace + "." + item.Value, false);
                if (type != null && typeof(IAtviseResponseService).IsAssignableFrom(type) && !type.IsAbstract)
                    RegisterService(item.Key, () => (IAtviseResponseService)Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Sets the service that answers <paramref name="method"/>: <paramref name="factory"/> gives a new service
        /// for each request (null removes the method).
        /// </summary>
        public void RegisterService(AtviseWebMiRequest method, Func<IAtviseResponseService> factory)
        {
            lock (syncRoot)
            {
                if (factory == null)
                    services.Remove(method);
                else
                    services[method] = factory;
            }
        }

        /// <summary>
        /// Gets the webMI method that <paramref name="url"/> asks for, <see cref="AtviseWebMiRequest.Null"/> when the
        /// URL names none.
        /// </summary>
        public static AtviseWebMiRequest GetRequestType(Uri url)
        {
            if (url == null)
                return AtviseWebMiRequest.Null;

            string query = url.Query.TrimStart(WebServicesConstants.BASE_URL_SEPARATOR);
            string firstKey = query.Split(WebServicesConstants.BODY_SEPARATOR)[0].Split('=')[0];
            AtviseWebMiRequest method = ParseMethod(Uri.UnescapeDataString(firstKey));
            if (method != AtviseWebMiRequest.Null)
                return method;

            string lastSegment = url.AbsolutePath.TrimEnd('/').Split('/').Last();
            return ParseMethod(Uri.UnescapeDataString(lastSegment));
        }

        private static AtviseWebMiRequest ParseMethod(string name)
        {
            if (string.IsNullOrEmpty(name))
                return AtviseWebMiRequest.Null;

            string match = Enum.GetNames(typeof(AtviseWebMiRequest))
                .FirstOrDefault(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
            return match == null ? AtviseWebMiRequest.Null : (AtviseWebMiRequest)Enum.Parse(typeof(AtviseWebMiRequest), match);
        }

        /// <summary>
        /// Answers <paramref name="context"/> when it is a webMI request; false leaves it to the other managers and
        /// to the files. A service that fails gives status 500 and the error in the JSON reply.
        /// </summary>
        public bool ManageRequest(HttpListenerContext context)
        {
            AtviseWebMiRequest method = GetRequestType(context.Request.Url);
            if (method == AtviseWebMiRequest.Null)
                return false;

            Func<IAtviseResponseService> factory;
            lock (syncRoot)
                services.TryGetValue(method, out factory);

            object response;
            int statusCode = (int)HttpStatusCode.OK;
            if (factory == null)
            {
                response = new { error = (int)AtviseErrors.UnknownMethod, errorstring = $"Unknown method: {method}" };
            }
            else
            {
                try
                {
                    response = factory().ComposeAtviseResponse(context.Request);
                }
                catch (Exception ex)
                {
                    statusCode = (int)HttpStatusCode.InternalServerError;
                    response = new { error = statusCode, errorstring = $"[{method}] {ex.Message}" };
                }
            }

            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = WebServicesConstants.JSON_CONTENT_TYPE;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            return true;
        }
    }
}
