/*
 * Certification tiers whose names match the lower-case JSON text.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels
{
    public enum CertficiationLevel { basic, advanced, scada, multipoint }
}
