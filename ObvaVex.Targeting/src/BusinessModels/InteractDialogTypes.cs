using ObvaVex.Components.Contracts;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// Identifies the type of the dialog.
    /// </summary>
    public enum InteractDialogTypes
    {
        Message,
        NonModalMessage,
        Input,
        InputInteger,
        SaveFile,
        BrowseFile
    }
}
