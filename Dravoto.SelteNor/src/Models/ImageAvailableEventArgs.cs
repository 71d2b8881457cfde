/*
 * Event data for a produced image, given as bytes, a file path or both, with an optional size.
 */
using System;

namespace Dravoto.SelteNor.Models
{
    public class ImageAvailableEventArgs : EventArgs
    {
        public ImageAvailableEventArgs()
        {
            Success = false;
        }

        public ImageAvailableEventArgs(byte[] image, string filePath = "", int width = -1, int height = -1)
        {
            // Success needs either non-null bytes or a non-empty path; width and height stay -1
            // unless they are supplied.
            Success = ((image != null) || (!string.IsNullOrEmpty(filePath)));
            Image = image;
            FilePath = filePath;
            Width = width;
            Height = height;
        }

        public string FilePath { get; private set; }

        public byte[] Image { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool Success { get; private set; }
    }
}
