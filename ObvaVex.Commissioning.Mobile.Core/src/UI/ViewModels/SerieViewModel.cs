/*
 * Holds the bindable state of one chart series: name, label, three item lists, a dated area list,
 * optional bounds, color, unit and two free-form strings. Every writable property stores through
 * the inherited SetProperty. IsBoolean and IsInteger are not stored but worked out on each read,
 * from Source alone.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SerieViewModel : NotificableEntity
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string label;
        public string Label
        {
            get { return label; }
            set { SetProperty(ref label, value); }
        }

        private List<BaseDataPresentationItem> source;
        public List<BaseDataPresentationItem> Source
        {
            get { return source; }
            set { SetProperty(ref source, value); }
        }

        private List<BaseDataPresentationItem> source0;
        public List<BaseDataPresentationItem> Source0
        {
            get { return source0; }
            set { SetProperty(ref source0, value); }
        }

        private List<BaseDataPresentationItem> source1;
        public List<BaseDataPresentationItem> Source1
        {
            get { return source1; }
            set { SetProperty(ref source1, value); }
        }

        /// <summary>
        /// Each entry pairs one timestamp with two items; nothing in this class fills it from
        /// Source0 or Source1 or keeps them in step.
        /// </summary>
        private List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)> areaSource;
        public List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)> AreaSource
        {
            get { return areaSource; }
            set { SetProperty(ref areaSource, value); }
        }

        /// <summary>
        /// Null means no bound has been given; this class never derives Min or Max from the lists.
        /// </summary>
        private double? min;
        public double? Min
        {
            get { return min; }
            set { SetProperty(ref min, value); }
        }   

        private double? max;
        public double? Max
        {
            get { return max; }
            set { SetProperty(ref max, value); }
        }

        /// <summary>
        /// A null or empty Source gives false; one item flagged boolean is enough to mark the whole
        /// series, since Any stops at the first match.
        /// </summary>
        public bool IsBoolean => Source?.Any(item => item.IsBoolean) == true;

        /// <summary>
        /// Uses the same rule as IsBoolean, so a mixed list counts as integer when any single item
        /// is.
        /// </summary>
        public bool IsInteger => Source?.Any(item => item.IsInteger) == true;

        private string color;
        public string Color
        {
            // An unset or null color reads back as this fixed string, so readers never get null;
            // assigning null later restores it.
            get => color ?? "#00000000";
            set { SetProperty(ref color, value); }
        }

        public SerieViewModel()
        {

        }

        private string uom;
        public string Uom
        {
            // Null reads back as an empty string.
            get => uom ?? string.Empty;
            set { SetProperty(ref uom, value); }
        }

        private string curve;
        public string Curve
        {
            get { return curve; }
            set { SetProperty(ref curve, value); }
        }

        private string logic;
        public string Logic
        {
            get { return logic; }
            set { SetProperty(ref logic, value); }
        }

    }
}
