using System;
using System.Linq;
using Xamarin.Forms;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.Controls
{
  /// <summary>
  /// Wraps one content view and turns pinch, pan, single tap and double tap into scale and
  /// translation of that content, clamped so the content keeps covering its frame.
  /// </summary>
  public class PinchToZoomContainer : ContentView
  {
    public delegate void ZoomChangedHandler(double newScale);
    public delegate void ZoomChangingHandler(double startScale );
    public delegate void TappedHandler(TappedEventArgs e);

    public event ZoomChangedHandler ZoomChanged;
    void NotifyZoomChanged(double newScale)
    {
      ZoomChanged?.Invoke(newScale);
    }

    public event ZoomChangingHandler ZoomChanging;
    void NotifyZoomChanging(double startScale)
    {
      ZoomChanging?.Invoke(startScale);
    }

    public event TappedHandler Tapped;
    void NotifyTapped(TappedEventArgs e)
    {
      Tapped?.Invoke(e);
    }
    
    /// <summary>
    /// Scale range; pinch clamps only the lower bound, so pinching can go past MAX_SCALE while
    /// double-tap stops at it.
    /// </summary>
    public const double MIN_SCALE = 1;
    public const double MAX_SCALE = 4;

    double _startScale;
    double _currentScale;
    double _startX;
    double _startY;
    double _xOffset;
    double _yOffset;

    PinchGestureRecognizer _pinchGesture;
    PanGestureRecognizer _panGesture;
    TapGestureRecognizer _tapGesture;
    TapGestureRecognizer _doubleTapGesture;

    public PinchToZoomContainer()
    {
      _pinchGesture = new PinchGestureRecognizer();
      _pinchGesture.PinchUpdated += OnPinchUpdated;
      GestureRecognizers.Add(_pinchGesture);

      _panGesture = new PanGestureRecognizer();
      _panGesture.PanUpdated += OnPanUpdated;
      GestureRecognizers.Add(_panGesture);

      _tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
      _tapGesture.Tapped += OnTapped;
      GestureRecognizers.Add(_tapGesture);

      _doubleTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
      _doubleTapGesture.Tapped += OnDoubleTapped;
      GestureRecognizers.Add(_doubleTapGesture);

      // Scale and translation are set on the container itself, while every gesture later
      // transforms Content.
      Scale = MIN_SCALE;
      TranslationX = TranslationY = 0;
      AnchorX = AnchorY = 0;

    }

    public void AddEventHandlers()
    {
    }

    public void RemoveEventHandlers()
    {
    }

    // The parent page can pick up the single tap event
    void OnTapped(object sender, EventArgs e)
    {
      NotifyTapped((TappedEventArgs)e);
    }

    // Double-tap toggles between the minimum and maximum zoom
    void OnDoubleTapped(object sender, EventArgs e)
    {
      if( Content.Scale > MIN_SCALE)
      {
        this.ZoomMin();
      }
      else
      {
        this.ZoomMax();
      }
    }

    public void ZoomMin()
    {
      if (Content.Scale > MIN_SCALE)
      {
        RestoreScaleValues();
      }
    }

    /// <summary>
    /// Zooms around the center: anchor 0.5 means scaling to 4 leaves the middle of the content in
    /// place.
    /// </summary>
    public void ZoomMax()
    {
      
      Content.AnchorX = Content.AnchorY = 0.5;
      Content.ScaleTo(MAX_SCALE, 250, Easing.CubicInOut);
      Content.TranslationX = 0.5;
      Content.TranslationY = 0.5;

      _currentScale = MAX_SCALE;
      _xOffset = Content.TranslationX;
      _yOffset = Content.TranslationY;

      NotifyZoomChanged(MAX_SCALE);
    }

    public void ResetTransforms()
    {
      RestoreScaleValues();
    }

    /// <summary>
    /// Records the minimum scale and offsets straight away while the 250 ms animations run, so a
    /// gesture started mid-animation begins from the reset state.
    /// </summary>
    public void RestoreScaleValues()
    {
      Content.ScaleTo(MIN_SCALE, 250, Easing.CubicInOut);
      Content.TranslateTo(0.5, 0.5, 250, Easing.CubicInOut);
      _currentScale = MIN_SCALE;
      Content.TranslationX = 0.5;
      Content.TranslationY = 0.5;
      _xOffset = this.Content.TranslationX;
      _yOffset = this.Content.TranslationY;

      NotifyZoomChanged(MIN_SCALE);
    }
    
    /// <summary>
    /// Started records the scale and moves the anchor to the top-left, because the translation math
    /// below assumes a 0,0 origin.
    /// </summary>
    void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
      if (e.Status == GestureStatus.Started)
      {
        _startScale = Content.Scale;
        Content.AnchorX = 0;
        Content.AnchorY = 0;

        NotifyZoomChanging(_startScale); // recognize that zooming is happening
      }

      if (e.Status == GestureStatus.Running)
      {
        // Calculate the scale factor to be applied.
        _currentScale += (e.Scale - 1) * _startScale;
        _currentScale = Math.Max(MIN_SCALE, _currentScale);

        // Return pinch center to an origin of 0,0 in the top left corner of Image
        // Where this.Width = width of ScrollView content (<<== note this! not the physical image)
        // and this.Height = height of ScrollView content
        double renderedX = (Content.X + _xOffset) / Width;
        double deltaX = Width / (Content.Width * _startScale);
        double originX = (e.ScaleOrigin.X - renderedX) * deltaX;

        double renderedY = (Content.Y + _yOffset) / Height;
        double deltaY = Height / (Content.Height * _startScale);
        double originY = (e.ScaleOrigin.Y - renderedY) * deltaY;

        // Calculate the transformed X and Y coordinates which
        // will be translation transform of the content.
        double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
        double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

        // Apply translation, ensuring image stays within its frame
        Content.TranslationX = targetX.Clamp(-Content.Width * (_currentScale - 1), 0);
        Content.TranslationY = targetY.Clamp(-Content.Height * (_currentScale - 1), 0);

        // Apply scale
        Content.Scale = _currentScale;
      }

      // Offsets are stored only on completion, so the next pinch or pan continues from where this
      // one ended.
      if (e.Status == GestureStatus.Completed)
      {
        // Store the translation/offset delta
        _xOffset = Content.TranslationX;
        _yOffset = Content.TranslationY;

        NotifyZoomChanged(_currentScale);
      }
    }

    void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
      switch ( e.StatusType )
      {
        case GestureStatus.Started:
          // Store the start coordinates
          _startX = e.TotalX;
          _startY = e.TotalY;
          Content.AnchorX = 0;
          Content.AnchorY = 0;
          break;

        case GestureStatus.Running:
          // How far the scaled content overhangs its frame: at scale 3 and height 200 that is 400,
          // so Y stays within -400 to 0.
          double overhangX = Content.Scale * Content.Width - Content.Width;
          Content.TranslationX = Math.Min(0, Math.Max(-overhangX, _xOffset + e.TotalX - _startX));  // clamps the User's Pan within 0 to min desired

          double overhangY = Content.Scale * Content.Height - Content.Height;
          Content.TranslationY = Math.Min(0, Math.Max(-overhangY, _yOffset + e.TotalY - _startY));  // clamps the User's Pan within 0 to min desired
          break;

        case GestureStatus.Completed:
          // Store the translation/offset applied to the _content
          _xOffset = Content.TranslationX;
          _yOffset = Content.TranslationY;
          break;
      }
    }
  }
}
