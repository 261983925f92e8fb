using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Resources;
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

        /// <summary>The zones the user can choose from, in file order; the first is null (every value in its own unit).</summary>
        public static List<ISAI_UoMZoneIndexT?> AvailableZones { get; } = new List<ISAI_UoMZoneIndexT?>();

        /// <summary>The name of each zone, as the ISAI project file gives it.</summary>
        private static Dictionary<ISAI_UoMZoneIndexT, string> ZoneNames { get; } = new Dictionary<ISAI_UoMZoneIndexT, string>();

        /// <summary>
        /// Loads the units, symbols and conversion zones of the ISAI project <paramref name="isai"/> (its <c>isai_uom</c>
        /// section), replacing those loaded before; the chosen zone is reset.
        /// </summary>
        public static void Load(ISAI_section_list isai)
        {
            Unload();

            foreach (ISAI_UoMItemT unit in isai?.isai_uom?.u ?? new ISAI_UoMItemT[0])
                Symbols[(ISAI_VarUoMT)unit.id] = unit.sym ?? string.Empty;

            AvailableZones.Add(null);
            foreach (ISAI_UoMZoneT zone in isai?.isai_uom?.z ?? new ISAI_UoMZoneT[0])
            {
                var index = (ISAI_UoMZoneIndexT)zone.idx;
                if (Zones.ContainsKey(index))
                    continue;

                Zones[index] = (zone.c ?? new ISAI_UoMConversionT[0])
                    .GroupBy(c => (ISAI_VarUoMT)c.from)
                    .ToDictionary(g => g.Key, g => new ISAIUoMConversion { From = g.Key, To = (ISAI_VarUoMT)g.First().to, Factor = g.First().k, Offset = g.First().o });
                ZoneNames[index] = zone.name;
                AvailableZones.Add(index);
            }
        }

        /// <summary>Forgets the units, symbols and zones loaded; values are shown in their own unit again.</summary>
        public static void Unload()
        {
            Zones.Clear();
            Symbols.Clear();
            ZoneNames.Clear();
            AvailableZones.Clear();
            ConversionZone = null;
        }

        /// <summary>The name shown for <paramref name="zone"/>: its name in the project file, else its number; <c>UOM_NO</c> for null (no conversion).</summary>
        public static string GetLocalizedString(ISAI_UoMZoneIndexT? zone)
        {
            if (!zone.HasValue)
                return CommissioningStrings.UOM_NO;

            return ZoneNames.TryGetValue(zone.Value, out string name) && !string.IsNullOrWhiteSpace(name) ? name : ((int)zone.Value).ToString();
        }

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
