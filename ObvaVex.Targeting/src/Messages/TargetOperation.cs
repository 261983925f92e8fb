using ObvaVex.Components.Contracts;

namespace ObvaVex.Targeting.Messages
{
    public enum TargetOperation
    {
        /// <summary>
        /// The target connection message.
        /// </summary>
        Connection,

        /// <summary>
        /// The target before disconnection message.
        /// </summary>
        BeforeDisconnection,

        /// <summary>
        /// The target after disconnection message.
        /// </summary>
        AfterDisconnection,

        /// <summary>
        /// The target before change message.
        /// </summary>
        BeforeTargetChange,

        /// <summary>
        /// The target after change message.
        /// </summary>
        AfterTargetChange,

        /// <summary>
        /// The target before create message.
        /// </summary>
        BeforeTargetCreate,

        /// <summary>
        /// The target after create message.
        /// </summary>
        AfterTargetCreate,

        /// <summary>
        /// The target before remove message.
        /// </summary>
        BeforeTargetRemove,

        /// <summary>
        /// The target after remove message.
        /// </summary>
        AfterTargetRemove,

        /// <summary>
        /// The target before rename message.
        /// </summary>
        BeforeTargetRename,

        /// <summary>
        /// The target after rename message.
        /// </summary>
        AfterTargetRename,

        /// <summary>
        /// The target before download message.
        /// </summary>
        BeforeTargetUpdate,

        /// <summary>
        /// The target after download message.
        /// </summary>
        AfterTargetUpdate,

        /// <summary>
        /// The target before full download.
        /// </summary>
        BeforeFullDownload,

        /// <summary>
        /// The target after full download.
        /// </summary>
        AfterFullDownload
    }
}
