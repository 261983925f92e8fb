using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Converts values between units of measure: a value in a parameter's unit is shown in the unit that the chosen
    /// <see cref="ConversionZone"/> (NO, SI, Imperial ...) gives for it. The units, their factor and offset to the
    /// reference unit of their quantity, their symbols and the zones come from <see cref="ConversionInfo.Default"/>.
    /// Registered as a singleton; the callers store the chosen zone's id themselves.
    /// </summary>
    public class ConversionService
    {
        /// <summary>Id of the zone that shows every value in its own unit.</summary>
        public const string NoConversionZoneId = "NO";

        private static readonly Dictionary<int, string> PrefixSymbols = new Dictionary<int, string>
        {
            { -12, "p" }, { -9, "n" }, { -6, "µ" }, { -3, "m" }, { -2, "c" }, { -1, "d" },
            { 1, "da" }, { 2, "h" }, { 3, "k" }, { 6, "M" }, { 9, "G" }, { 12, "T" },
        };

        private readonly ConversionInfo info;
        private ConversionZone conversionZone;

        /// <summary>Initializes a new instance over the units and zones shipped with the application.</summary>
        public ConversionService()
        {
            info = ConversionInfo.Default;
            AvailableZones = info.Zones.ToList();
            conversionZone = AvailableZones.FirstOrDefault(z => z.Id == NoConversionZoneId) ?? AvailableZones.FirstOrDefault();
        }

        /// <summary>The zones the user can choose from; the first is "NO" (no conversion).</summary>
        public List<ConversionZone> AvailableZones { get; }

        /// <summary>The zone values are shown in; at start "NO", so values keep their own unit.</summary>
        public ConversionZone ConversionZone
        {
            get => conversionZone;
            set => conversionZone = value;
        }

        /// <summary>
        /// Converts <paramref name="value"/>, a value of <paramref name="dataKind"/> in <paramref name="uom"/>, to the unit
        /// that the current zone shows. The result keeps the kind: integers are rounded to the nearest whole number.
        /// Booleans, texts, times, values without unit and units the zone keeps come back unchanged.
        /// </summary>
        public ValueUnion ConvertValueFrom(ValueUnion value, DataKind dataKind, UnitOfMeasure uom)
        {
            if (uom == null || !dataKind.MatchWith(DataKind.ALLINTTypes | DataKind.ALLUINTTypesBitString | DataKind.ALLREALTypes))
                return value;

            UnitOfMeasure target = GetConvertedUnit(uom);
            if (target == null || ReferenceEquals(target, uom))
                return value;

            double? converted = Convert(value.LREAL, uom, target);
            return converted.HasValue ? ToValueOfKind(converted.Value, dataKind) : value;
        }

        /// <summary>The symbol of the unit that a value in <paramref name="uom"/> is shown in within the current zone ("°F", "kg", "L/h"); empty without unit.</summary>
        public string GetSymbol(UnitOfMeasure uom)
        {
            if (uom == null)
                return string.Empty;

            return GetUnitSymbol(GetConvertedUnit(uom) ?? uom);
        }

        /// <summary>The unit that a value in <paramref name="uom"/> is shown in within the current zone; <paramref name="uom"/> itself when the zone keeps it.</summary>
        private UnitOfMeasure GetConvertedUnit(UnitOfMeasure uom)
        {
            if (ConversionZone == null)
                return uom;

            if (uom is BasicUnitOfMeasure basic)
                return GetConvertedUnit(basic) ?? uom;

            if (uom is CompositeUnitOfMeasure composite)
            {
                var converted = composite.Units.Select(u => GetConvertedUnit(u)).ToList();
                return converted.Any(u => u != null) ? new CompositeUnitOfMeasure(composite.Units.Zip(converted, (u, c) => c ?? u).ToList()) : uom;
            }

            return uom;
        }

        /// <summary>The unit the current zone shows <paramref name="unit"/> in, with the same degree; null when it keeps it.</summary>
        private BasicUnitOfMeasure GetConvertedUnit(BasicUnitOfMeasure unit)
        {
            // First the unit as written (MILLIMETER), then the unit without prefix and degree (METER).
            string shownId = ConversionZone.GetShownUnitId(unit.Id);
            bool exact = shownId != null;
            if (!exact)
                shownId = ConversionZone.GetShownUnitId(unit.Unit);
            if (shownId == null)
                return null;

            var shown = UnitOfMeasure.Parse(shownId) as BasicUnitOfMeasure;
            if (shown == null || shown.UnitRef != unit.UnitRef)
                return null;

            if (!exact)
                shown = (BasicUnitOfMeasure)shown.Clone(unit.Degree);
            return shown.Equals(unit) ? null : shown;
        }

        /// <summary>Converts <paramref name="value"/> from <paramref name="from"/> to <paramref name="to"/>; null when a unit is unknown.</summary>
        private double? Convert(double value, UnitOfMeasure from, UnitOfMeasure to)
        {
            if (from is BasicUnitOfMeasure basicFrom && to is BasicUnitOfMeasure basicTo)
            {
                ConversionUnit unitFrom = FindUnit(basicFrom.Unit), unitTo = FindUnit(basicTo.Unit);
                if (unitFrom == null || unitTo == null)
                    return null;

                if (basicFrom.Degree == 1 && basicTo.Degree == 1)
                {
                    // Through the reference unit; the offsets count only for a unit on its own (°F, K).
                    double reference = value * Scale(basicFrom, unitFrom) + unitFrom.Offset;
                    return (reference - unitTo.Offset) / Scale(basicTo, unitTo);
                }

                return value * Math.Pow(Scale(basicFrom, unitFrom), basicFrom.Degree) / Math.Pow(Scale(basicTo, unitTo), basicTo.Degree);
            }

            if (from is CompositeUnitOfMeasure compositeFrom && to is CompositeUnitOfMeasure compositeTo)
            {
                // Each part by its factor, as the parts of a composite unit carry no offset.
                double result = value;
                foreach (var pair in compositeFrom.Units.Zip(compositeTo.Units, (f, t) => new { f, t }))
                {
                    ConversionUnit unitFrom = FindUnit(pair.f.Unit), unitTo = FindUnit(pair.t.Unit);
                    if (unitFrom == null || unitTo == null)
                        return null;
                    result *= Math.Pow(Scale(pair.f, unitFrom), pair.f.Degree) / Math.Pow(Scale(pair.t, unitTo), pair.t.Degree);
                }
                return result;
            }

            return null;
        }

        /// <summary>How many reference units one <paramref name="unit"/> (with its prefix) is.</summary>
        private static double Scale(BasicUnitOfMeasure unit, ConversionUnit conversion)
        {
            return Math.Pow(10, unit.MultiplierPower) * conversion.Factor;
        }

        private ConversionUnit FindUnit(string id)
        {
            return info.Units.FirstOrDefault(u => u.Id == id);
        }

        private string GetUnitSymbol(UnitOfMeasure uom)
        {
            if (uom is BasicUnitOfMeasure basic)
                return GetUnitSymbol(basic, Math.Abs(basic.Degree));

            if (uom is CompositeUnitOfMeasure composite)
            {
                string positive = string.Join("·", composite.Units.Where(u => u.Degree > 0).Select(u => GetUnitSymbol(u, u.Degree)));
                string negative = string.Join("·", composite.Units.Where(u => u.Degree < 0).Select(u => GetUnitSymbol(u, -u.Degree)));
                if (positive.Length == 0)
                    positive = "1";
                return negative.Length == 0 ? positive : positive + "/" + negative;
            }

            return uom?.Id ?? string.Empty;
        }

        private string GetUnitSymbol(BasicUnitOfMeasure unit, int degree)
        {
            if (unit.Degree == 0)
                return string.Empty;

            string symbol = FindUnit(unit.Unit)?.Symbol ?? unit.Unit;
            if (unit.MultiplierPower != 0)
                symbol = (PrefixSymbols.TryGetValue(unit.MultiplierPower, out string prefix) ? prefix : "10^" + unit.MultiplierPower + "·") + symbol;

            switch (degree)
            {
                case 1: return symbol;
                case 2: return symbol + "²";
                case 3: return symbol + "³";
                default: return symbol + "^" + degree;
            }
        }

        /// <summary>A number as a value of <paramref name="dataKind"/>: rounded to a whole number for the integer kinds.</summary>
        internal static ValueUnion ToValueOfKind(double value, DataKind dataKind)
        {
            if (dataKind.MatchWith(DataKind.ALLREALTypes))
                return new ValueUnion(value);
            if (dataKind.MatchWith(DataKind.ALLINTTypes))
                return new ValueUnion((long)Math.Round(value, MidpointRounding.AwayFromZero));
            return new ValueUnion((ulong)Math.Max(0, Math.Round(value, MidpointRounding.AwayFromZero)));
        }
    }
}
