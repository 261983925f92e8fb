using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RemotePlantsView : ContentView
  {
    bool isPerformingAction;

    public RemotePlantsView()
    {
      InitializeComponent();
    }

    void OptionListView_ItemSelected(object sender, EventArgs e)
    {
      // Get selected remote communication device
      OptionAdapter comDevice = (sender as VisualElement)?.BindingContext as OptionAdapter;
      // Check whether no action is already being executed
      if (comDevice != null && !isPerformingAction)
      {
        // Update status
        isPerformingAction = true;

        Task.Run(async () =>
        {
          try
          {
            // Check whether a new action has been requested
            if (comDevice?.OnClickAsync != null)
              await comDevice?.OnClickAsync(comDevice);
          }
          finally
          {
            // Update status
            isPerformingAction = false;
          }
        });
      }
    }
  }
}
