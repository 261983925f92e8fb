namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public enum ExportType
    {
        None,
        SendEmail,
        ShareWith
    }

    public enum ExtentType
    {
        Default,
        Auto,
        Manual
    }
}
