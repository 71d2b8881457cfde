namespace Dravoto.SelteNor.Lib
{
    // ONLY INCLUDE GLOBAL CONSTANTS HERE
    // SEE "Constants.cs" in ViewModels folder
    // for constants that are specific to ViewModels

    public enum CameraOptions
    {
        Rear,
        Front
    }

    /// <summary>
    /// Explicit values skip 2, so casting an arbitrary int can yield an unnamed state.
    /// </summary>
    public enum FlashState { Off, Auto = 1, On = 3 }

    /// <summary>
    /// Disabled is negative so it sorts below Default; Info onward count up from 1.
    /// </summary>
    public enum ItemStatus { Disabled = -1, Default = 0, Info, Success, Warning, Danger }
}
