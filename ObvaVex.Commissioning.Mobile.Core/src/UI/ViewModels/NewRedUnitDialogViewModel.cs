/*
 * Backs a dialog for registering a new unit. The user picks a model, an address from 1 to 247, a
 * port, and either a baud rate or an IP address depending on that port, and types a description.
 * Choosing a model copies its stored settings into the other selectors. Each setter that affects
 * validity re-raises CanComplete, so the confirm state follows the current input. The port decides
 * which of the baud rate and IP fields is shown and checked. Result and the ManualResetEvent are
 * kept for the caller and are not filled or signalled here.
 */
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Components.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class NewRedUnitDialogViewModel : NotificableEntity
    {
        #region wrappers
        private IEnumerable<RedModel> _models;
        public IEnumerable<RedModel> ModelsSource
        {
            get { return _models; }
            set { SetProperty(ref _models, value); }
        }

        private RedModel _selectedModel;
        public RedModel SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                // After storing the model, its settings are pushed into the other properties,
                // whose own setters raise CanComplete. A null model sets them all to null.
                SetProperty(ref _selectedModel, value);
                SelectedAddress = _selectedModel?.Address;
                // Ports are matched by comparing the numeric code as text with the model's Port
                // string, so a model with Port "2" selects the BMS2 entry. No match gives a null
                // port, which hides both the baud rate and IP fields and blocks CanComplete.
                SelectedPort = _ports.FirstOrDefault(p => p.Code.ToString() == _selectedModel?.Port);
                SelectedBaudrate = _selectedModel?.Baudrate;
                IpAddress = _selectedModel?.IPAddress;
            }
        }

        private List<string> _address = new List<string>();
        public List<string> AddressSource
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        private string _selectedAddress;
        public string SelectedAddress
        {
            get { return _selectedAddress; }
            set
            {
                SetProperty(ref _selectedAddress, value);
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty(ref _description, value);
                OnPropertyChanged(nameof(HasErrorDescription));
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        public bool HasErrorDescription
        {
            get
            {
                // Only null or empty counts as missing, so a description made of spaces passes.
                return string.IsNullOrEmpty(Description);
            }
        }

        private string _ipAddress;
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                SetProperty(ref _ipAddress, value);
                OnPropertyChanged(nameof(HasErrorIpAddress));
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        public bool HasErrorIpAddress
        {
            get
            {
                if (string.IsNullOrEmpty(IpAddress))
                    return true;
                Regex regEx = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
                return !regEx.IsMatch(IpAddress);
            }
        }

        private bool _showBoudrate;
        public bool ShowBoudrate
        {
            get { return _showBoudrate; }
            set
            {
                SetProperty(ref _showBoudrate, value);
            }
        }

        private bool _showIpAddress;
        public bool ShowIpAddress
        {
            get { return _showIpAddress; }
            set
            {
                SetProperty(ref _showIpAddress, value);
            }
        }

        public bool CanComplete
        {
            get
            {
                // The checks run in order and the first failing one decides. Baud rate and IP are
                // only required when their field is shown, so a BMS port needs no IP and ETH needs
                // no baud rate.
                if (SelectedModel == null)
                    return false;
                if (SelectedAddress == null)
                    return false;
                if (HasErrorDescription)
                    return false;
                if (SelectedPort == null)
                    return false;
                if (ShowBoudrate && SelectedBaudrate == null)
                    return false;
                if (ShowIpAddress && HasErrorIpAddress)
                    return false;
                return true;
            }
        }

        // weak binding texts
        public string Title { get { return Resources.ApplicaStrings.NewUnit; } }
        public string ModelTitle { get { return Resources.ApplicaStrings.Model; } }
        public string QRTitle { get { return Resources.ApplicaStrings.ScanQRCode; } }
        public string AddressTitle { get { return Resources.ApplicaStrings.Address; } }
        public string DescriptionTitle { get { return Resources.ApplicaStrings.Description; } }
        public string PortTitle { get { return Resources.ApplicaStrings.Port; } }
        public string BaudrateTitle { get { return Resources.ApplicaStrings.Baudrate; } }
        public string IPTitle { get { return Resources.ApplicaStrings.IpAddress; } }

        public class RedPort
        {
            public int Code { get; set; }
            public string Name
            {
                get
                {
                    // Codes 1 and 2 name the BMS ports; every other code, including the 3 in the
                    // default list, is shown as ETH.
                    switch (Code)
                    {
                        case 1:
                            return "BMS1";
                        case 2:
                            return "BMS2";
                        default:
                            return "ETH";
                    }
                }
            }
            public RedPort(int code) { Code = code; }
        }

        /// <summary>
        /// The SelectedModel setter looks a port up in this list when the constructor runs it.
        /// Field initializers run before the constructor body, so the list is already filled.
        /// </summary>
        private List<RedPort> _ports = new List<RedPort>
        {
            new RedPort(1),
            new RedPort(2),
            new RedPort(3)
        };

        public List<RedPort> PortsSource
        {
            get { return  _ports; }
            set { SetProperty(ref _ports, value); }
        }

        private RedPort _selectedPort;
        public RedPort SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                SetProperty(ref _selectedPort, value);
                // For a non-null port exactly one of the two flags is true, and for null both are
                // false. Hidden fields keep their values but are no longer checked by CanComplete.
                ShowBoudrate = value != null && (value.Code == 1 || value.Code == 2);
                ShowIpAddress = value != null && (value.Code !=1 && value.Code != 2);
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        private List<string> _baudrates = new List<string> { "9600", "19200", "38400", "57600", "115200", };

        public List<string> BaudratesSource
        {
            get { return _baudrates; }
            set { SetProperty(ref _baudrates, value); }
        }

        private string _selectedBaudrate;
        public string SelectedBaudrate
        {
            get { return _selectedBaudrate; }
            set
            {
                SetProperty(ref _selectedBaudrate, value);
                OnPropertyChanged(nameof(CanComplete));
            }
        }
        #endregion
        

        #region Events/Handlers

        public ManualResetEvent ManualResetEvent { get; set; }

        public string PositiveButtonText { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public (RedModel model, string description, bool rescan)? Result { get; set; }

        #endregion

        public NewRedUnitDialogViewModel(IEnumerable<RedModel> models, RedModel preSelected, ManualResetEvent manualResetEvent)
        {            
            ModelsSource = models;
            // Address choices are the strings "1" to "247" inclusive, added to the list created by
            // the field initializer.
            for (int i = 1; i <= 247; i++)
            {
                AddressSource.Add(i.ToString());
            }
            // Going through the setter rather than the field fills address, port, baud rate and IP
            // from the preselected model, or leaves them null when it is null.
            SelectedModel = preSelected;
            ManualResetEvent = manualResetEvent;
            PositiveButtonText = Resources.ApplicaStrings.Ok;
            NegativeButtonText = Resources.ApplicaStrings.Cancel;
        }
    }
}
