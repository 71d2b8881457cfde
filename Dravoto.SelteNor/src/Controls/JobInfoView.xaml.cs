/*
 * Builds, once bound to a ViewJob, a three-by-two grid of photo filter tiles and puts it in the
 * photoFilterButtons container, replacing any grid placed there before. Each tile gets a fixed
 * label and icon for one PhotoFilter. Tapping a tile runs the context's FilterTapCommand with that
 * filter as the parameter. Each tile also shows a count that PhotoListToCountConverter derives
 * from PhotoLog.AllPhotos for the same filter. Colours and styles come from this view's own
 * Resources dictionary, and the view exposes PageLayout and PageOrientation as one-way bindable
 * properties that default to vertical and portrait.
 */
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Styles;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.SelteNor.ViewModels.JobViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls {
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class JobInfoView : ContentView {
      /// <summary>
      /// Keys into this view's Resources dictionary. Colour entries are read with a (Color) cast,
      /// so an entry of another type throws while the grid is built. Style entries are read with
      /// as, so a wrong-typed entry becomes a null style instead.
      /// </summary>
      private class ResourceKeys {
         public const string BrandDarkColor = "BrandDarkColor";
         public const string BrandMidColor = "BrandMidColor";
         public const string BrandLightColor = "BrandLightColor";
         public const string WhiteColor = "WhiteColor";
         public const string PhotoFilterButtonCountStyle = "PhotoFilterButtonCountStyle";
         public const string PhotoFilterButtonTextStyle = "PhotoFilterButtonTextStyle";
      }

      /// <summary>
      /// Embedded resource names passed to ImageSource.FromResource when each tile's icon is set.
      /// </summary>
      private class ResourceId {
         public const string BlankIcon = "Dravoto.SelteNor.Images.blank.dark.rest.png";
         public const string WaitingIcon = "Dravoto.SelteNor.Images.waiting.png";
         public const string AttentionIcon = "Dravoto.SelteNor.Images.attention.png";
         public const string IsPriorityIcon = "Dravoto.SelteNor.Images.priority.png";
         public const string IsCompleteIcon = "Dravoto.SelteNor.Images.new.png";
         public const string AcceptedIcon = "Dravoto.SelteNor.Images.accept.png";
         public const string RejectedIcon = "Dravoto.SelteNor.Images.reject.png";
         public const string FlaggedIcon = "Dravoto.SelteNor.Images.yellowflag.png";
      }

      /// <summary>
      /// Backing store for PageLayout. It defaults to StackOrientation.Vertical and binds one-way,
      /// from source to this view, unless a binding asks for another mode.
      /// </summary>
      public static readonly BindableProperty PageLayoutProperty = BindableProperty.Create(
            propertyName: "PageLayout",
            returnType: typeof(StackOrientation),
            declaringType: typeof(JobInfoView),
            defaultValue: StackOrientation.Vertical,
            defaultBindingMode: BindingMode.OneWay);

      public StackOrientation PageLayout {
         get {
            return (StackOrientation)GetValue(PageLayoutProperty);
         }

         // Calls SetValue only when the new value differs from the current one, so assigning the
         // same orientation again writes nothing.
         set {
            if (PageLayout != value) {
               SetValue(PageLayoutProperty, value);
            }
         }
      }

      /// <summary>
      /// Backing store for PageOrientation. It defaults to Portrait and uses the same one-way
      /// default mode as PageLayoutProperty.
      /// </summary>
      public static readonly BindableProperty PageOrientationProperty = BindableProperty.Create(
            propertyName: "PageOrientation",
            returnType: typeof(PageOrientation),
            declaringType: typeof(JobInfoView),
            defaultValue: PageOrientation.Portrait,
            defaultBindingMode: BindingMode.OneWay);

      public PageOrientation PageOrientation {
         get {
            return (PageOrientation)GetValue(PageOrientationProperty);
         }

         // Same guard as PageLayout: SetValue runs only on a real change.
         set {
            if (PageOrientation != value) {
               SetValue(PageOrientationProperty, value);
            }
         }
      }

      /// <summary>
      /// Loads this view's XAML, which the XamlCompilation attribute on the class asks to be
      /// compiled.
      /// </summary>
      public JobInfoView() {
         InitializeComponent();
      }

      /// <summary>
      /// Runs on every binding context change, calling the base first so its own handling still
      /// happens. Only a ViewJob context causes a rebuild. For any other context, including null,
      /// the grid built earlier stays in place.
      /// </summary>
      protected override void OnBindingContextChanged() {
         base.OnBindingContextChanged();

         if (BindingContext is ViewJob viewJob) {
            // Three 120-unit columns and two 100-unit rows, with 5 spacing and 5 padding on each
            // side, give a grid 3*120 + 2*5 + 2*5 = 380 units wide and 2*100 + 5 + 2*5 = 215 units
            // high.
            Grid filterButtonsGrid = new Grid();
            filterButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
            filterButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
            filterButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
            filterButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = 100 });
            filterButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = 100 });
            filterButtonsGrid.ColumnSpacing = 5;
            filterButtonsGrid.RowSpacing = 5;
            filterButtonsGrid.Padding = 5;
            // The mid brand colour shows through the 5-unit gaps and padding around the dark brand
            // tiles set below.
            filterButtonsGrid.BackgroundColor = (Color)Resources[ResourceKeys.BrandMidColor];

            // The label text is computed once, here, by calling the converter directly with a null
            // target type, parameter and culture. It is not bound and does not change later. A
            // non-string result leaves Text null.
            PhotoLogElementTileView filterCompleteButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.IsComplete, null, null, null) as string,
               CommandParameter = PhotoFilter.IsComplete,
               IconSource = ImageSource.FromResource(ResourceId.IsCompleteIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            // Command and count are bound by path rather than set directly. They therefore resolve
            // against the binding context the tile inherits once the grid sits inside
            // photoFilterButtons, which is the ViewJob checked above.
            filterCompleteButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            // The count binds to the whole AllPhotos value and passes this tile's filter as the
            // converter parameter. The converter reruns when PhotoLog or AllPhotos reports a
            // change, and it alone decides how photos are counted for the filter.
            filterCompleteButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.IsComplete));
            // Children.Add takes the column first and then the row, so this tile fills the
            // top-left cell.
            filterButtonsGrid.Children.Add(filterCompleteButton, 0, 0);

            // The not-complete tile pairs the waiting icon with the NotComplete filter.
            PhotoLogElementTileView filterNotCompleteButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.NotComplete, null, null, null) as string,
               CommandParameter = PhotoFilter.NotComplete,
               IconSource = ImageSource.FromResource(ResourceId.WaitingIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            filterNotCompleteButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            filterNotCompleteButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.NotComplete));
            // Column 1, row 0: the middle of the top row.
            filterButtonsGrid.Children.Add(filterNotCompleteButton, 1, 0);

            PhotoLogElementTileView filterAttentionButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.Attention, null, null, null) as string,
               CommandParameter = PhotoFilter.Attention,
               IconSource = ImageSource.FromResource(ResourceId.AttentionIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            filterAttentionButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            filterAttentionButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.Attention));
            // Column 2, row 0 ends the top row.
            filterButtonsGrid.Children.Add(filterAttentionButton, 2, 0);

            PhotoLogElementTileView filterAcceptedButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.Accepted, null, null, null) as string,
               CommandParameter = PhotoFilter.Accepted,
               IconSource = ImageSource.FromResource(ResourceId.AcceptedIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            filterAcceptedButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            filterAcceptedButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.Accepted));
            // The bottom row starts at column 0 with the Accepted tile.
            filterButtonsGrid.Children.Add(filterAcceptedButton, 0, 1);

            PhotoLogElementTileView filterFlaggedButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.Flagged, null, null, null) as string,
               CommandParameter = PhotoFilter.Flagged,
               IconSource = ImageSource.FromResource(ResourceId.FlaggedIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            filterFlaggedButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            filterFlaggedButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.Flagged));
            // Column 1, row 1: the middle of the bottom row.
            filterButtonsGrid.Children.Add(filterFlaggedButton, 1, 1);

            PhotoLogElementTileView filterRejectedButton = new PhotoLogElementTileView {
               Text = DisplayFilterToTextConverter.Instance.Convert(PhotoFilter.Rejected, null, null, null) as string,
               CommandParameter = PhotoFilter.Rejected,
               IconSource = ImageSource.FromResource(ResourceId.RejectedIcon),
               TextStyle = Resources[ResourceKeys.PhotoFilterButtonTextStyle] as Style,
               TextColor = (Color)Resources[ResourceKeys.WhiteColor],
               CountStyle = Resources[ResourceKeys.PhotoFilterButtonCountStyle] as Style,
               CountTextColor = (Color)Resources[ResourceKeys.WhiteColor],
               BackgroundColor = (Color)Resources[ResourceKeys.BrandDarkColor]
            };

            filterRejectedButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("FilterTapCommand", BindingMode.OneWay));
            filterRejectedButton.SetBinding(PhotoLogElementTileView.CountProperty,
               new Binding("PhotoLog.AllPhotos", mode: BindingMode.OneWay, converter: PhotoListToCountConverter.Instance, converterParameter: PhotoFilter.Rejected));
            // Column 2, row 1 fills the last of the six cells.
            filterButtonsGrid.Children.Add(filterRejectedButton, 2, 1);

            // Assigning Content replaces the grid from any earlier ViewJob context, so tiles do
            // not pile up as the context changes.
            photoFilterButtons.Content = filterButtonsGrid;
         }
      }
   }
}
