/*
 * Builds the data behind a dialog that shows a tree of user communities with their plants and lets
 * one entry be picked. The constructor wraps each incoming community in a CustomTreeNode. That
 * node recursively wraps its sub-communities or, at the bottom level, its plants plus an extra
 * entry for adding a new plant. SelectedPlant keeps the IsSelected flags of the nodes in step with
 * the current choice. The ManualResetEvent, Token and Result are stored for the caller; this class
 * does not signal the event or fill Result.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CustomRequestViewModel : NotificableEntity
    {

        public ManualResetEvent ManualResetEvent { get; set; }

        public CancellationToken? Token { get; set; }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        private List<CustomTreeNode> values;
        public List<CustomTreeNode> Values
        {
            get
            {
                // A null backing list is reported as a fresh empty list on every read. That list
                // is not stored, so items added to it are lost.
                return values ?? new List<CustomTreeNode>();
            }
            set
            {
                SetProperty(ref values, value);
            }
        }

        private CustomTreeNode selectedPlant;
        public CustomTreeNode SelectedPlant
        {
            get
            {
                return selectedPlant;
            }
            set
            {
                // The old node is cleared before SetProperty replaces the field, because
                // afterwards the field points at the new node. This keeps at most one node flagged
                // through this property, and assigning null just clears the previous node.
                if (selectedPlant != null)
                    selectedPlant.IsSelected = false;
                SetProperty(ref selectedPlant, value);
                if (selectedPlant != null)
                    selectedPlant.IsSelected = true;
            }
        }


        public (string plantId, string communityId)? Result { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = Resources.ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = Resources.ApplicaStrings.Cancel;

        public CustomRequestViewModel(string message, string title, List<Usercommunitiestree> nodes, ManualResetEvent manualResetEvent)
        {
            this.Result = null;
            this.Title = title;
            this.Message = message;
            // Top-level nodes get a null Parent, and a null nodes list yields an empty tree
            // instead of null.
            this.Values = nodes?.Select(n => new CustomTreeNode(null, n))?.ToList()
                ?? new List<CustomTreeNode>();
            this.ManualResetEvent = manualResetEvent;
        }

        public class CustomTreeNode : NotificableEntity
        {
            public string Message { get; set; }
            public string ID { get; set; }
            public string Icon { get; set; }
            public List<CustomTreeNode> Nodes { get; set; }

            private bool hasNodes;
            public bool HasNodes
            {
                get
                {
                    return hasNodes;
                }
                set
                {
                    SetProperty(ref hasNodes, value);
                }
            }

            private bool isExpanded;
            public bool IsExpanded
            {
                get
                {
                    return isExpanded;
                }
                set
                {
                    SetProperty(ref isExpanded, value);
                }
            }

            private bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    SetProperty(ref isSelected, value);
                }
            }

            public CustomTreeNode Parent { get; set; }

            public bool IsParent { get; set; }

            public CustomTreeNode(CustomTreeNode parent, Usercommunitiestree community)
            {
                this.Parent = parent;
                this.Message = community?.communityName;
                this.ID = community?.communityId;
                this.Icon = "ic_people.png";
                // Sub-communities take precedence. When a community has any children, its plants
                // are not turned into nodes and no add-new entry is created.
                this.Nodes = community?.children?.Select(c => new CustomTreeNode(this, c))?.ToList();
                this.HasNodes = Nodes != null && Nodes.Count > 0;
                if (!HasNodes)
                {
                    // A leaf community lists its plants in source order and then always one
                    // add-new entry, so HasNodes is true even with no plants. For example, two
                    // plants give three nodes, the last with a null ID.
                    this.Nodes = community?.communityPlants?.Select(p => new CustomTreeNode(this, p))?.ToList()
                ?? new List<CustomTreeNode>();
                    // The cast picks the plant constructor overload, since a bare null would match
                    // both constructors; a null plant is what produces the add-new entry.
                    Nodes.Add(new CustomTreeNode(this, (Communityplant)null));
                    this.HasNodes = Nodes != null && Nodes.Count > 0;
                }
            }

            public CustomTreeNode(CustomTreeNode parent, Communityplant plant)
            {
                this.Parent = parent;
                // The add-new placeholder is told apart from real plants by its null ID and its
                // own icon.
                if (plant == null)
                {
                    this.Message = ApplicaStrings.AddNew;
                    this.ID = null;
                    this.Icon = "ic_plant_add.png";
                }
                else
                {
                    this.Message = plant.description;
                    this.ID = plant.code;
                    this.Icon = "ic_plant.png";
                }
                // Plant entries are always leaves, and their Nodes stays null rather than empty.
                this.Nodes = null;
                this.HasNodes = false;
            }
        }
    }
}
