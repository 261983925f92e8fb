/*
 * Adapts BaseHttpManager to the RED service through RedAPI. The token, plant, supervisor and
 * device given at construction are sent unchanged with every read and write. Reads fetch all
 * requested section names in one call and copy each returned value into the section with the
 * matching name. Writes send one section per call. Failures and exceptions come back as (false,
 * message) tuples rather than propagating.
 */
using GalaSoft.MvvmLight.Messaging;
using ObvaVex.Commissioning.Mobile.Http;
using System;
using System.Threading.Tasks;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.Red
{
    public class RedManager : BaseHttpManager
    {
        #region Constructors

        /// <summary>
        /// maxRead and maxWrite are exposed to the base class only through the MaxReadCount and
        /// MaxWriteCount overrides.
        /// </summary>
        public RedManager(string token, string plant, string supervisor, string device, int maxRead, int maxWrite)
        {
            this.token = token;
            this.plant = plant;
            this.supervisor = supervisor;
            this.device = device;

            MaxReadCount = maxRead;
            MaxWriteCount = maxWrite;
        }

        #endregion Constructors

        #region AsProperties

        protected override int MaxReadCount { get; }
        protected override int MaxWriteCount { get; }
        /// <summary>
        /// Fixed at 500 regardless of constructor arguments.
        /// </summary>
        protected override int MinPollingDelay => 500;

        #endregion AsProperties

        #region ReadSections

        public async Task<(bool ok, string msg)> ReadSectionsBase(params HttpSection[] sections)
        {
            try
            {
                // A null sections array throws here and is caught below, so ReadSections(null)
                // returns (false, message).
                var channels = sections.Select(s => s.Name).ToArray();
                
                (var error, var values) = await RedAPI.GetRedValues(token, plant, supervisor, device, channels, false);
                if(string.IsNullOrWhiteSpace(error))
                {
                    //En este caso no podemos controlar los vacíos a false, porque RED los devuelve.
                    if (values.All(m => m.Value == null))
                        return (false, ApplicaStrings.EmptyValueIsInvalid);

                    // First throws if RED returns a code that matches no section name; the catch
                    // turns that into a failure, while sections assigned earlier keep their new
                    // values. With duplicate names, only the first section gets the value.
                    values.ForEach(v => sections.First(s => s.Name == v.Code).Value = v.Value);

                    return (true, null);
                }
                else
                    return (false, error);
            }
            catch(Exception e)
            {
                // Exception text becomes the message, so callers see the same tuple shape as an
                // API-level error.
                return (false, e.Message);
            }
        }

        public override async Task<(bool result, string message)> ReadSections(System.Collections.Generic.IEnumerable<HttpSection> sections) => await ReadSectionsBase(sections?.ToArray());

        public override async Task<(bool result, string message)> ReadSection(HttpSection section) => await ReadSectionsBase(new HttpSection[] { section });

        #endregion ReadSections

        #region WriteCoil

        public override async Task<(bool result, string message)> WriteSection(HttpSection section)
        {
            try
            {
                (var error, var written) = await RedAPI.SetRedValue(token, plant, supervisor, device, section.Name, section.Value, false);

                // The written flag and error string from RedAPI are passed back unchanged.
                return (written, error);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        #endregion WriteCoil

        #region Fields

        private readonly string token;
        private readonly string supervisor;
        private readonly string plant;
        private readonly string device;

        #endregion Fields
    }
}
