/*
 * Command handlers for a photo-log dashboard page. They cover camera capture with a pending
 * capture that is then kept or discarded, cycling the flash, a review mode that steps through
 * captures and can swap in a pinch-to-zoom view, a notes dialog, marking photos complete, and a
 * four-level picker cascade: section filter, section, photo set filter, photo set. The Do* methods
 * change ViewModel state and call page helpers such as SetPageMode, SetReadyToCapture and
 * ToggleNotesDialog, while the Can* methods report whether an action is available. Fields carry
 * state between calls: _unzoomedView and _pinchToZoom track zoom mode, and
 * _zeroCaptureApprovalPending links DoCompletePhoto to DoSaveNote. _selectionInProgress,
 * _callLevel and _wasToggledPickers steer the picker cascade while selection events fire inside
 * each other.
 */
#nullable enable

using Dravoto.Models;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Resources;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using SkiaSharp.Views.Forms;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using Image = Xamarin.Forms.Image;
using MenuItem = Xamarin.Forms.MenuItem;

using AppResources = Dravoto.SelteNor.Resources.AppResources;
using PageMode = Dravoto.SelteNor.ViewModels.Constants.PageMode;
using PhotoLogViewModels = Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using static Dravoto.SelteNor.ViewModels.PhotoLogDashboardViewModel;

namespace Dravoto.SelteNor.Pages;
public partial class PhotoLogDashboard : BasePage
{
    void SetTilesSpan(int span)
    {
        // Dividing pixel width by density gives the width in device-independent units, which is
        // split evenly across span columns. For example, 1080 px at density 2.625 gives about
        // 411.4 units, so a span of 3 gives tiles of about 137.1.
        var w = App.ScreenWidth / App.ScreenDensity;
        var sz = w / span;
        ViewModel.BrowseTileSize = sz;
        ViewModel.BrowseTilesSpan = span;
    }
    bool CanSaveCapture() => true;
    bool CanCapture() => true;

    void DoAddNote()
    {
        ToggleNotesDialog();
    }

    void DoDeletePendingCapture()
    {
        // Runs on the main thread because it animates and changes view properties. The preview
        // shrinks almost to nothing over 250 ms before the file is removed.
        Device.BeginInvokeOnMainThread(async () =>
            {
                await pendingImageLayout.ScaleTo(0.001, 250, Easing.Linear);

                var filepath = ViewModel.PendingCaptureFilePath;
                // A missing file is skipped, so a path that was never written or is already gone
                // does no harm.
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
                ViewModel.PendingCaptureFilePath = "";
                SetReadyToCapture();
                // The scale is restored last so the layout appears full size the next time a
                // capture is pending.
                pendingImageLayout.Scale = 1;
            });
    }
    void DoSavePendingCapture()
    {
        // The busy flags and caption are set before the one-second delay so the saving indicator
        // shows during the wait. Only IsSaveInProgress is cleared here; IsBusy is left as set.
        Device.BeginInvokeOnMainThread(async () =>
        {
            ViewModel.IsSaveInProgress = true;
            ViewModel.IsBusy = true;
            ViewModel.BusyCaption = AppResources.SavingCaption;

            await Task.Delay(1000);

            ViewModel.IsSaveInProgress = false;

            SavePendingCapture();
            SetReadyToCapture();

        });
    }
    void DoAdvancedCapture()
    {
        App.InvokeNativeTakePicture();
    }

    void DoCapture()
    {
        // The capture is marked pending before the camera is triggered. The ViewModel's flash
        // state is copied to the camera service before TakePicture so the shot uses the current
        // setting.
        ViewModel.IsCapturePending = true;
        var camService = DependencyService.Get<ICamera>();
        camService.FlashState = ViewModel.FlashState;
        camService.TakePicture();
    }
    void DoToggleFlashState()
    {
        var flashState = ViewModel.FlashState;
        // Cycles through desiredFlashStateOrder and wraps to the start. With three states, index 2
        // becomes 3, which is out of range, so it resets to 0. A state missing from the list gives
        // IndexOf -1, which increments to 0, the first entry.
        var currentIndex = desiredFlashStateOrder.IndexOf(flashState);
        var nextIndex = ++currentIndex;
        if (nextIndex >= desiredFlashStateOrder.Count)
        {
            nextIndex = 0;
        }
        var nextFlashState = desiredFlashStateOrder[nextIndex];
        ViewModel.FlashState = nextFlashState;
        // The new state is pushed to the device as well as stored in the ViewModel.
        SetDeviceFlashState(ViewModel.FlashState);
    }

    void DoImageTap(string code)
    {
        // Each tap moves through a cycle of overlay states. With markup, the first tap hides
        // captions and the next hides markup and enters zoom. If markup exists but is already
        // hidden, a tap does nothing. Without markup, visible captions are hidden along with
        // markup and zoom starts; otherwise both are shown again.
        if (captureImageView.HasMarkup)
        {
            if (captureImageView.MarkupIsVisible && captureImageView.CaptioningIsVisible)
            {
                captureImageView.CaptioningIsVisible = false;
                return;
            }
            if (captureImageView.MarkupIsVisible && !captureImageView.CaptioningIsVisible)
            {
                captureImageView.MarkupIsVisible = false;
                DoEnterZoomingMode();
                return;
            }
        }
        else
        {
            if (captureImageView.CaptioningIsVisible)
            {
                captureImageView.CaptioningIsVisible = false;
                captureImageView.MarkupIsVisible = false;
                DoEnterZoomingMode();
                return;
            }
            captureImageView.CaptioningIsVisible = true;
            captureImageView.MarkupIsVisible = true;
        }
    }

    void DoEnterZoomingMode()
    {
        // Built only when no original view is saved, so a second call while zoomed does not nest
        // containers.
        if (_unzoomedView == null)
        {
            var grid = new Grid();

            // A blank placeholder image sits under the capture image in the same grid cell. It is
            // picked by rotation: one resource for 0 and 180 degrees, the other for 90 and 270.
            var onscreen = new Image()
            {
                Aspect = Aspect.AspectFill,
                Margin = 0,
            };
            if (App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180)
            {
                onscreen.Source = ImageSource.FromResource(ResourceIds.Blank2160x2880);
            }
            else
            {
                onscreen.Source = ImageSource.FromResource(ResourceIds.Blank2880x2160);
            }
            var image = new Image()
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = 0,
            };
            grid.Children.Add(onscreen);
            grid.Children.Add(image);
            var frame = new Frame()
            {
                Content = grid,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 0,
                CornerRadius = 0f,
            };
            // The container is bound to SelectedCapture so the image bindings below resolve
            // against that capture. The Tapped handler added here is removed in DoExitZoomingMode.
            _pinchToZoom = new PinchToZoomContainer()
            {
                Content = frame,
                BindingContext = ViewModel.SelectedCapture
            };
            _pinchToZoom.Tapped += PinchToZoom_Tapped;

            // The source comes from the capture's Code. Rotation and both scale axes come from
            // ExportRotate through the same converter type, with the converter parameter choosing
            // which transform value to return.
            image.SetBinding(Image.SourceProperty, new Binding("Code", BindingMode.OneWay, new CodeToReviewImageConverter()));
            image.SetBinding(RotationProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageRotation"));
            image.SetBinding(ScaleXProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageScaleX"));
            image.SetBinding(ScaleYProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageScaleY"));

            // The current content is saved before it is replaced so DoExitZoomingMode can put it
            // back. A non-null _unzoomedView is what marks zoom mode as active.
            _unzoomedView = reviewImageFrame.Content;
            reviewImageFrame.BorderColor = Color.Transparent;
            reviewImageFrame.Content = _pinchToZoom;
            ViewModel.IsZooming = true;
        }
    }
    void DoExitZoomingMode()
    {
        // IsZooming is cleared even when not zoomed. The views are restored only if an original
        // view was saved.
        ViewModel.IsZooming = false;
        if (_unzoomedView != null)
        {
            captureImageView.CaptioningIsVisible = true;
            captureImageView.MarkupIsVisible = true;
            reviewImageFrame.BorderColor = Color.White;
            reviewImageFrame.Content = _unzoomedView;
            // The handler is detached and both references are dropped, so the next zoom builds a
            // fresh container bound to whichever capture is then selected.
            _pinchToZoom.IsVisible = false;
            _pinchToZoom.Tapped -= PinchToZoom_Tapped;
            _pinchToZoom = null;
            _unzoomedView = null;
        }
    }
    void DoCancelNote()
    {
        ToggleNotesDialog();
        ViewModel.NewNote = "";
        // Clearing the pending flag stops a later note save from completing a zero-capture photo
        // that the user backed out of.
        _zeroCaptureApprovalPending = false;
    }
    void DoSaveNote()
    {
        Task.Run(async () =>
        {
            ToggleNotesDialog();
        });
        // What a saved note does depends on the mode. In previewing, it completes a zero-capture
        // photo only when DoCompletePhoto requested approval. In confirming, it becomes the Info
        // of the pending image. In reviewing, it is stored as a note on the capture. In previewing
        // with no pending approval, only the dialog toggle happens.
        if (ViewModel.IsPreviewing)
        {
            if (_zeroCaptureApprovalPending)
            {
                SaveZeroCapture();
                _zeroCaptureApprovalPending = false;
                return;
            }
        }
        else if (ViewModel.IsConfirming)
        {
            pendingImageView.Info = ViewModel.NewNote;
        }
        else if (ViewModel.IsReviewing)
        {
            SaveNewCaptureNote();
        }
    }
    bool CanReviewCaptures()
    {
        var anyCaptures = false;
        // In browsing, true if any expanded section has at least one filtered capture; the loop
        // stops at the first. In previewing, true if the selected photo has any capture. In every
        // other mode the result is false.
        if (ViewModel.CurrentMode == PageMode.Browsing)
        {
            foreach (var section in ViewModel.ExpandedSections)
            {
                if (section.FilteredCaptures.Count > 0)
                {
                    anyCaptures = true;
                    break;
                }
            }
        }
        else if (ViewModel.CurrentMode == PageMode.Previewing)
        {
            anyCaptures = ViewModel.SelectedPhoto != null && ViewModel.SelectedPhoto.ViewCaptures.Count() > 0;
        }
        return anyCaptures;
    }
    void DoReviewCaptures()
    {
        ShowPhotoCaptureReview();
    }
    void DoReviewNextCapture()
    {
        // Overlays are reset and zoom is exited before moving, so the next capture opens in the
        // normal view rather than in a container bound to the old capture.
        captureImageView.CaptioningIsVisible = true;
        captureImageView.MarkupIsVisible = true;
        if (ViewModel.IsZooming)
        {
            DoExitZoomingMode();
        }
        if (ViewModel.SelectedCapture != null && ViewModel.ReviewCaptures != null && ViewModel.ReviewCaptures.Count > 1)
        {
            // Needs at least two captures. If the selected capture is last, nothing happens. With
            // 4 captures and the selection at index 1, index 2 is chosen. A selection missing from
            // the list gives -1 + 1 = 0, which selects the first capture.
            var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) + 1;
            if (idx < ViewModel.ReviewCaptures.Count)
            {
                var capture = ViewModel.ReviewCaptures[idx];
                SelectCapture(capture);
            }
        }
    }
    void DoReviewPrevCapture()
    {
        captureImageView.CaptioningIsVisible = true;
        captureImageView.MarkupIsVisible = true;
        if (ViewModel.IsZooming)
        {
            DoExitZoomingMode();
        }
        if (ViewModel.SelectedCapture != null && ViewModel.ReviewCaptures != null && ViewModel.ReviewCaptures.Count > 1)
        {
            // Moves back one. At index 0 the result is -1 and nothing happens. A selection missing
            // from the list gives -2, which also does nothing.
            var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) - 1;
            if (idx >= 0)
            {
                var capture = ViewModel.ReviewCaptures[idx];
                SelectCapture(capture);
            }
        }
    }
    bool CanReviewNextCapture()
    {
        if (ViewModel.SelectedCapture == null || ViewModel.ReviewCaptures == null
            || ViewModel.ReviewCaptures.Count < 2)
        {
            return false;
        }
        // Mirrors DoReviewNextCapture. With 3 captures and the selection at index 2, idx is 3,
        // which is not less than 3, so the result is false.
        var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) + 1;
        return idx < ViewModel.ReviewCaptures.Count;
    }
    bool CanReviewPrevCapture()
    {
        if (ViewModel.SelectedCapture == null || ViewModel.ReviewCaptures == null
            || ViewModel.ReviewCaptures.Count < 2)
        {
            return false;
        }
        // True only when the selection is past the first item. A selection missing from the list
        // gives -1, which is false.
        var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture);
        return idx > 0;
    }
    void DoReviewCapture(ViewPhotoCapture? capture)
    {
        SetSelectedCapture(capture);
    }
    void DoAddComment()
    {
        ToggleNotesDialog();
    }

    void DoClose()
    {
        // Steps back one level. Reviewing goes back to previewing if it was entered from there,
        // otherwise to browsing. Previewing goes to browsing, confirming goes to previewing, and
        // browsing leaves the page.
        if (ViewModel.IsReviewing)
        {
            HidePhotoCaptureReview();
            if (ViewModel.LastMode == PageMode.Previewing)
            {
                SetPageMode(PageMode.Previewing);
            }
            else
            {
                SetPageMode(PageMode.Browsing);
            }
        }
        else if (ViewModel.IsPreviewing)
        {
            SetPageMode(PageMode.Browsing);
        }
        else if (ViewModel.IsConfirming)
        {
            SetPageMode(PageMode.Previewing);
        }
        else if (ViewModel.IsBrowsing)
        {
            ExitPage();
        }
    }

    void ExitPage()
    {
        // Shell navigation is started on the main thread; the route "//.." leaves the dashboard.
        Device.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync("//.."));
    }

    bool CanCompletePhoto(string code)
    {
        // The photo is found by code when a code is given, and otherwise the selected photo is
        // used. The result is true for a photo that is not yet complete, and also when no photo is
        // found, for example a code that matches nothing.
        var res = true;
        ViewPhoto? photo = null;
        if (!string.IsNullOrEmpty(code))
        {
            photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
        }
        else if (ViewModel.SelectedPhoto != null)
        {
            photo = ViewModel.SelectedPhoto;
        }
        if (photo != null)
        {
            res = !photo.IsComplete;
        }
        return res;
    }
    void DoCompletePhoto(string code)
    {
        // An empty code falls back to the selected photo's code, matching the lookup in
        // CanCompletePhoto.
        if (string.IsNullOrEmpty(code) && ViewModel.SelectedPhoto != null)
        {
            code = ViewModel.SelectedPhoto.Code;
        }
        if (!string.IsNullOrEmpty(code))
        {
            var photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            if (photo != null)
            {
                if (!photo.IsComplete)
                {
                    // A photo with no captures is not completed here. The pending flag is set and
                    // the note dialog opens with the photo's caption, and DoSaveNote then calls
                    // SaveZeroCapture once the user confirms.
                    if (photo.CaptureCount == 0)
                    {
                        _zeroCaptureApprovalPending = true;
                        var photoCaption = photo.InnerEntity.ReviewImageCaption;
                        ShowNoteDialog(AppResources.ZeroCaptureDialogMessage, AppResources.ZeroCaptureDialogTitle, photoCaption);
                    }
                    else
                    {
                        // The entity is marked complete and saved, and the command's can-execute
                        // is refreshed. For the checked photo, CanCompletePhoto now returns false.
                        photo.IsComplete = true;
                        App.Database.SaveAsync(photo.InnerEntity);

                        (ViewModel.CompletePhotoCommand as Command).ChangeCanExecute();
                        photo.Invalidate();
                        // Only after completing from previewing in Create camera mode. If a
                        // display filter other than All is active, the photo's section may no
                        // longer match it. Its browser view then gets height 0 to hide it, or -1
                        // to go back to automatic sizing, before the page returns to browsing.
                        if (ViewModel.CurrentMode == PageMode.Previewing && ViewModel.CurrentCameraMode == CameraMode.Create)
                        {
                            if (ViewModel.AllDisplayPhotoFilter != default(PhotoFilter) && ViewModel.AllDisplayPhotoFilter != PhotoLogViewModels.PhotoFilter.All)
                            {
                                var section = photo.PhotoLogSection;
                                section.IsFilteredIn = section.FilteredPhotoCount != 0;
                                var sectionView = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                                if (sectionView != null)
                                {
                                    if (!section.IsFilteredIn)
                                    {
                                        sectionView.HeightRequest = 0;
                                    }
                                    else
                                    {
                                        sectionView.HeightRequest = -1;
                                    }
                                }
                            }
                            SetPageMode(PageMode.Browsing);
                        }
                        else if (ViewModel.CurrentMode == PageMode.Reviewing && ViewModel.LastMode == PageMode.Previewing)
                        {
                            SetPageMode(PageMode.Previewing);
                        }
                    }
                }
            }
        }
    }
    void CompleteSelectedPhoto()
    {
        // Uses the same persist path as DoCompletePhoto for the selected photo, but without the
        // zero-capture dialog or any mode change. SelectedPhoto must be set.
        var photo = ViewModel.SelectedPhoto;
        photo.IsComplete = true;
        App.Database.SaveAsync(photo.InnerEntity);
        photo.Invalidate();
    }
    void DoShowSettings()
    {
        ViewModel.SettingsPopupIsVisible = true;
    }

    void SetPickersExpanded(bool isExpanded, int startIndex)
    {
        // startIndex picks the first of the four pickers to show or hide; the pickers below it
        // follow. For example, 2 changes the photo set filter and photo set pickers and leaves the
        // section pickers as they are. Values outside 0 to 3 change no picker, but the panel still
        // expands or collapses.
        switch (startIndex)
        {
            case 0:
                sectionFilterPicker.IsVisible = isExpanded;
                sectionPicker.IsVisible = isExpanded;
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 1:
                sectionPicker.IsVisible = isExpanded;
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 2:
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 3:
                photoSetPicker.IsVisible = isExpanded;
                break;
        }
        if (isExpanded)
        {
            // Picker selections are synced to the selected photo before the panel opens, so the
            // pickers show where that photo sits.
            SetPickerSelections(ViewModel.SelectedPhoto);
            ExpandPhotoSetPickersPanel();
        }
        else
        {
            CollapsePhotoSetPickersPanel();
        }
    }

    void DoShowPickers(string code)
    {
        // The command parameter carries the start index as text; int.Parse throws on a non-numeric
        // value.
        var startIndex = int.Parse(code);
        SetPickersExpanded(true, startIndex);
    }

    void DoHidePickers()
    {
        SetPickersExpanded(false, 0);
    }
    void DoTogglePickers()
    {
        // The toggle flag is written after SetPickersExpanded, so it overrides the false that
        // CollapsePhotoSetPickersPanel writes. This keeps a later photo set selection from
        // collapsing the panel on its own.
        if (!ViewModel.IsPhotoSetPickerActive)
        {
            SetPickersExpanded(true, 0);
            _wasToggledPickers = true;
            ViewModel.IsPhotoSetPickerActive = true;
            return;
        }
        SetPickersExpanded(false, 0);
        _wasToggledPickers = true;
        ViewModel.IsPhotoSetPickerActive = false;
    }

    void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Events raised while the page is initializing are ignored.
        if (_isInitializing)
            return;
        // Setting SelectedItem on the next picker can raise this handler again before this call
        // returns. The counter tracks that nesting, so a value of 1 marks the outermost event.
        _callLevel++;

        if (sender == sectionFilterPicker)
        {
            // Only zero or one selected item is handled; a larger selection changes nothing.
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplaySectionFilter(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selectedItem)
                {
                    ViewModel.SetSelectedDisplaySectionFilter(selectedItem);
                    // An empty filtered section list gives null, and no section is picked.
                    var firstSection = ViewModel.DisplaySections.FirstOrDefault();
                    // While SetPickerSelections is running, the first section is not pushed into
                    // the picker, so the photo's own section is not overwritten.
                    if (firstSection != null && !_selectionInProgress)
                    {
                        sectionPicker.SelectedItem = firstSection;
                    }
                }
            }
        }
        else if (sender == sectionPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplaySection(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selectedItem)
                {
                    // Choosing a section rebuilds the photo set pickers for it. The first photo
                    // set filter is always stored in the ViewModel but is placed in its picker
                    // only when the change is not programmatic.
                    ViewModel.SetSelectedDisplaySection(selectedItem);
                    PopulatePhotoSetPickers(selectedItem as ViewPhotoLogSection);
                    if (ViewModel.DisplayPhotoSetFilters.Count() > 0)
                    {
                        var firstFilter = ViewModel.DisplayPhotoSetFilters.First();
                        if (firstFilter != null)
                        {
                            ViewModel.SetSelectedDisplayPhotoSetFilter(firstFilter);
                            if (!_selectionInProgress)
                            {
                                photoSetFilterPicker.SelectedItem = firstFilter;
                            }
                        }
                    }
                    // Widths are refreshed after the lists change, because the new items can
                    // differ in length.
                    RefreshPickerWidths();
                }
            }
        }
        else if (sender == photoSetFilterPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplayPhotoSetFilter(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selectedItem)
                {
                    ViewModel.SetSelectedDisplayPhotoSetFilter(selectedItem);
                    // A filter that leaves no photo sets gives null, and no set is picked.
                    var firstPhotoSet = ViewModel.DisplayPhotoSets.FirstOrDefault();
                    if (firstPhotoSet != null)
                    {
                        // The first photo set is stored even during a programmatic sync, while the
                        // picker itself is left to the caller.
                        ViewModel.SetSelectedDisplayPhotoSet(firstPhotoSet);
                        if (!_selectionInProgress)
                        {
                            photoSetPicker.SelectedItem = firstPhotoSet;
                        }
                    }
                }
            }
        }
        else if (sender == photoSetPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplayPhotoSet(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selectedItem)
                {
                    ViewModel.SetSelectedDisplayPhotoSet(selectedItem);
                    // The chosen set's photos are loaded before the first one is picked as the
                    // selected photo.
                    ViewModel.SetDisplayPhotos(selectedItem as ViewPhotoSet);

                    if (!_selectionInProgress)
                    {
                        // An empty DisplayPhotos gives null, and the selected photo stays.
                        var firstPhoto = ViewModel.DisplayPhotos.FirstOrDefault();
                        if (firstPhoto != null)
                        {
                            ViewModel.SelectedPhoto = firstPhoto;
                        }
                        // The panel closes on its own only for an outermost, user-driven pick, and
                        // only if it was not opened with the toggle.
                        if (_callLevel == 1)
                        {
                            if (!_wasToggledPickers)
                            {
                                SetPickersExpanded(false, 0);
                            }
                        }
                    }
                    (ViewModel.ReviewCapturesCommand as Command).ChangeCanExecute();
                    (ViewModel.CompletePhotoCommand as Command).ChangeCanExecute();
                }
            }
        }

        // Balances the increment at the top of the handler.
        _callLevel--;
    }

    void CollapsePhotoSetPickersPanel(bool force = false)
    {
        // Runs only when the panel is open or when forced. It collapses the panel to a fixed
        // height of 40 and clears the toggle flag.
        if (force || ViewModel.IsPhotoSetPickerActive)
        {
            photoSetSelectPanel.HeightRequest = 40;
            ViewModel.IsPhotoSetPickerActive = false;
            _wasToggledPickers = false;
        }
    }

    void SetupToolbars()
    {

    }

    void ExpandPhotoSetPickersPanel()
    {
        // The height is computed only when the panel is closed, so repeated calls keep the first
        // measurement of previewingLayout.
        if (ViewModel.IsPhotoSetPickerActive == false)
        {
            photoSetSelectPanel.HeightRequest = previewingLayout.Height - 30;
            ViewModel.IsPhotoSetPickerActive = true;
        }
    }
    void SetPickerSelections(ViewPhoto photo)
    {
        // While this flag is set, the selection handlers skip putting default first items into
        // pickers, so the photo's own section and set remain selected.
        _selectionInProgress = true;

        // First throws if no section filter matches the section's FilterCode. photo must be
        // non-null.
        var sectionFilter = ViewModel.DisplaySectionFilters.Where(e => e.Code == photo.PhotoLogSection.FilterCode).First();
        // Order matters: each picker's handler repopulates the lists the next picker binds to, so
        // section filter, section, photo set filter and photo set are set top-down, and the photo
        // set filter is looked up once the section's own filters are in place.
        sectionFilterPicker.SelectedItem = sectionFilter;
        sectionPicker.SelectedItem = photo.PhotoLogSection;
        // This lookup reads DisplayPhotoSetFilters only after the section selection above has
        // repopulated it. First throws if no entry matches.
        var photoSetFilter = ViewModel.DisplayPhotoSetFilters.Where(e => e.Code == photo.PhotoSet.FilterCode).First();
        photoSetFilterPicker.SelectedItem = photoSetFilter;
        photoSetPicker.SelectedItem = photo.PhotoSet;

        _selectionInProgress = false;
    }
}
