/*
 * Groups state into three structs: registration details with EULA acceptance, the job and photo to
 * resume along with the flash state, and UI text sizes. Because they are structs, assignment
 * copies them.
 */
namespace Dravoto.SelteNor.Lib
{
    public struct RegisterBundle
    {
        public bool HasAcceptedEULA;
        public string WebRootURL;
        public string WebAccessToken;
        public string DeviceCode;
        public string DeviceName;
        public string SubscriberType;
    }
    public struct ResumeBundle
    {
        public int JobId;
        public string JobCode;
        public string PhotoLogCode;
        public string SelectedPhotoCode;
        public FlashState FlashState;
    }
    public struct UIBundle
    {
        public int LabelTextSize;
        public int CaptionTextSize;
    }
}
