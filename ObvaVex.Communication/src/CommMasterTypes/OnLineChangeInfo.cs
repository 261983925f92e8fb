/*
 * Describes one online change as an action, a short id and an optional byte payload. Properties
 * are set only in the constructor, and Content is null when that argument is left out.
 */
namespace ObvaVex.Communication.CommMasterTypes
{
    public enum OnLineChangeAction
    {
        None,
        Add,
        Remove,
        Update
    }
    public class OnLineChangeInfo
    {
        #region Properties

        public OnLineChangeAction Action { get; private set; }

        public short Id { get; private set; }

        public byte[] Content { get; private set; }
        #endregion

        #region Constructors

        public OnLineChangeInfo(OnLineChangeAction action, short id, byte[] content = null)
        {
            Action = action;
            Id = id;
            Content = content;
        }

        #endregion
    }
}
