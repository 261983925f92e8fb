/*
 * Base class for password-entry screens that requires passwords of exactly four characters.
 * Subclasses supply Password and use the helpers here to check it.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public abstract class PasswordManagerViewModel : BaseMobileNavigableViewModel
    {
        public const int PSW_LENGHT = 4;
        public abstract string Password { get; set; }
        public int PasswordLenght => PSW_LENGHT;
        protected bool ValidLenghtPassword(string passwordToValidate) =>
            passwordToValidate != null && passwordToValidate.Length == PasswordLenght;

        /// <summary>
        /// Returns an empty string when the length is valid, otherwise the localized
        /// must-be-N-characters message with 4 filled in; for example, "123" or null fails and
        /// "1234" passes.
        /// </summary>
        protected string LenghtPasswordValidation(string passwordToValidate) =>
            ValidLenghtPassword(passwordToValidate) ? string.Empty : string.Format(ApplicaStrings.PasswordMustBeOfNCharacters, PasswordLenght);
    }
}
