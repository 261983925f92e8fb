namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// An item of a list that the user selects (checks): its text, whether it is selected, and whether it can be changed.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.ViewModels.BaseViewModel" />
    public class SelectableItemViewModel : BaseViewModel
    {
        /// <summary>
        /// The text shown for the item.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }
        private string text;

        /// <summary>
        /// Whether the item is selected.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { SetProperty(ref selected, value); }
        }
        private bool selected;

        /// <summary>
        /// Whether the user cannot change <see cref="Selected"/>.
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set { SetProperty(ref readOnly, value); }
        }
        private bool readOnly;

        /// <summary>
        /// Creates an item.
        /// </summary>
        /// <param name="text">The text shown for the item.</param>
        /// <param name="selected">Whether the item is selected.</param>
        /// <param name="readOnly">Whether the user cannot change the selection.</param>
        public SelectableItemViewModel(string text, bool selected, bool readOnly)
        {
            this.text = text;
            this.selected = selected;
            this.readOnly = readOnly;
        }
    }
}
