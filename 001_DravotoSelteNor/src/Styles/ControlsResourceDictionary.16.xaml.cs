using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib.MarkupExtensions;
using Dravoto.SelteNor.ViewModels.Constants;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        private DataTemplate CreatePhotoFilterButtonTemplate()
        {
            // The factory runs once per item, so each item gets its own frame and tile, and the
            // resources are looked up again each time.
            return new DataTemplate(() =>
            {
                Frame testFrame = new Frame
                {
                    Style = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonFrame"),
                };

                PhotoLogElementTileView photoLogElementButton = new PhotoLogElementTileView()
                {
                    Padding = new Thickness(0),

                    CountStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonCountStyle"),
                    IconStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonIconStyle"),
                    TextStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonTextStyle")
                };

                // Dynamic resources follow later changes to the colour keys, unlike the styles,
                // which are fixed at creation.
                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.BackgroundColorProperty, "BrandMidColor");
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("Command"));
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CommandParameterProperty, new Binding("DisplayFilter"));
                // Count shows only approved photos: the converter receives the Photos list with
                // the approved filter as its parameter.
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CountProperty,
                    new Binding("Photos", converter: (IValueConverter)FindPhotoFilterButtonResource("PhotoListToCount"),
                        converterParameter: PhotoFilters.ApprovedFilter, mode: BindingMode.OneWay));
                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.CountTextColorProperty, "WhiteColor");
                photoLogElementButton.SetBinding(PhotoLogElementTileView.IconSourceProperty,
                    new Binding("DisplayFilter", converter: (IValueConverter)FindPhotoFilterButtonResource("DisplayFilterToIcon"), mode: BindingMode.OneWay));
                photoLogElementButton.SetBinding(PhotoLogElementTileView.TextProperty,
                    new Binding("DisplayFilter", converter: (IValueConverter)FindPhotoFilterButtonResource("DisplayFilterToText"), mode: BindingMode.OneWay));
                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.TextColorProperty, "WhiteColor");

                testFrame.Content = photoLogElementButton;
                return testFrame;
            });
        }

        /// <summary>
        /// Looks up a key in this dictionary first, then in the application's resources, so local
        /// entries take precedence over app-wide ones with the same key.
        /// </summary>
        private object FindPhotoFilterButtonResource(string key)
        {
            if (TryGetValue(key, out object value))
                return value;

            // Application.Current can be null when this runs outside a running app.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            // A missing key fails when the template is instantiated, not when the dictionary
            // loads, because lookups run inside the template factory.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
