/*
 * Kinds of data views, with GRAPH as the zero default.
 */
namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public enum VisualizationType
    {
        GRAPH,
        EVENT,
        LIVE,
        AUTO_SEND
    }
}
