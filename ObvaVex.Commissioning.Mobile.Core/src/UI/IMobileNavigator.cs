namespace ObvaVex.Commissioning.Mobile.UI
{
    public interface IMobileNavigator
    {
        void NavigateTo(object view, bool showModal = false); // where view is a page or a viewcell
        void GoBack(bool hideModal = false);
        void GoBackAsync(bool hideModal = false);
        void GestureMenu(bool isActivated = true);
    }
}
