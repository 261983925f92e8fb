using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// The settings a user made in a workspace (the parameters shown in the charts), saved per workspace as XML.
    /// </summary>
    [XmlRoot("WorkspaceUserOptions")]
    public class WorkspaceUserOptionsData
    {
        private ChartsUserOptionsData charts = new ChartsUserOptionsData();

        /// <summary>
        /// The chart settings; never null.
        /// </summary>
        public ChartsUserOptionsData Charts
        {
            get => charts;
            set => charts = value ?? new ChartsUserOptionsData();
        }

        /// <summary>
        /// The settings as an XML document, to save in a file (<see cref="XmlUtils.FromXml{T}(byte[])"/> reads it back).
        /// </summary>
        public XDocument ToXml()
        {
            return XmlUtils.ToXml(this);
        }

        /// <summary>
        /// The chart settings of a workspace.
        /// </summary>
        public class ChartsUserOptionsData
        {
            /// <summary>
            /// The parameters shown in the charts, in order.
            /// </summary>
            [XmlArrayItem("Parameter")]
            public ChartParameter[] Parameters { get; set; } = Array.Empty<ChartParameter>();

            /// <summary>
            /// A parameter shown in the charts.
            /// </summary>
            public class ChartParameter
            {
                /// <summary>
                /// The parameter name.
                /// </summary>
                [XmlAttribute]
                public string Name { get; set; }
            }
        }
    }
}
