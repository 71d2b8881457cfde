using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Controls
{
  /// <summary>
  /// Every constructed grid registers itself in a shared static list of weak references, so column
  /// count and spacing set on the class apply to all live grids at once, and a closed page's grids
  /// can still be collected.
  /// </summary>
  public class PhotoTilesCollectionView : CollectionView
  { 
    /// <summary>
    /// Created on first read if it was set to null, so callers never see a null list.
    /// </summary>
    public static List<WeakReference<PhotoTilesCollectionView>> Instances
    {
      get
      {
        if (_instances == null) _instances = new List<WeakReference<PhotoTilesCollectionView>>();
        return _instances;
      }
      set
      {
        if (_instances != value) _instances = value;
      }
    }
    private static List<WeakReference<PhotoTilesCollectionView>> _instances = null;

    public static double TileSize
    {
      get { return _tileSize; }
      set
      {
        if (_tileSize != value)
        {
          _tileSize = value;
        }
      }
    }
    private static double _tileSize = 130;

    public static double MinimumHeight
    {
      get { return _minimumHeight; }
      set
      {
        if (_minimumHeight != value)
        {
          _minimumHeight = value;
        }
      }
    }
    private static double _minimumHeight = 50;

    public static double MaximumHeight
    {
      get { return _maximumHeight; }
      set
      {
        if (_maximumHeight != value)
        {
          _maximumHeight = value;
        }
      }
    }
    private static double _maximumHeight = 270;

    /// <summary>
    /// Setting a new column count pushes it to every registered grid with a GridItemsLayout and
    /// invalidates the section of the first bound photo, so tiles are re-measured for the new
    /// width.
    /// </summary>
    public static int Span
    {
      get { return _span; }
      set
      {
        if (_span != value)
        {
          _span = value;
          lock (Instances)
          foreach (var reference in Instances)
          {
            if (reference.TryGetTarget(out var collectionView) && collectionView.ItemsLayout is GridItemsLayout)
            {
              (collectionView.ItemsLayout as GridItemsLayout).Span = _span;

              // Update the current tiles
              if (collectionView.ItemsSource != null)
              {
                // Only sources that are sequences of ViewPhoto are refreshed; any other source or
                // an empty one is skipped.
                var vms = collectionView.ItemsSource as IEnumerable<ViewPhoto>;
                var vm = vms?.FirstOrDefault();
                vm?.PhotoLogSection.Invalidate();
              }
            }
          }
        }
      }
    }
    private static int _span = 5;

    /// <summary>
    /// Applies the same gap both ways to every registered grid with a GridItemsLayout.
    /// </summary>
    public static double Spacing
    {
      get { return _spacing; }
      set
      {
        if (_spacing != value)
        {
          _spacing = value;
          lock (Instances)
          foreach (var reference in Instances)
          {
            if (reference.TryGetTarget(out var collectionView) && collectionView.ItemsLayout is GridItemsLayout)
            {
              (collectionView.ItemsLayout as GridItemsLayout).VerticalItemSpacing = _spacing;
              (collectionView.ItemsLayout as GridItemsLayout).HorizontalItemSpacing = _spacing;
            }
          }
        }
      }
    }
    private static double _spacing = 4;

    static PhotoTilesCollectionView()
    {
      _instances = new List<WeakReference<PhotoTilesCollectionView>>();
    }

    public PhotoTilesCollectionView()
      : base()
    {
      lock (Instances) Instances.Add(new WeakReference<PhotoTilesCollectionView>(this));
    }

    /// <summary>
    /// A grid leaves the shared list when it is finalized; its reference is cleared by then, so each
    /// cleared one goes. The lock keeps this off the list while the UI thread walks it.
    /// </summary>
    ~PhotoTilesCollectionView()
    {
      lock (Instances) Instances.RemoveAll(w => !w.TryGetTarget(out _));
    }
  }
}
