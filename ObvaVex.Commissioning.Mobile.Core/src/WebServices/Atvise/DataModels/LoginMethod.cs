/*
 * Login styles named in lower case to match the serialized text.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels
{
    public enum LoginMethod { http, form, none }
}
