/*
 * Holds string keys in nested static classes, one class per group. Each constant's value is
 * spelled as its class name, a dot and its field name; for example, Export.FileName holds
 * "Export.FileName". The code has no state or methods and only supplies these keys, so callers can
 * name them through members instead of literal strings.
 */
namespace Dravoto.Models.Lib
{
    /// <summary>
    /// The group prefix keeps keys unique even where a field name repeats:
    /// Camera.ReviewImageCaption gives "Camera.ReviewImageCaption" while Photo.ReviewImageCaption
    /// gives "Photo.ReviewImageCaption". Because these are const, each value is copied into every
    /// assembly that uses it at compile time, so changing a value requires rebuilding those
    /// callers.
    /// </summary>
    public static class Templates
    {
        public static class Camera
        {
            public const string SectionPickerDisplay = "Camera.SectionPickerDisplay";
            public const string SubsectionPickerDisplay = "Camera.SubsectionPickerDisplay";
            public const string GroupPickerDisplay = "Camera.GroupPickerDisplay";
            public const string PhotoSetPickerDisplay = "Camera.PhotoSetPickerDisplay";
            public const string PhotoPickerDisplay = "Camera.PhotoPickerDisplay";
            public const string ReviewImageCaption = "Camera.ReviewImageCaption";
        }

        public static class Export
        {
            public const string FileName = "Export.FileName";
            public const string PhotoCaption = "Export.PhotoCaption";
            public const string PhotoCode = "Export.PhotoCode";
        }

        /// <summary>
        /// Photo shares the Specifiers and name keys of the two classes below but has no filter
        /// keys. It adds keys for export file name, thumbnail title, slide title and review
        /// caption.
        /// </summary>
        public static class Photo
        {
            public const string Specifiers = "Photo.Specifiers";
            public const string ShortName = "Photo.ShortName";
            public const string LongName = "Photo.LongName";
            public const string FullName = "Photo.FullName";
            public const string ExportFileName = "Photo.ExportFileName";
            public const string ThumbnailTitle = "Photo.ThumbnailTitle";
            public const string SlideTitle = "Photo.SlideTitle";
            public const string DisplayName = "Photo.DisplayName";
            public const string ReviewImageCaption = "Photo.ReviewImageCaption";
        }

        /// <summary>
        /// PhotoLogSection and PhotoSet declare the same key names except for SectionSpecifiers
        /// here and GroupSpecifiers there. Each value keeps its own class prefix, so matching names
        /// in the two classes never give equal keys.
        /// </summary>
        public static class PhotoLogSection
        {
            public const string Specifiers = "PhotoLogSection.Specifiers";
            public const string ShortName = "PhotoLogSection.ShortName";
            public const string LongName = "PhotoLogSection.LongName";
            public const string FullName = "PhotoLogSection.FullName";
            public const string SectionSpecifiers = "PhotoLogSection.SectionSpecifiers";
            public const string FilterCode = "PhotoLogSection.FilterCode";
            public const string FilterName = "PhotoLogSection.FilterName";
            public const string DisplayName = "PhotoLogSection.DisplayName";
        }

        public static class PhotoSet
        {
            public const string Specifiers = "PhotoSet.Specifiers";
            public const string ShortName = "PhotoSet.ShortName";
            public const string LongName = "PhotoSet.LongName";
            public const string FullName = "PhotoSet.FullName";
            public const string GroupSpecifiers = "PhotoSet.GroupSpecifiers";
            public const string FilterCode = "PhotoSet.FilterCode";
            public const string FilterName = "PhotoSet.FilterName";
            public const string DisplayName = "PhotoSet.DisplayName";
        }

        public static class Var
        {
            public const string JobProject = "Var.JobProject";
            public const string JobType = "Var.JobType";
            public const string JobTitle = "Var.JobTitle";
            public const string JobScope = "Var.JobScope";
            public const string JobRef = "Var.JobRef";
            public const string JobNotes = "Var.JobNotes";
            public const string SiteCode = "Var.SiteCode";
            public const string SiteName = "Var.SiteName";
        }

        /// <summary>
        /// Web keys fall into plain captions and Treeview captions, with one Treeview caption for
        /// each level: section, subsection, group and photo set.
        /// </summary>
        public static class Web
        {
            public const string SectionCaption = "Web.SectionCaption";
            public const string PhotoCaption = "Web.PhotoCaption";
            public const string ThumbnailCaption = "Web.ThumbnailCaption";
            public const string TreeviewSectionCaption = "Web.TreeviewSectionCaption";
            public const string TreeviewSubsectionCaption = "Web.TreeviewSubsectionCaption";
            public const string TreeviewGroupCaption = "Web.TreeviewGroupCaption";
            public const string TreeviewPhotosetCaption = "Web.TreeviewPhotosetCaption";
        }
    }
}
