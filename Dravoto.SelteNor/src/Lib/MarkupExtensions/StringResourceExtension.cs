/*
 * XAML markup extension that looks up its Resource key among the app's resource strings for
 * AppResources.Culture, and yields null when the key is null or empty.
 */
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dravoto.SelteNor.Resources;

namespace Dravoto.SelteNor.Lib.MarkupExtensions
{
    [ContentProperty("Resource")]
    public class StringResourceExtension : IMarkupExtension
    {
        public string Resource { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Resource))
            {
                return null;
            }
            ResourceManager resmgr = AppResources.ResourceManager;

            // An unknown key makes GetString return null rather than throw, so the bound property
            // gets null.
            return (resmgr.GetString(Resource, AppResources.Culture));
        }
    }
}
