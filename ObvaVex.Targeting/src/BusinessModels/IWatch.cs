using System;
using System.Linq;
using System.Collections.Generic;
using ObvaVex.Components.Contracts;
using System.Collections;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.BusinessModels
{
    public interface IWatch
    {
        event EventHandler<WatchValue> ValueChanged;
        event EventHandler<WatchValue> ValueRead;

        DataKind DataKind { get; }

        /// <summary>
        /// Gets or sets value indicating if target is monitoring this watch.
        /// </summary>
        bool IsMonitored { get; set; }

        /// <summary>
        /// Gets or sets the text value.
        /// </summary>
        string TextValue { get; set; }

        /// <summary>
        /// Gets a buffer of values.
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// Gets a list of values.
        /// </summary>
        IList<WatchValue> Values { get; }

        /// <summary>
        /// Gets a value indicating if the write operation can be extended, i.e. notify listener also with non-monitored writes.
        /// </summary>
        bool NotifyAllRead { get; }
        /// <summary>
        /// Reads the value from the target.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        bool Read(out ValueUnion? val);

        /// <summary>
        /// Writes the specified value to the target.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        bool Write(ValueUnion val);

        bool IsDigital { get; }
    }
}
