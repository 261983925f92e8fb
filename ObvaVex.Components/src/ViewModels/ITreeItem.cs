/*
 * Tree item contract extending IHierarchyElement, with settable name, expansion and check state,
 * and read-only checkability and selectability.
 */
using System.Collections;
using System.Collections.Generic;

using ObvaVex.Components.Contracts;

namespace ObvaVex.Components.ViewModels
{    
    public interface ITreeItem : IHierarchyElement
    {
        string Name { get; set; }

        bool IsExpanded { get; set; }

        bool IsCheckable { get; }

        bool IsChecked { get; set; }

        bool Selectable { get; }


        /// <summary>
        /// Children is a non-generic IEnumerable, so it can return elements of any type.
        /// </summary>
        IEnumerable Children { get; }
    }
}
