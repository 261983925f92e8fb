using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using System;
using System.Linq;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Watch element associated to a parameter
    /// </summary>
    public class ParameterWatch : RuntimeWatch
	{
		#region Variables

		private readonly ParameterData parameterData;
		private readonly ParameterLayoutInfo layoutInfo;
		#endregion

		#region Properties

		#region public

		/// <summary>
		/// Parameter data model
		/// </summary>
		public ParameterData ParameterData { get { return parameterData; } }
		/// <summary>
		/// Parameter memory layout info
		/// </summary>
		public ParameterLayoutInfo LayoutInfo { get { return layoutInfo; } }
		/// <summary>
		/// Variable name
		/// </summary>
		public string Name { get { return parameterData.Name; } }

		/// <summary>
		/// Variable memory capacity
		/// </summary>
		public override int Capacity
		{
			get { return layoutInfo.Dimension; }
		}
		#endregion

		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="target">Target connection object</param>
		/// <param name="parameterData">Parameter data information</param>
		/// <param name="layoutInfo">Parameter memory layout info</param>
		public ParameterWatch(RuntimeTarget target, ParameterData parameterData, ParameterLayoutInfo layoutInfo) : base(target)
		{
			this.parameterData = parameterData;
			this.layoutInfo = layoutInfo;
			Expression = parameterData.Name;
			IsSampling = true;

			Update(target);
		}
		#endregion

		#region IVariableWatch implementation

		/// <summary>
		/// Method executed to return a clone of the watch
		/// </summary>
		/// <returns>Clone</returns>
		public override RuntimeWatch Clone()
		{
			return null;
		}

		/// <summary>
		/// Method executed when the configuration value has to be validated when the user changes its value
		/// </summary>
		/// <param name="value">Configuration value</param>
		/// <returns>Validation error</returns>
		public override string ValidateValue(ValueUnion value)
		{
			return value.ValidateValue(DataKind, parameterData.Min, parameterData.Max, Capacity);
		}

		/// <summary>
		/// Method executed to return the watch value as string
		/// </summary>
		/// <returns></returns>
		public override string GetTextValue()
		{
			return FormatValue(SelectedFormatter);
		}

		/// <summary>
		/// Method executed to update the watch value
		/// </summary>
		/// <param name="target">Target connection used to get the variable value</param>
		public override void Update(RuntimeTarget target)
		{
			if (target == null) return;

			if (!target.SegmentAddress.TryGetValue(layoutInfo.Segment, out uint address))
                address = 0;
			address += layoutInfo.Offset;

			uint lenght = 0;
			switch (parameterData.DataKind)
			{
				case DataKind.BOOL: lenght = 1; break;
				case DataKind.STRING:
				case DataKind.WSTRING:
					lenght = DataTypeConverter.GetStringSize(Capacity, parameterData.DataKind); break;
				default: lenght = parameterData.DataKind.GetSizeBit().DivideSize(8); break;
			}

			UpdateLayout(target, Expression, parameterData.DataKind, lenght, address, layoutInfo.Bit, (layoutInfo.Segment == SegmentKind.Retain));
		}

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return parameterData.Name;
		}
		#endregion
	}
}
