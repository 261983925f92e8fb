using ObvaVex.Components.Entities;
using System;

namespace ObvaVex.Commissioning.BusinessModels
{
	/// <summary>
	/// Parameter tags
	/// </summary>
	public class ParameterTag : NotificableEntity
	{
		#region Variables

		private string color;
		private bool enabled;
		private Func<string> name;
		private bool hasIcon;
		#endregion

		#region Properties

		#region public

		/// <summary>
		/// Color of the parameter
		/// </summary>
		public string Color
		{
			get { return color; }
			set { SetProperty(ref color, value); }
		}

		/// <summary>
		/// Parameter Display
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set { SetProperty(ref enabled, value); }
		}
		/// <summary>
		/// name
		/// </summary>
		public Func<string> Name
		{
			get { return name; }
			set { SetProperty(ref name, value); }
		}
		/// <summary>
		/// name
		/// </summary>
		public string ActualName
		{
			get { return Name(); }
		}

		/// <summary>
		/// Has Icon
		/// </summary>
		public bool HasIcon
		{
			get { return hasIcon; }
			set { SetProperty(ref hasIcon, value); }
		}

		/// <summary>
		/// Iconsource
		/// </summary>
		public string IconSource { get; set; } = string.Empty;

		/// <summary>
		/// Is Enabled
		/// </summary>
		public bool IsEnabled
		{
			get { return isEnabled; }
			set { SetProperty(ref isEnabled, value); }
		}
		private static Random random = new Random();
		private bool isEnabled = true;
		#endregion



		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public ParameterTag()
		{
			Color = String.Format("#{0:X6}", random.Next(0x1000000));
			Enabled = false;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public ParameterTag(Func<string> name) : this()
		{
			Name = name;
		}

		/// <summary>
		/// Method executed when the object is converted into a string
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return Name();
		}

		#endregion
	}
}
