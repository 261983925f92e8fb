/*
 * Declares the read-only shapes of remote devices, metrics and plants, which the Welsalia device,
 * metric and plant classes implement. It also declares a four-value data type enum and string
 * constants for the HTTP method names.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Http
{
    public enum DType
    {
        INT,
        REAL,
        BOOL,
        STRING
    }

    public interface IRemoteDevice
    {
        string ID { get; }

        string Name { get; }

        bool IsOffline { get; }
    }

    public interface IRemoteMetric
    {
        string ID { get; }

        string UoMLabel { get; }

        Dictionary<string, string> Descriptions { get; }

        DType Type { get; }

        bool ReadOnly { get; }

        string Max { get; }

        string Min { get; }

        /// <summary>
        /// The contract allows null here, but WelsaliaMetric always sets it from a non-null bool.
        /// </summary>
        bool? IsAlarm { get; }
    }

    public interface IRemotePlant
    {
        string ID { get; }

        string Name { get; }
    }

    public static class HttpConstants
    {
        /// <summary>
        /// Each value is the upper-case method token as it appears on an HTTP request line.
        /// </summary>
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_HEAD = "HEAD";
        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_PUT = "PUT";
        public const string HTTP_METHOD_PATCH = "PATCH";
        public const string HTTP_METHOD_DELETE = "DELETE";
    }
}
