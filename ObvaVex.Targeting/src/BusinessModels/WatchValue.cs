/*
 * Holds one timestamped watch sample with an optional decoded value and optional raw bytes, set
 * only by the constructor; IWatch events carry it.
 */
using System;

namespace ObvaVex.Targeting.BusinessModels
{
    public class WatchValue
    {
        public byte[] Data { get; private set; }
        public DateTime Time { get; private set; }
        public ValueUnion? Value { get; private set; }

        public WatchValue(DateTime time, ValueUnion? value, byte[] data = null)
        {
            Time = time;
            Value = value;
            Data = data;
        }
    }
}
