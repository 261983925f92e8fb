using System.Collections.Generic;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Ini.Binding;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Multimedia.Models;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class IniDataFilter
    {
        public bool IsCustom { get; set; }

        public bool IsHidden { get; set; }

        public string FilterKey { get; set; }

        public string FilterName { get; set; }

        public VisualizationType VisualizationType { get; set; }

        public List<IniDataAssociation> DataAssociation { get; set; }
    }
}
