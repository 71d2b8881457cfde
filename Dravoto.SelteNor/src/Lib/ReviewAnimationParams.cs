namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// The title, subtitle and image file of a capture shown for review.
    /// </summary>
    public class ReviewAnimationParams<T1, T2, T3>
    {
        public ReviewAnimationParams(T1 name, T2 subtitle, T3 imageFileName)
        {
            Name = name;
            Subtitle = subtitle;
            ImageFileName = imageFileName;
        }

        public T1 Name { get; }
        public T2 Subtitle { get; }
        public T3 ImageFileName { get; }
    }
}
