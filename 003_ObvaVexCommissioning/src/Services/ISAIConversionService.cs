using System.Collections.Generic;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Converts the values of variables whose unit is an ISAI unit (<see cref="ISAI_VarUoMT"/>, from an ISAI project
    /// file): within the chosen <see cref="ConversionZone"/>, a unit listed in <see cref="Zones"/> is shown in the
    /// conversion's <see cref="ISAIUoMConversion.To"/> unit; any other unit is shown as it is.
    /// </summary>
    public static class ISAIConversionService
    {
        /// <summary>For each zone, the conversions of its units, by the unit converted from.</summary>
        public static Dictionary<ISAI_UoMZoneIndexT, Dictionary<ISAI_VarUoMT, ISAIUoMConversion>> Zones { get; } = new Dictionary<ISAI_UoMZoneIndexT, Dictionary<ISAI_VarUoMT, ISAIUoMConversion>>();

        /// <summary>The symbol of each known ISAI unit.</summary>
        public static Dictionary<ISAI_VarUoMT, string> Symbols { get; } = new Dictionary<ISAI_VarUoMT, string>();

        /// <summary>The zone values are shown in; null shows every value in its own unit.</summary>
        public static ISAI_UoMZoneIndexT? ConversionZone { get; set; }

        /// <summary>
        /// Converts <paramref name="value"/>, a value of <paramref name="dataKind"/> in <paramref name="uom"/>, to the unit the
        /// current zone shows it in; the result keeps the kind (integers are rounded). Unchanged when the zone keeps the unit.
        /// </summary>
        public static ValueUnion ConvertValueFrom(ValueUnion value, DataKind dataKind, ISAI_VarUoMT? uom)
        {
            if (!dataKind.MatchWith(DataKind.ALLINTTypes | DataKind.ALLUINTTypesBitString | DataKind.ALLREALTypes))
                return value;

            ISAIUoMConversion conversion = GetConversion(uom);
            if (conversion == null)
                return value;

            return ConversionService.ToValueOfKind(value.LREAL * conversion.Factor + conversion.Offset, dataKind);
        }

        /// <summary>The symbol of the unit that a value in <paramref name="uom"/> is shown in; empty for no unit or an unknown one.</summary>
        public static string GetConvertedSymbol(ISAI_VarUoMT? uom)
        {
            if (!uom.HasValue || uom.Value == ISAI_VarUoMT.None)
                return string.Empty;

            ISAI_VarUoMT shown = GetConversion(uom)?.To ?? uom.Value;
            return Symbols.TryGetValue(shown, out string symbol) ? symbol : string.Empty;
        }

        private static ISAIUoMConversion GetConversion(ISAI_VarUoMT? uom)
        {
            if (!uom.HasValue || !ConversionZone.HasValue
                || !Zones.TryGetValue(ConversionZone.Value, out var conversions)
                || !conversions.TryGetValue(uom.Value, out var conversion))
                return null;

            return conversion;
        }
    }

    /// <summary>How a value in an ISAI unit is shown in another: the value times <see cref="Factor"/> plus <see cref="Offset"/>.</summary>
    public class ISAIUoMConversion
    {
        /// <summary>The unit converted from.</summary>
        public ISAI_VarUoMT From { get; set; }

        /// <summary>The unit shown.</summary>
        public ISAI_VarUoMT To { get; set; }

        /// <summary>The factor from <see cref="From"/> to <see cref="To"/>.</summary>
        public double Factor { get; set; } = 1;

        /// <summary>The offset added after <see cref="Factor"/>.</summary>
        public double Offset { get; set; }
    }
}
