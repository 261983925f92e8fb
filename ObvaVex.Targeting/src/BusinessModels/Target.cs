using ObvaVex.Components.Contracts;
using ObvaVex.Components.Entities;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// Represents a target on the system.
    /// </summary>
    public abstract class Target : ServicesEntity, IResettable
    {
        #region Internal Constants

        /// <summary>
        /// Xml active attribute value.
        /// </summary>
        public const string XmlTag_Active = "Active";

        /// <summary>
        /// Xml name attribute value.
        /// </summary>
        public const string XmlTag_Name = "Name";

        /// <summary>
        /// Xml target ID attribute value.
        /// </summary>
        private const string XmlTag_Target = "Target";

        /// <summary>
        /// Xml type attribute value.
        /// </summary>
        private const string XmlTag_Type = "Type";
        #endregion

        #region Private Members

        /// <summary>
        /// Indicates if the target is the active target.
        /// </summary>
        private bool active;

        /// <summary>
        /// Indicates if the target is the default target.
        /// </summary>
        private bool isDefault;

        /// <summary>
        /// Indicates the target online status.
        /// </summary>
        protected bool online;

        /// <summary>
        /// Indicates the target online snapshot status.
        /// </summary>
        protected bool onlineSnapshot;

        /// <summary>
        /// Target name.
        /// </summary>
        private string name;
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the indicator if this target is the active target.
        /// </summary>
        /// <value><c>true</c> if this target is the active target; otherwise, <c>false</c>.</value>
        public virtual bool Active
        {
            get => active;
            set => SetProperty(ref active, value, XmlTag_Active);
        }

        /// <summary>
        /// Gets the indicator if this target is the default target.
        /// </summary>
        /// <value><c>true</c> if this target is the default target; otherwise, <c>false</c>.</value>
        public bool IsDefault
        {
            get => isDefault;
            protected set => SetProperty(ref isDefault, value);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, XmlTag_Name);
        }

        /// <summary>
        /// Gets or sets the on-line status of the target.
        /// </summary>
        public bool OnLine
        {
            get => online;
            set
            {
                if (SetProperty(ref online, value))
                {
                    OnPropertyChanged(nameof(CanStop));
                    OnPropertyChanged(nameof(CanReset));
                }
            }
        }

        /// <summary>
        /// Gets or sets the on-line snapshot status of the target.
        /// </summary>
        public bool OnLineSnapshot
        {
            get => onlineSnapshot;
            set
            {
                if (SetProperty(ref onlineSnapshot, value))
                    OnPropertyChanged(nameof(CanStop));
            }
        }

        public virtual bool CanDebugProject => true;

        /// <summary>
        /// Gets the type of the target.
        /// </summary>
        public virtual string Type => XmlTag_Target;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Target"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Target(string name)
        {
            Name = name;
        }

        #endregion

        /// <summary>
        /// Determines whether this instance can be reseted.
        /// </summary>
        public virtual bool CanReset => !OnLine && !IsDefault;

        /// <summary>
        /// Resets this instance, if possible.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Synchronize the target.
        /// </summary>
        public virtual void Synchronize()
        {

        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <param name="password">If active must reconnect, this parameter must be set</param>
        /// <returns><c>true</c>, if the connection was established, <c>false</c> otherwise.</returns>
        public virtual bool Connect(string password = "")
        {
            OnLine = true;
            return true;
        }

        /// <summary>
        /// Connects asynchronous.
        /// </summary>
        /// <returns>Returns Task.</returns>
        public Task ConnectAsync()
        {
            return Utils.TaskUtils.DoAction(() => Connect(), nameof(ConnectAsync));
        }

        /// <summary>
        /// Disconnects this instance. 
        /// </summary>
        /// <returns><c>true</c>, if connection closed, <c>false</c> otherwise.</returns>
        public virtual bool Disconnect()
        {
            OnLine = false;
            return true;
        }

        /// <summary>
        /// Disconnects asynchronous.
        /// </summary>
        /// <returns>Returns Task.</returns>
        public Task DisconnectAsync()
        {
            return Utils.TaskUtils.DoAction(() => Disconnect(), nameof(DisconnectAsync));
        }

        /// <summary>
        /// Updates the target status.
        /// </summary>
        /// <param name="reload">If set to <c>true</c> reloads.</param>
        /// <param name="changedSources">If set to <c>true</c> only updates status for evaluating modified sources.</param>
        public virtual void UpdateStatus(bool reload = true, bool changedSources = false)
        {
        }

        /// <summary>
        /// Saves the target into XML.
        /// </summary>
        /// <returns>Returns the target as an XElement on success, <c>null</c> otherwise.</returns>
        public virtual XElement SaveToXml()
        {
            return new XElement(XmlTag_Target,
                new XElement(XmlTag_Name, Name),
                new XElement(XmlTag_Type, Type),
                new XElement(XmlTag_Active, Active)
                );
        }

        /// <summary>
        /// Loads the target from XML.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual void LoadFromXml(XElement element)
        {
        }


        public bool BreakpointSupported { get; protected set; }
        public virtual bool CanBreak => false;
        public virtual bool CanStartOrContinue => false;
        public virtual bool CanStep => false;
        public virtual bool CanStop => false;

        public virtual void Break()
        {
        }

        public virtual void ContextChanged(bool noGoto = false)
        {
        }

        public virtual void StartOrContinue()
        {
        }

        public virtual void StepInto()
        {
        }

        public virtual void StepOut()
        {
        }

        public virtual void StepOver()
        {
        }

        public virtual void Stop()
        {
        }
    }
}
