/*
 * Pairs a display name, and optionally the photo log section it came from, with a list of
 * captures, for grouped list display. Both constructors copy the given captures into the group, so
 * later changes to the source list are not reflected.
 */
using System.Collections.Generic;
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhotoCaptureGroup : List<ViewPhotoCapture>
    {
        private ViewPhotoLogSection _photoLogSection;

        public ViewPhotoLogSection PhotoLogSection
        {
            get { return _photoLogSection; }
            set { _photoLogSection = value; }
        }
        public string Name { get; set; }

        /// <summary>
        /// Constructor of ViewPhotoCaptureGroup, initializes with name and the list of captures.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="captures"></param>
        public ViewPhotoCaptureGroup(string name, List<ViewPhotoCapture> captures) : base(captures)
        {
            this.Name = name;
        }
        /// <summary>
        /// Takes the group name from the section entity's FullName, so the section and its
        /// InnerEntity must not be null.
        /// </summary>
        public ViewPhotoCaptureGroup(ViewPhotoLogSection photoLogSection, List<ViewPhotoCapture> captures) : base(captures)
        {
            PhotoLogSection = photoLogSection;
            Name = photoLogSection.InnerEntity.FullName;
        }
    }
}
