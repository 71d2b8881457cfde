/*
 * Filters view photos by a PhotoFilter flag set, flattening sections into photo sets and photo
 * sets into photos along the way. Each photo is tested by IsFilteredIn, and the lists returned
 * keep the source order.
 */
using System.Collections.Generic;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Lib
{
    public static class ViewPhotoExtensions
    {
        /// <summary>
        /// Builds and returns a new list and leaves the source sequence unchanged.
        /// </summary>
        public static List<ViewPhoto> FilteredIn(
            this IEnumerable<ViewPhoto> self, PhotoFilter filter)
        {
            var result = new List<ViewPhoto>();
            foreach (var photo in self)
            {
                if (photo.IsFilteredIn(filter))
                {
                    result.Add(photo);
                }
            }
            return result;
        }

        //It is important to note that DateResultShooting photos not taken have
        //Shooting Status as 'Not Complete', so it is important not to exclude
        //these in the Attention filter which applies to IsPriority, Refused, Flagged
        public static bool IsFilteredIn(
            this ViewPhoto self, PhotoFilter filter)
        {
            var result = false;
            // All, or a filter with no flags set, lets every photo through.
            if (filter == PhotoFilter.All || filter == 0)
            {
                result = true;
            }
            else
            {
                // Otherwise every flag that is set must hold, because the tests are combined with
                // AND; e.g. HasCaptures with Flagged keeps only flagged photos that have captures.
                result = true;

                if (filter.HasFlag(PhotoFilter.IsPriority))
                {
                    result &= (self.IsPriority);
                }
                if (filter.HasFlag(PhotoFilter.Attention))
                {
                    // && binds tighter than ||, so this passes a photo that is priority and not
                    // complete, or one that is refused, or one that is flagged; a refused photo
                    // passes even when it is complete.
                    result &= (!self.IsComplete) && self.IsPriority ||
                              self.PhotoStatus.HasFlag(PhotoStatus.Refused) ||
                              self.PhotoStatus.HasFlag(PhotoStatus.Flagged);
                }
                if (filter.HasFlag(PhotoFilter.NotComplete))
                {
                    result &= (!self.PhotoStatus.HasFlag(PhotoStatus.Complete));
                }
                if (filter.HasFlag(PhotoFilter.HasCaptures))
                {
                    result &= (self.HasCaptures);
                }
                // IsComplete also accepts Accepted photos, while NotComplete only checks the
                // Complete flag, so an Accepted photo without Complete passes both filters.
                if (filter.HasFlag(PhotoFilter.IsComplete))
                {
                    result &= (self.PhotoStatus.HasFlag(PhotoStatus.Complete) ||
                               self.PhotoStatus.HasFlag(PhotoStatus.Accepted));
                }
                if (filter.HasFlag(PhotoFilter.Accepted))
                {
                    result &= (self.PhotoStatus.HasFlag(PhotoStatus.Accepted));
                }
                if (filter.HasFlag(PhotoFilter.Flagged))
                {
                    result &= (self.PhotoStatus.HasFlag(PhotoStatus.Flagged));
                }
                if (filter.HasFlag(PhotoFilter.Rejected))
                {
                    result &= (self.PhotoStatus.HasFlag(PhotoStatus.Rejected));
                }
            }
            return result;
        }

        /// <summary>
        /// Sections are flattened through their photo sets, so the result runs in section order and
        /// then in set order.
        /// </summary>
        public static List<ViewPhoto> FilteredInPhotos(
            this IEnumerable<ViewPhotoLogSection> self, PhotoFilter filter)
        {
            var result = new List<ViewPhoto>();
            foreach (var section in self)
            {
                result.AddRange(section.ViewPhotoSets.FilteredInPhotos(filter));
            }
            return result;
        }

        public static List<ViewPhoto> FilteredInPhotos(
            this IEnumerable<ViewPhotoSet> self, PhotoFilter filter)
        {
            var result = new List<ViewPhoto>();
            foreach (var set in self)
            {
                result.AddRange(set.ViewPhotos.FilteredIn(filter));
            }
            return result;
        }

    }
}
