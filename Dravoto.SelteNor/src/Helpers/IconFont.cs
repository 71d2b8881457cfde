/*
 * Declares the partial IconFont class with an empty parameterless constructor.
 */
namespace Dravoto.SelteNor.Helpers
{
    public partial class IconFont
    {
        public IconFont()
        {
        }
    }
}
