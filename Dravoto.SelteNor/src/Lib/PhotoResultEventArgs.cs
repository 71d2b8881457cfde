/*
 * Event data for a photo result that carries image bytes, a file path or both, with an optional
 * size; it is read-only after construction.
 */
using System;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoResultEventArgs : EventArgs
    {
        public PhotoResultEventArgs()
        {
            this.Success = false;
        }
        public PhotoResultEventArgs(byte[] image, string filePath = "", int width = -1, int height = -1)
        {
            // Success needs bytes or a non-empty path; width and height default to -1 and do not
            // affect it.
            this.Success 	= ((image != null) || (!string.IsNullOrEmpty(filePath)));
            this.Image 	  	= image;
			this.FilePath 	= filePath;
			this.Width 	    = width;
			this.Height 	= height;
        }

		public string FilePath { get; private set; }
		public byte[] Image { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool Success { get; private set; }
    }
}
