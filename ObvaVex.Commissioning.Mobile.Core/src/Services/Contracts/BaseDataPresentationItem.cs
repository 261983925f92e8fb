/*
 * Holds one value read from a controller together with its read time, data kind and units, and
 * turns it into a number and unit symbol for display. Units come from the ISAI unit when one is
 * set, otherwise from the plain unit of measure. The same choice drives both the converted number
 * and the symbol, so the two always come from one source. A shared conversion service, resolved
 * once from the IoC container, serves every instance.
 */
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// Represents the base data presentation item.
    /// </summary>
    public abstract class BaseDataPresentationItem
    {
        #region Static Properties

        /// <summary>
        /// Cache for the resolved service; it stays null until ConversionService is first read, and
        /// every later read reuses the same instance.
        /// </summary>
        private static ConversionService _conversionService;
        /// <summary>
        /// Gets the <see cref="ConversionService"/> implementation.
        /// </summary>
        public static ConversionService ConversionService => _conversionService ?? (_conversionService = IoC.Instance.Resolve<ConversionService>());

        #endregion
        #region Properties

        /// <summary>
        /// Gets the <see cref="double"/> representation of the <see cref="Value"/> value.
        /// </summary>
        public double? ConvertedDoubleValue => GetConvertedDoubleValue(Value, DataKind, UoM, ISAI_UoM);

        /// <summary>
        /// Gets the date when the data was retrieved.
        /// </summary>
        public virtual DateTime Date { get; set; }

        /// <summary>
        /// Gets the <see cref="ISAI_VarUoMT"/> value which defines the value conversions and expected data presentation. If not specified, the <see cref="UoM"/> value will be used.
        /// </summary>
        public virtual ISAI_VarUoMT? ISAI_UoM { get; set; }

        /// <summary>
        /// Gets the <see cref="UnitOfMeasure"/> value used to define hte conversions and expected presentation.
        /// </summary>
        public virtual UnitOfMeasure UoM { get; set; }

        /// <summary>
        /// Gets the <see cref="DataKind"/> value.
        /// </summary>
        public virtual DataKind DataKind { get; set; }

        /// <summary>
        /// Gets the <see cref="Date"/> representation in local format.
        /// </summary>
        public DateTime LocalDate => Date.ToLocalTime();

        /// <summary>
        /// Gets the retrieved value.
        /// </summary>
        public virtual ValueUnion? Value { get; }

        /// <summary>
        /// Gets a boolean value indicating whether the variable defines a boolean value.
        /// </summary>
        public bool IsBoolean => DataKind == DataKind.BOOL;

        /// <summary>
        /// Gets a boolean value indicating whether the variable defines an integer value.
        /// </summary>
        public bool IsInteger => DataKind.MatchWith(DataKind.ALLINTTypes | DataKind.ALLUINTTypesBitString);

        /// <summary>
        /// Gets the UoM symbol.
        /// </summary>
        public string UomSymbol
        {
            get
            {
                // The ISAI unit takes priority. The plain UoM is used only when ISAI_UoM is null,
                // matching the choice in GetConvertedDoubleValue.
                if (!ISAI_UoM.HasValue)
                {
                    return ConversionService.GetSymbol(UoM);
                }
                else
                {
                    return ISAIConversionService.GetConvertedSymbol(ISAI_UoM);
                }
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="BaseDataPresentationItem"/> object.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="value"></param>
        /// <param name="dataKind"></param>
        /// <param name="uom"></param>
        /// <param name="isai_uom"></param>
        public BaseDataPresentationItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom)
        {
            Date = date;
            DataKind = dataKind;
            // Value has no setter, so this constructor is the only place the base class assigns
            // it.
            Value = value;
            UoM = uom;
            ISAI_UoM = isai_uom;
        }

        #endregion
        #region Static Methods

        /// <summary>
        /// Gets the <see cref="double"/> value based on the <see cref="ValueUnion"/> object, <see cref="dataKind"/> and <see cref="ISAI_UoM"/>.
        /// </summary>
        /// <param name="value">The <see cref="ValueUnion"/> value.</param>
        /// <param name="dataKind">The <see cref="DataKind"/> of the value.</param>
        /// <param name="uom">The given <see cref="UnitOfMeasure"/>.</param>
        /// <param name="isai_uom">The ISAI-specific <see cref="ISAI_VarUoMT"/>.</param>
        /// <returns>Returns the <see cref="double"/> representation of the value, or null if not supported.</returns>
        public static double? GetConvertedDoubleValue(ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom)
        {
            // A missing reading yields null rather than zero, so callers can tell "no data" from a
            // real 0.
            if (value == null)
            {
                return null;
            }
            else
            {
                // Converts first and reads the result as a double afterwards. The converted
                // ValueUnion is interpreted using the same dataKind as the raw one, so both
                // conversion services must keep the value's kind unchanged.
                return GetDoubleValue(isai_uom != null ? ISAIConversionService.ConvertValueFrom(value.Value, dataKind, isai_uom) : ConversionService.ConvertValueFrom(value.Value, dataKind, uom), dataKind);
            }
        }

        /// <summary>
        /// Picks which field of the union to read from the data kind. The checks run in order and
        /// the first match wins, so Boolean is tested before the numeric kinds.
        /// </summary>
        private static double? GetDoubleValue(ValueUnion? value, DataKind dataKind)
        {
            if (dataKind == DataKind.BOOL)
            {
                // A Boolean maps true to 1 and false to 0, while a null value stays null. For
                // example, a true value with any unit gives 1.
                return value != null ? value.Value.BOOL ? 1 : 0 : (double?)null;
            }
            else if (dataKind.MatchWith(DataKind.ALLINTTypes))
            {
                return value?.LINT;
            }
            else if (dataKind.MatchWith(DataKind.ALLUINTTypesBitString))
            {
                // Bit-string kinds share this branch, so their raw pattern is shown as an unsigned
                // integer.
                return value?.ULINT;
            }
            else if (dataKind.MatchWith(DataKind.REAL))
            {
                return value?.REAL;
            }
            else if (dataKind.MatchWith(DataKind.LREAL))
            {
                return value?.LREAL;
            }
            else
            {
                // Any kind not matched above gives null, so ConvertedDoubleValue is also null for
                // such variables even when a value was read.
                return null;
            }
        }

        #endregion
    }
}
