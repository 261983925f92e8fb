using System;
using System.Xml;

namespace ObvaVex.Targeting
{
    /// <summary>A time span written in the XML schema duration format (e.g. PT0.5S).</summary>
    public struct Duration
    {
        /// <summary>The time span.</summary>
        public TimeSpan Value { get; }

        public Duration(TimeSpan value)
        {
            Value = value;
        }

        /// <summary>Parses an XML schema duration; false, and a zero duration, when <paramref name="text"/> is not one.</summary>
        public static bool TryParse(string text, out Duration duration)
        {
            duration = default(Duration);
            if (string.IsNullOrWhiteSpace(text))
                return false;
            try
            {
                duration = new Duration(XmlConvert.ToTimeSpan(text.Trim()));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public override string ToString() => XmlConvert.ToString(Value);
    }
}
