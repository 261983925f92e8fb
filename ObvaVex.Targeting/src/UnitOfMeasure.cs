/*
 * Parses unit-of-measure text into basic or composite units, compares them, and cancels the units
 * that two composites share. Parse splits the text at the first "_PER_" and parses each side on
 * its own. It then builds a composite whose right-hand unit has its degree negated. Otherwise it
 * strips at most one degree prefix and then one multiplier prefix, and looks the rest up in
 * ConversionInfo.Default.Units. Id caches ToText on first use. Simplify reduces two composites by
 * running SubtractUnits on each against the other's original units.
 */
namespace ObvaVex.Targeting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>Base-class for units of measure.</summary>
    public abstract class UnitOfMeasure : IEquatable<UnitOfMeasure>
    {
        #region Constants

        /// <summary>Separator tag used to describe "per" in an unit-of-measure.</summary>
        protected const string PerSeparator = "_PER_";

        /// <summary>Degree prefix for a unit of measure.</summary>
        protected static readonly string[] DegreePrefix = { "", "", "SQUARE_", "CUBIC_" };

        #endregion

        #region Properties

        /// <summary>Gets the collection of prefix multipliers for this unit.</summary>
        protected static Dictionary<string, int> PrefixMultipliers
        {
            get
            {
                // The table is built on first access and reused after that. Each value is a power
                // of ten. No key is a prefix of another, so at most one key can match a given
                // text, and the enumeration order in Parse does not change the result.
                if (prefixMultipliers == null)
                {
                    prefixMultipliers = new Dictionary<string, int>();
                    prefixMultipliers.Add("PICO", -12);
                    prefixMultipliers.Add("NANO", -9);
                    prefixMultipliers.Add("MICRO", -6);
                    prefixMultipliers.Add("MILLI", -3);
                    prefixMultipliers.Add("CENTI", -2);
                    prefixMultipliers.Add("DECI", -1);
                    prefixMultipliers.Add("DECA", 1);
                    prefixMultipliers.Add("HECTO", 2);
                    prefixMultipliers.Add("KILO", 3);
                    prefixMultipliers.Add("MEGA", 6);
                    prefixMultipliers.Add("GIGA", 9);
                    prefixMultipliers.Add("TERA", 12);
                    // These word prefixes end in "_" so they stay separate from the unit name that
                    // follows. For example, "THOUSANDS_" gives a power of 3, the same as "KILO".
                    prefixMultipliers.Add("THOUSANDTHS_", -3);
                    prefixMultipliers.Add("CENTS_", -2);
                    prefixMultipliers.Add("TENTHS_", -1);
                    prefixMultipliers.Add("DOZENS_", 1);
                    prefixMultipliers.Add("HUNDREDTHS_", 2);
                    prefixMultipliers.Add("THOUSANDS_", 3);
                }

                return prefixMultipliers;
            }
        }

        /// <summary>Gets a string representing this unit-of-measure.</summary>
        public string Id => id ?? (id = ToText());

        /// <summary>Gets a value indicating whether this is a composite unit.</summary>
        public virtual bool IsComposite => false;

        #endregion

        #region Attributes

        private static Dictionary<string, int> prefixMultipliers = null;

        private string id;

        #endregion

        #region Methods

        /// <summary>Parses a unit-of-measure.</summary>
        public static UnitOfMeasure Parse(string text)
        {
            // A null input is handled as an empty string, so the IndexOf and StartsWith calls
            // below do not throw.
            if (text == null) text = string.Empty;

            // Composite unit
            UnitOfMeasure result = null;
            // Only the first separator splits the text. Everything after it is parsed as the
            // denominator.
            int sepIndex = text.IndexOf(PerSeparator);
            if (sepIndex >= 0)
            {
                // Parse both units
                var from = (BasicUnitOfMeasure)Parse(text.Substring(0, sepIndex));
                // Skips past the whole "_PER_" tag so the right-hand parse starts at the
                // denominator's first character.
                int indexTo = sepIndex + PerSeparator.Length;
                var to = (BasicUnitOfMeasure)Parse(text.Substring(indexTo, text.Length - indexTo));

                // Yield a composite
                if (from != null && to != null)
                {
                    // The denominator is cloned with a negated degree, so "SQUARE_A_PER_B" yields
                    // A at degree 2 and B at degree -1. If either side fails to parse, result
                    // stays null.
                    result = new CompositeUnitOfMeasure(from, (BasicUnitOfMeasure)to.Clone(-to.Degree));
                }

            }
            else
            {
                // Degree prefix
                int degree = 1;
                // The array index is the degree. Entries 0 and 1 are empty and skipped, so only
                // "SQUARE_" (2) or "CUBIC_" (3) can change the default degree of 1.
                for (int i = 0; i < DegreePrefix.Length; i++)
                {
                    if (string.IsNullOrEmpty(DegreePrefix[i]) == false && text.StartsWith(DegreePrefix[i]))
                    {
                        text = text.Substring(DegreePrefix[i].Length);
                        degree = i;
                        break;
                    }
                }

                // Multiplier prefix
                int multiplierPower = 0;
                string multiplierPrefix = "";
                // Runs after the degree prefix is removed, so "SQUARE_KILO" plus a unit name gives
                // degree 2 and a multiplier power of 3.
                foreach (KeyValuePair<string, int> entry in PrefixMultipliers)
                {
                    if (string.IsNullOrEmpty(entry.Key) == false && text.StartsWith(entry.Key))
                    {
                        text = text.Substring(entry.Key.Length);
                        multiplierPower = entry.Value;
                        multiplierPrefix = entry.Key;
                        break;
                    }
                }

                // Unit of measure
                ConversionUnit unit = ConversionInfo.Default.Units.FirstOrDefault(u => u.Id == text);
                // If the remaining text matches no known unit Id, the method returns null.
                if (unit != null)
                {
                    // Stores the unit's Id and RefId together with the prefix text and power
                    // stripped above, so ToText can rebuild the prefixed name.
                    result = new BasicUnitOfMeasure(unit.Id, unit.RefId, multiplierPrefix, multiplierPower, degree);
                }
            }

            // Return the result
            return result;
        }

        /// <summary>Gets the base-unit of measures of two conversion elements.</summary>
        public static void Simplify(ref UnitOfMeasure from, ref UnitOfMeasure to)
        {
            if (from.IsComposite && to.IsComposite)
            {
                // Both casts happen before from is reassigned, so the second SubtractUnits call
                // still sees the original from units. Reversing the order of the calls would not
                // change either result.
                var fromComp = from as CompositeUnitOfMeasure;
                var toComp = to as CompositeUnitOfMeasure;

                // Each result is this composite when nothing matched, a single basic unit when one
                // is left, or null when every unit cancels. Pairs that are not both composite are
                // left untouched.
                from = fromComp.SubtractUnits(toComp.Units);
                to = toComp.SubtractUnits(fromComp.Units);
            }
        }

        /// <summary>Creates a copy of this element with a different degree.</summary>
        public abstract UnitOfMeasure Clone(int degree);

        /// <summary>Indicates whether this unit of measure equals another one.</summary>
        public abstract bool Equals(UnitOfMeasure other);

        /// <summary>Indicates whether this unit of measure matches another one.</summary>
        public abstract bool Match(UnitOfMeasure other);

        /// <summary>Indicates whether this unit of measure matches the base of another one.</summary>
        public abstract bool MatchBase(UnitOfMeasure other);

        /// <summary>Gets a string representing this unit-of-measure.</summary>
        public override string ToString()
        {
            // Returns the cached Id, so the text is computed once for each instance.
            return Id;
        }

        /// <summary>Gets a string representing this unit-of-measure.</summary>
        protected abstract string ToText();

        #endregion
    }

    /// <summary>Represents a component for a basic unit-of-measure.</summary>
    public sealed class BasicUnitOfMeasure : UnitOfMeasure
    {
        #region Properties

        /// <summary>Gets the basic degree of the unit.</summary>
        /// <remarks>The degree may zero, positive or negative.</remarks>
        public int Degree { get; private set; }

        /// <summary>Gets a value indicating the power to be applied to the multiplier.</summary>
        public int MultiplierPower { get; private set; }

        /// <summary>Gets an identifier indicating the power to be applied to the multiplier.</summary>
        public string MultiplierPrefix { get; private set; }

        /// <summary>Gets the unit.</summary>
        public string Unit { get; private set; }

        /// <summary>Gets the referenced unit.</summary>
        public string UnitRef { get; private set; }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="BasicUnitOfMeasure"/> class.</summary>
        public BasicUnitOfMeasure(string unit, string refUnit, string multiplierPrefix = "", int multiplierPower = 0, int degree = 1)
        {
            Unit = unit;
            UnitRef = refUnit;
            MultiplierPrefix = multiplierPrefix;
            MultiplierPower = multiplierPower;
            Degree = degree;
        }

        #endregion

        #region Methods

        public override UnitOfMeasure Clone(int degree)
        {
            // Copies every field except the degree. Parse uses this to invert the denominator
            // without changing the parsed unit.
            return new BasicUnitOfMeasure(this.Unit, this.UnitRef, this.MultiplierPrefix, this.MultiplierPower, degree);
        }

        public override bool Equals(UnitOfMeasure other)
        {
            // Equality is Match plus the same degree.
            if (other is BasicUnitOfMeasure unit == false || unit.Degree != Degree) return false;

            return Match(other);
        }

        public override bool Match(UnitOfMeasure other)
        {
            if (other is BasicUnitOfMeasure unit == false) return false;
            // Compares the unit name and multiplier power but not the degree. For example, KILO A
            // at degree 2 matches KILO A at degree -1.
            if (unit.Unit != Unit || unit.MultiplierPower != MultiplierPower) return false;

            return true;
        }

        public override bool MatchBase(UnitOfMeasure other)
        {
            if (other is BasicUnitOfMeasure unit == false) return false;
            // Ignores both the multiplier and the degree. Only the unit name must agree.
            if (unit.Unit != Unit) return false;

            return true;
        }

        public override string ToString()
        {
            // A degree below 1 gets "ONE_PER_" because ToText works with the absolute degree. B at
            // degree -2 has Id "SQUARE_B" and prints as "ONE_PER_SQUARE_B".
            if (Degree >= 1) return base.ToString();
            else return "ONE_PER_" + base.ToString();
        }

        protected override string ToText()
        {
            if (Degree == 0) return "NONE";

            string id = Unit;
            // The prefix text is added only for a nonzero power. A parsed unit without a prefix
            // has power 0 and an empty prefix.
            if (MultiplierPower != 0) id = MultiplierPrefix + id;

            int degree = Math.Abs(Degree);
            if (degree != 1)
            {
                // Degrees 2 and 3 use the word prefixes. Higher degrees use a suffix, so A at
                // degree 4 becomes "A_POW_4".
                if (degree < DegreePrefix.Length) id = DegreePrefix[degree] + id;
                else id = id + "_POW_" + degree;
            }

            return id;
        }

        #endregion
    }

    /// <summary>Represents a composite unit-of-measure.</summary>
    public sealed class CompositeUnitOfMeasure : UnitOfMeasure
    {
        #region Attributes

        private IList<BasicUnitOfMeasure> units;

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CompositeUnitOfMeasure"/> class.</summary>
        public CompositeUnitOfMeasure(params BasicUnitOfMeasure[] units)
        {
            this.units = units;
        }

        /// <summary>Initializes a new instance of the <see cref="CompositeUnitOfMeasure"/> class.</summary>
        public CompositeUnitOfMeasure(IList<BasicUnitOfMeasure> units)
        {
            this.units = units;
        }

        #endregion

        #region Properties

        public override bool IsComposite => true;

        public IEnumerable<BasicUnitOfMeasure> Units => units;

        #endregion

        #region Methods

        public override UnitOfMeasure Clone(int degree)
        {
            var temp = new List<BasicUnitOfMeasure>();
            // Multiplies each unit's degree by the given factor. Clone(-1) turns {A:1, B:-2} into
            // {A:-1, B:2}.
            foreach (var unit in Units) temp.Add((BasicUnitOfMeasure)unit.Clone(unit.Degree * degree));
            return new CompositeUnitOfMeasure(temp);
        }

        public override bool Equals(UnitOfMeasure other)
        {
            return Match(other);
        }

        public override bool Match(UnitOfMeasure other)
        {
            // The lists must have the same count. Then each of the other's units needs an Equals
            // partner here, and Equals also checks the degree.
            if (other is CompositeUnitOfMeasure unit == false || unit.units.Count != units.Count) return false;
            if (unit == this) return true;

            // Check all units one by one
            foreach (var entry in unit.units)
            {
                // Get the unit in the parameter list
                BasicUnitOfMeasure found = units.FirstOrDefault(item => item.Equals(entry));
                if (found == null) return false;
            }

            return true;
        }

        public override bool MatchBase(UnitOfMeasure other)
        {
            // For composites, MatchBase is as strict as Match. The multiplier and the degree must
            // still agree.
            return Match(other);
        }

        protected override string ToText()
        {
            var text = new StringBuilder();
            // Units of degree 0 fall into neither list, so they do not appear in the text.
            var positive = Units.Where(item => item.Degree > 0).ToList();
            var negative = Units.Where(item => item.Degree < 0).ToList();

            if (positive.Count > 0)
            {
                text.Append(string.Join("_", positive.Select(item => item.Id)));
            }
            else
            {
                // With no positive units, the numerator is written as "ONE". {B:-1} gives
                // "ONE_PER_B".
                text.Append("ONE");
            }

            if (negative.Count > 0)
            {
                text.Append(UnitOfMeasure.PerSeparator);
                // Negative units are written by Id, which uses the absolute degree, so B at degree
                // -2 appears as "SQUARE_B" after the separator.
                text.Append(string.Join("_", negative.Select(item => item.Id)));
            }

            return text.ToString();
        }

        /// <summary>
        /// Finds each unit's partner in toUnits with Match, which ignores the degree. When both
        /// degrees have the same sign, the smaller absolute degree is removed. A:3 against A:2
        /// leaves A:1. A:2 against A:-1 removes nothing. A:2 against A:2 drops A.
        /// </summary>
        public UnitOfMeasure SubtractUnits(IEnumerable<BasicUnitOfMeasure> toUnits)
        {
            var list = new List<BasicUnitOfMeasure>();

            bool match = false;
            foreach (var unit in Units)
            {
                // Get the unit in the parameter list
                var other = toUnits.FirstOrDefault(item => item.Match(unit));
                if (other != null)
                {
                    match = true;
                    int common = Math.Sign(other.Degree) == Math.Sign(unit.Degree) ? Math.Sign(unit.Degree) * Math.Min(Math.Abs(other.Degree), Math.Abs(unit.Degree)) : 0;
                    int degree = unit.Degree - common;
                    if (degree != 0)
                    {
                        var newUnit = (BasicUnitOfMeasure)unit.Clone(degree);
                        list.Add(newUnit);
                    }
                }
                else list.Add(unit);
            }

            // If no unit had a partner, this same instance is returned rather than a copy. A
            // single survivor comes back as a basic unit. An empty list gives null.
            if (match == false) return this;
            if (list.Count > 1) return new CompositeUnitOfMeasure(list);
            return list.FirstOrDefault();
        }

        #endregion
    }
}
