using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Answer to the date and time request (69): byte count, then the date and time as ASCII text ("yyyy-MM-ddTHH:mm:ss").</summary>
    public class ModbusDateTimeResponse : ModbusMessage
    {
        /// <summary>The text format the device sends.</summary>
        public const string Format = "yyyy-MM-ddTHH:mm:ss";

        public override int MinimumFrameSize => 3;

        /// <summary>Number of text bytes.</summary>
        public byte ByteCount { get; private set; }

        /// <summary>The text sent.</summary>
        public string Text { get; private set; }

        /// <summary>The date and time sent; null when the text is not one.</summary>
        public DateTime? Value => DateTime.TryParse(Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : (DateTime?)null;

        protected override void InitializeUnique(byte[] frame)
        {
            ByteCount = frame[2];
            if (frame.Length < 3 + ByteCount)
                throw new FormatException("Date and time answer shorter than its byte count");
            Text = Encoding.ASCII.GetString(frame.Skip(3).Take(ByteCount).ToArray());
        }
    }
}
