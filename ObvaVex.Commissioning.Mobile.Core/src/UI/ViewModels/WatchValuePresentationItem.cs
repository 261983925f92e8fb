/*
 * Wraps a watched value as a presentation item whose timestamp is in UTC.
 */
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WatchValuePresentationItem : BaseDataPresentationItem
    {
        /// <summary>
        /// ToUniversalTime treats an Unspecified-kind date as local, so such dates shift by the
        /// device's offset.
        /// </summary>
        public WatchValuePresentationItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom = null)
            : base(date.ToUniversalTime(), value, dataKind, uom, isai_uom)
        {

        }
    }
}
