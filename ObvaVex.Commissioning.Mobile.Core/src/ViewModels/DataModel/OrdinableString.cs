/*
 * Orders strings by walking both at once: each pair of digit runs is compared as whole numbers,
 * and every other character pair is compared case-insensitively by its upper-case invariant form.
 */
using System;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>
    /// A text that sorts the way a person reads it: without regard to case, and with the numbers in it compared by value
    /// ("conf2" before "conf10").
    /// </summary>
    public class OrdinableString : IComparable<OrdinableString>, IComparable
    {
        public string Value { get; }

        public OrdinableString(string value)
        {
            // A null value is kept as empty text, so the comparisons never meet null.
            Value = value ?? string.Empty;
        }

        public int CompareTo(OrdinableString other)
        {
            // Null sorts before any value.
            if (other == null)
                return 1;
            string a = Value, b = other.Value;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    // Leading zeros are dropped, so "007" and "7" count as equal and the walk goes
                    // on.
                    string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
                    // A longer run is the bigger number: "10" (two digits) sorts after "2" (one
                    // digit).
                    int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            // The string with less text left sorts first, so "conf" comes before "conf2", and
            // "a01" equals "a1".
            return (a.Length - i).CompareTo(b.Length - j);
        }

        public int CompareTo(object obj) => CompareTo(obj as OrdinableString);

        public override string ToString() => Value;
    }
}
