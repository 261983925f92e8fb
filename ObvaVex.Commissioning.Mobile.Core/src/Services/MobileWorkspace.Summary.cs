using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Represents the <see cref="MobileWorkspace"/> associated with the <see cref="WorkspaceDesignerViewModel"/> of the Mobile application.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
    }
}
