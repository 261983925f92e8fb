namespace ObvaVex.Commissioning.Mobile
{
    public enum ScreenOrientationRequest
    {
        Unspecified = -1, 							//landscape/portrait (RESET)
        All = 0, 									//landscape/portrait
        Portrait = 1, 								//portrait
        PortraitUpsideDown = 2, 					//portrait inverted
        LandscapeRight = 3, 						//landscape right
        LandscapeLeft = 4, 							//landscape left
    }
}
