namespace ObvaVex.CloudServices.Extensions.Contracts {
    public interface IFirebasePerformanceService {
        void StartMetric(string url, string httpMethod, long requestPayloadSize);

        void StopMetric();

        void SendMetric(int statusCode, long responsePayloadSize);

        /// <summary>
        /// Starts a trace with all its attributes and metrics
        /// </summary>
        /// <param name="name">Name of the trace</param>
        void StartTrace(string name);
        
        /// <summary>
        /// Stops an ongoing trace
        /// </summary>
        void StopTrace();

        /// <summary>
        /// Sends trace data
        /// </summary>
        /// <param name="attributes">Array of attribute keys</param>
        /// <param name="attributesValues">Array of attribute values for each attribute key</param>
        /// <param name="metrics">Array of metric keys</param>
        void SendTrace(string[] attributes = null, string[] attributesValues = null, string[] metrics = null);
    }
}
