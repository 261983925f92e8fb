/*
 * Reply model for server information, serialized with Newtonsoft.Json. The constructor gives every
 * property a fixed default, so a new instance is complete before any setter runs. The two enum
 * properties are written as member names through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class InfoResult
    {
        private const string ATVISE_LICENSE_MODULUS =
            "E5DFF083AE5027DB708F399AAAE932E31FAE86125614C31F562D166BDD3033D7565658DC0627968FD1B112A296208ABD5F0109C737ADACFBC597D45C962E05B2E2E278A51D411562619947F95AE4414BFD37C7E9B28C936BF28B5908E39D9D646A29EDA117A562D7F8851EE85BC95688202FC6569D530329EC2DB85EDE24475D";

        /// <summary>
        /// Defaults are a basic certification level, login method none, security and long-poll
        /// support off, maxtimeout 5000, a fixed vendor string, and the exponent and modulus from
        /// fixed hex strings. Callers can overwrite any of them through the public setters.
        /// </summary>
        public InfoResult()
        {
            certificationlevel = CertficiationLevel.basic;
            vendorinfo = "Fabrikam Controls Ltd.";
            loginmethod = LoginMethod.none;
            securitysupport = false;
            encryptionexponent = "010001";
            encryptionmodulus = ATVISE_LICENSE_MODULUS;
            longpollsupport = false;
            maxtimeout = 5000;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public LoginMethod loginmethod { get; set; }

        public string encryptionmodulus { get; set; }

        public string encryptionexponent { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public CertficiationLevel certificationlevel { get; set; }

        public bool longpollsupport { get; set; }

        public int maxtimeout { get; set; }

        public string vendorinfo { get; set; }

        public bool securitysupport { get; set; }
    }
}
