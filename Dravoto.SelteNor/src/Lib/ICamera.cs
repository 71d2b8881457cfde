/*
 * Abstracts a camera: callers register camera and preview objects typed as object, run preview and
 * focus, set flash, take a picture, and receive the image through ImageAvailable.
 */
namespace Dravoto.SelteNor.Lib
{
    public interface ICamera
    {
        void RegisterLiveCamera(object camera);
        void RegisterPreviewControl(object preview);

        void StartPreview();
        void StopPreview();
        void AutoFocus();

        bool IsFocused { get; set; }
        FlashState FlashState { get; set; }
        
        string ImageFilePath { get; set; }
        void TakePicture();

        event ImageAvailableEventHandler ImageAvailable;
        void NotifyImageAvailable(byte[] imageBytes = null, string filePath = "");
    }
}
