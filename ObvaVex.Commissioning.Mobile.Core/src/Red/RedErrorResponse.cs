/*
 * Turns a RED server error response into one user-facing message. Json.NET builds the object
 * through the constructor, which folds the two possible status fields into one. GetErrorMessage
 * gathers every RedServerError from the errors dictionary and collapses related codes into shared
 * _CUSTOM codes. It checks the result against the ErrorsCode list and builds either a generic
 * unknown-error text or a header followed by one localized bullet per recognized code.
 * RedServerError is the per-error item, and only its code takes part in that matching.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Red
{
    public class RedErrorResponse
    {
        /// <summary>
        /// Json.NET calls this constructor when deserializing and matches parameters to JSON
        /// properties by name, so a payload may carry either "status" or "httpStatus".
        /// </summary>
        [JsonConstructor]
        public RedErrorResponse(DateTime timestamp, int? status, int? httpStatus, string type, Dictionary<object, RedServerError[]> errors)
        {
            this.timestamp = timestamp;
            // httpStatus wins when present, otherwise status is used, and 0 if both are null; e.g.
            // status 400 with httpStatus absent gives 400.
            this.httpStatus = (httpStatus == null ? status : httpStatus).GetValueOrDefault();
            this.type = type;
            this.errors = errors;
        }

        #region Mapping

        public DateTime timestamp { get; set; }

        public int httpStatus { get; set; }

        public string type { get; set; }

        public Dictionary<object, RedServerError[]> errors { get; set; }

        #endregion Mapping

        /// <summary>
        /// Codes that count as known: if none of the collected codes is in this list, the whole
        /// response is reported as unknown. The _CUSTOM entries are the merged codes produced by
        /// the mapping in GetErrorMessage.
        /// </summary>
        private static readonly string[] ErrorsCode = new string[] {
            cgateccvnotcorrect,
            validationfieldlength,
            validationinvalidfieldvalue,
            validationinvalidserialnumber,
            globalerrorcodefieldformat,
            apierrorplantcommunitiesincompatible,
            apierrorserviceinstancenotfound,
            apierrorusercommunitiescannotbeempty,
            invalidlineconfigurationexception,
            supervisorsipinvalid,
            validationfieldmaxlength_CUSTOM,
            validationmandatoryfield_CUSTOM,
            validationinvalidline_CUSTOM,
        };

        /// <summary>
        /// A null errors dictionary or null arrays inside it just contribute nothing, so they end
        /// in the unknown-error text rather than an exception.
        /// </summary>
        public string GetErrorMessage()
        {
            var all = new List<RedServerError>();
            foreach (var err in errors ?? new Dictionary<object, RedServerError[]>())
            {
                try
                {
                    var val = err.Value;
                    if (val != null)
                        all.AddRange(val);
                }
                catch { }
            }

            // Parametrized and plain variants map to one _CUSTOM code so Distinct leaves a single
            // line for them; e.g. "validation.mandatory.field" plus
            // "validation.mandatory.field.parametrized" yield only
            // "validation.mandatory.field.custom".
            var codes = all.Select(e => {
                switch (e.code)
                {
                    case validationmandatoryfieldparametrized:
                    case validationmandatoryfield:
                        return validationmandatoryfield_CUSTOM;
                    case validationfieldmaxlengthparametrized:
                    case validationfieldmaxlength:
                        return validationfieldmaxlength_CUSTOM;
                    case validationinvalidlineport:
                    case validationinvalidlineproto:
                        return validationinvalidline_CUSTOM;
                    default:
                        return e.code;
                }
            }).Distinct().ToList();

            // E.g. codes ["x.y"] give RED_UNKNOWN, while ["x.y", "cgate.ccv.not.correct"] pass
            // this check and produce the header plus one bullet; codes outside the switch are
            // silently dropped.
            if (codes.Count == 0 || !codes.Any(e => ErrorsCode.Contains(e)))//Unknown error
                return ApplicaStrings.RED_UNKNOWN;

            // Each bullet starts with its own newline, so the header's trailing newline leaves a
            // blank line before the first bullet.
            var msg = ApplicaStrings.RED_errorslistbase + Environment.NewLine;

            // Bullets follow the order in which codes first appear while enumerating the
            // dictionary and its arrays.
            foreach (var e in codes)
            {
                switch (e)
                {
                    case cgateccvnotcorrect:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_cgateccvnotcorrect;
                        break;
                    case validationfieldlength:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_validationfieldlength;
                        break;
                    case validationinvalidserialnumber:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_validationinvalidserialnumber;
                        break;
                    case globalerrorcodefieldformat:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_globalerrorcodefieldformat;
                        break;
                    case apierrorplantcommunitiesincompatible:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_apierrorplantcommunitiesincompatible;
                        break;
                    case apierrorserviceinstancenotfound:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_apierrorserviceinstancenotfound;
                        break;
                    case apierrorusercommunitiescannotbeempty:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_apierrorusercommunitiescannotbeempty;
                        break;
                    case invalidlineconfigurationexception:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_invalidlineconfigurationexception;
                        break;
                    case supervisorsipinvalid:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_supervisorsipinvalid;
                        break;
                    case validationfieldmaxlength_CUSTOM:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_validationfieldmaxlength_CUSTOM;
                        break;
                    case validationinvalidline_CUSTOM:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_validationinvalidline_CUSTOM;
                        break;
                    case validationmandatoryfield_CUSTOM:
                        msg += Environment.NewLine + " - " + ApplicaStrings.RED_validationmandatoryfield_CUSTOM;
                        break;
                }
            }
            return msg;
        }

        #region Fields

        /// <summary>
        /// Wire values compared with RedServerError.code; the three *_CUSTOM values below never
        /// come from the server and exist only as mapping targets.
        /// </summary>
        private const string cgateccvnotcorrect = "cgate.ccv.not.correct";
        private const string validationfieldlength = "validation.field.length";
        private const string validationinvalidserialnumber = "validation.invalid.serial.number";
        private const string validationinvalidfieldvalue = "validation.invalid.field.value";
        private const string globalerrorcodefieldformat = "global.error.code.field.format";
        private const string apierrorplantcommunitiesincompatible = "api.error.plant.communities.incompatible";
        private const string apierrorusercommunitiescannotbeempty = "api.error.user.communities.cannot.be.empty";
        private const string apierrorserviceinstancenotfound = "api.error.serviceinstance.notfound";
        private const string invalidlineconfigurationexception = "invalid.line.configuration.exception";
        private const string supervisorsipinvalid = "supervisors.ipinvalid";
        private const string validationmandatoryfieldparametrized = "validation.mandatory.field.parametrized";
        private const string validationmandatoryfield = "validation.mandatory.field";
        private const string validationfieldmaxlengthparametrized = "validation.field.max.length.parametrized";
        private const string validationfieldmaxlength = "validation.field.max.length";
        private const string validationinvalidlineport = "validation.invalid.line.port";
        private const string validationinvalidlineproto = "validation.invalid.line.proto";

        private const string validationfieldmaxlength_CUSTOM = "validation.field.max.length.custom";
        private const string validationmandatoryfield_CUSTOM = "validation.mandatory.field.custom";
        private const string validationinvalidline_CUSTOM = "validation.invalid.line.custom";
        #endregion Fields
    }

    /// <summary>
    /// Single error entry; GetErrorMessage reads only code, and the other properties are carried
    /// through deserialization.
    /// </summary>
    public class RedServerError
    {
        public string code { get; set; }

        public Dictionary<object, object> _params { get; set; }

        public string message { get; set; }

        public string errorCode { get; set; }
    }
}
