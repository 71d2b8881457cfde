/*
 * Runs the page's capture flow and its pickers. SetReadyToCapture shows the live preview. A new
 * image goes through ViewModel_ImageAvailable, which calls SetCapturePending and moves the file
 * into quarantine, and the page switches to Confirming. SavePendingCapture moves the file into
 * Workarea, writes XML metadata, saves the Photo and PhotoCapture rows, queues both files to the
 * outbox and uploads when the network is available. SaveZeroCapture and SaveNewCaptureNote write
 * only metadata, for a capture without an image and for a note on an existing capture.
 * SetupCommands binds the view model's commands to these handlers, and the view model carries the
 * shared capture state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Models;
using Dravoto.SelteNor.Resources;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Pages
{
    public partial class PhotoLogDashboard : BasePage
    {
        /// <summary>
        /// Makes one ViewFilter per distinct filter key, holding the sections that key selects, and
        /// shows the first filter's sections; when there are no keys, every section is shown.
        /// </summary>
        private void PopulateSectionPickers(ViewPhotoLog photoLog)
        {
            var allSectionsList = photoLog.ViewPhotoLogSections;
            var sectionFilterMenu = ViewPhotoLogSection.GetDistinctFilters(allSectionsList);

            if (sectionFilterMenu.Count() > 0)
            {
                ViewFilter inFocusFilter = null;
                var displayFilters = new ObservableCollection<ViewFilter>();

                foreach (var filterItem in sectionFilterMenu)
                {
                    var filteredSectionsList = ViewPhotoLogSection.ApplyFilter(allSectionsList, filterItem.Key);
                    var newFilter = new ViewFilter { Code = filterItem.Key, Text = filterItem.Value, FilteredItems = filteredSectionsList };

                    displayFilters.Add(newFilter);
                }

                // The loop only takes the first filter. It is never null here, because each key
                // added one filter and there was at least one key.
                foreach (var filter in displayFilters)
                {
                    inFocusFilter = filter;
                    break;
                }

                ViewModel.SetDisplaySectionFilters(displayFilters);
                ViewModel.SetDisplaySections(inFocusFilter.FilteredItems);
            }
            else
            {
                ViewModel.SetDisplaySections(allSectionsList);
            }
        }

        /// <summary>
        /// Like PopulateSectionPickers, but each filter also keeps the section as Parent. The first
        /// filter is selected through SetSelectedDisplayPhotoSetFilter instead of setting items
        /// directly.
        /// </summary>
        private void PopulatePhotoSetPickers(ViewPhotoLogSection section)
        {
            var allPhotoSetsList = section.ViewPhotoSets;
            var photoSetFilterMenu = ViewPhotoSet.GetDistinctFilters(allPhotoSetsList);
          
            if (photoSetFilterMenu.Count() > 0)
            {
                ViewFilter inFocusFilter = null;
                var displayFilters = new List<ViewFilter>();

                foreach (var filterItem in photoSetFilterMenu)
                {
                    var filteredPhotoSetsList = ViewPhotoSet.ApplyFilter(allPhotoSetsList, filterItem.Key);
                    var newFilter = new ViewFilter { Parent = section, Code = filterItem.Key, Text = filterItem.Value, FilteredItems = filteredPhotoSetsList  };

                    displayFilters.Add(newFilter);
                }

                inFocusFilter = displayFilters.First();
                ViewModel.SetDisplayPhotoSetFilters(displayFilters);
                ViewModel.SetSelectedDisplayPhotoSetFilter(inFocusFilter);
            }
            else
            {
                // A section that yields no filter keys throws to the caller.
                throw new Exception();
            }

        }

        private void SetSelectedPhoto(ViewPhoto photo)
        {
            // Runs on the main thread because the selection and the CanExecute queries update
            // bound UI. Each command here re-reads CanExecute against the new selected photo.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.SelectedPhoto = photo;
                photo.IsSelected = true;
                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
                ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
                ViewModel.CompletePhotoCommand.ChangeCanExecute();
            });
        }

        private void InitializeControls()
        {
            // The flag makes a call that arrives while LoadControlStyles is running return at
            // once.
            if (_isInitializing) 
                return;

            _isInitializing = true;

            LoadControlStyles();

            _isInitializing = false;
        }

        private void StartLivePreview()
        {

            // The preview is built only once; StopLivePreview must null it before another one can
            // be made.
            if (_cameraPreview == null)
            {
                // Sizes are in device-independent units. For example, 1080x2340 px at density 3
                // gives 360x780; the height is clamped to the width, 360, and the width becomes
                // 360*4/3 = 480, so the preview is 480x360 (4:3).
                double cameraPreviewWidth = App.ScreenWidth / App.ScreenDensity;
                double cameraPreviewHeight = App.ScreenHeight / App.ScreenDensity;

                if (cameraPreviewHeight > cameraPreviewWidth)
                    cameraPreviewHeight = cameraPreviewWidth;
                cameraPreviewWidth = cameraPreviewHeight * 4 / 3;
               
                // The review image layout gets the same size as the preview.
                Resources[ResourceKeys.ReviewImageLayoutWidthRequest] = cameraPreviewWidth;
                Resources[ResourceKeys.ReviewImageLayoutHeightRequest] = cameraPreviewHeight;

                _cameraPreview = new LiveCamera2Preview
                {
                    WidthRequest = cameraPreviewWidth,  
                    HeightRequest = cameraPreviewHeight
                };

                cameraViewLayout.Children.Add(_cameraPreview);
                // One subscription per created preview, removed in StopLivePreview, so the
                // rotation handler only runs while _cameraPreview exists.
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            }
        }
     
        private void StopLivePreview()
        {
            if (_cameraPreview != null)
            {
                cameraViewLayout.Children.Remove(_cameraPreview);
                _cameraPreview = null;
                DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            }
        }

        private void SetImageRotation(Double degrees)
        {
            // The view model gets the whole-degree value; the image views and the preview get the
            // double.
            ViewModel.ImageRotation = (int)degrees;
            pendingImageView.ImageRotation = degrees;
            captureImageView.ImageRotation = degrees;
            // Requires a live preview. The handler that calls this method is only subscribed while
            // the preview exists.
            _cameraPreview.Rotation = degrees;
            if (degrees == 90 || degrees == 270)
            {
                // A 90 or 270 turn makes the 480x360 preview take a 360x480 footprint, and scaling
                // by 4/3 in both axes makes it 480x640.
                _cameraPreview.ScaleX = 4.0 / 3;
                _cameraPreview.ScaleY = 4.0 / 3;
            }
            else
            {
                _cameraPreview.ScaleX = 1;
                _cameraPreview.ScaleY = 1;
            }
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            App.RefreshScreenRotation(e.DisplayInfo);

            // The image rotation is (90 − display rotation) mod 360; for example, display 180
            // gives 90 − 180 = −90, which is 270.
            switch (e.DisplayInfo.Rotation)
            {
                case DisplayRotation.Rotation90:
                    SetImageRotation(0);
                    break;
                case DisplayRotation.Rotation270:
                    SetImageRotation(180);
                    break;

                case DisplayRotation.Rotation0:
                    SetImageRotation(90);
                    break;

                case DisplayRotation.Rotation180:
                    SetImageRotation(270);
                    break;
            }
        }

        private void SetReadyToCapture()
        {
            // The preview is added only when the view model is not already previewing;
            // StartLivePreview also guards against a second instance.
            if (!ViewModel.IsPreviewing)
            {
                StartLivePreview();
            }

            ViewModel.IsBusy = false;

            // Clears the pending state so a new capture can start; the pending image view is
            // emptied as well.
            ViewModel.IsCapturePending = false;
            ViewModel.CanSavePhoto = false;
            
            ViewModel.NewNote = "";
            pendingImageView.ImageSource = null;

            // CanExecute is re-read and the mode is changed on the main thread, after the flags
            // above are set.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.CompletePhotoCommand.ChangeCanExecute();
                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                ViewModel.CurrentMode = PageMode.Previewing;
            });
        }

        private async void ViewModel_ImageAvailable(ImageAvailableEventArgs result)
        {

            // Runs first so the capture timestamp, location and code are set before the file
            // moves.
            SetCapturePending();

            var f = new FileHelper();
            var sourcePathFile = result.FilePath;
            // The quarantine name holds the local time to the second, so two images in the same
            // second share one name.
            var captureFileName = string.Format("PendingCapture_{0:yyMMddHHmmss}.jpg", DateTime.Now);
            var destPathFile = f.GetLocalFilePath(captureFileName, "Photos", "Quarantine");

            // The older file of that name is deleted first, because File.Move throws when the
            // destination already exists.
            if (System.IO.File.Exists(destPathFile))
            {
                System.IO.File.Delete(destPathFile);
            }

            System.IO.File.Move(sourcePathFile, destPathFile);

            var captureCode = ViewModel.CaptureCode;
            var separatorIndex = captureCode.LastIndexOf('_', captureCode.Length - 1);
            separatorIndex = captureCode.LastIndexOf('_', separatorIndex - 1);
            var photoCode = captureCode.Substring(0, separatorIndex);

            var animeName = ViewModel.SelectedPhoto.InnerEntity.ReviewImageCaption;
            var animeSubtitle = ViewModel.NewNote;
            var animeImageFileName = destPathFile;

            var imageArgs = new ReviewAnimationParams<string, string, string>(animeName, animeSubtitle, animeImageFileName);
            // SavePendingCapture later moves the file from this path; DeletePendingCapture is
            // bound to the same pending state.
            ViewModel.PendingCaptureFilePath = destPathFile;

            Device.BeginInvokeOnMainThread(() =>
            {
                ResizeImageControls();
                ViewModel.CurrentMode = PageMode.Confirming;
                pendingImageView.ImageSource = ImageSource.FromFile(ViewModel.PendingCaptureFilePath);
            });
        }


        private void listPicker_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = sender as ListView;

            // Setting null and then the item again re-raises the selection change, so a tap on the
            // already-selected row still acts.
            if (listView.SelectedItem == e.Item)
            {
                listView.SelectedItem = null;
                listView.SelectedItem = e.Item;
            }
        }

        private void AdvancedCaptureButton_Clicked(object sender, EventArgs e)
        {
            AdvancedTakePicture();
        }

        private async void SetCapturePending()
        {
         
            // IsCapturePending is set before CaptureCommand re-reads CanExecute, so capturing
            // turns off while a capture is pending.
            ViewModel.CanSavePhoto = true;
            var selectedPhoto = ViewModel.SelectedPhoto;

            ViewModel.IsCapturePending = true;
            ViewModel.CaptureCommand.ChangeCanExecute();

            // The time, location, acceleration and compass reading are the last known values at
            // this moment, not values read from the image.
            ViewModel.CaptureTimestamp = DateTime.Now;
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;
            ViewModel.CaptureAcceleration = LastAcceleration;
            ViewModel.CaptureCompassData = Geolocator.LastCompassReading;
            // The code is photo code, two-digit capture count and UTC time as yyMMddHHmmss; for
            // example, code A7 with count 3 gives A7_03_ followed by the 12 time digits.
            ViewModel.CaptureCode = string.Format("{0}_{1:#00}_{2:yyMMddHHmmss}", selectedPhoto.Code, selectedPhoto.CaptureCount, ViewModel.CaptureTimestamp.ToUniversalTime());
            
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.PendingCaptureCaption = selectedPhoto.Caption;
                ViewModel.CurrentMode = PageMode.Confirming;
            });
        }

        private void SetDeviceFlashState(FlashState state)
        {
            // The flash setting goes to the platform ICamera service from DependencyService.
            DependencyService.Get<ICamera>().FlashState = state;
        }

        private async Task AdvancedTakePicture()
        {
        }


        private async void SavePendingCapture()
        {
            try
            {
                // Both flags stay set until the save reaches its end or the catch block.
                ViewModel.IsSaveInProgress = true;
                ViewModel.IsBusy = true;

                #region Save the image

                //save pending capture to workarea
                var f = new FileHelper();

                // The quarantined file moves into Workarea under the view model's capture file
                // name. The pending path is then cleared, so the capture is no longer pending.
                string imagePath = f.GetLocalFilePath(ViewModel.CaptureImageFileName, "Photos", "Workarea");
                File.Move(ViewModel.PendingCaptureFilePath, imagePath);
                ViewModel.PendingCaptureFilePath = "";
                
                #endregion

                #region save the metadata

                // For example, X.jpg.thumb.jpg gives the metadata path X.xml.
                string xmlFilePath = imagePath.Replace(".jpg.thumb.jpg", ".xml");
                var captureData = ViewModel.GetPendingCaptureMetadata(imagePath);
                SerializeHelper.WriteToXmlFile(captureData, xmlFilePath);

                ImageCache.CreateTile(imagePath);

                double roll = captureData.Roll;

                // Export rotation is chosen from the roll: 90 gives 180, −90 gives 0, 10 gives 90
                // and ±175 gives 270. A roll outside every band, such as 50 or 130, keeps 0.
                int exportRotate = 0;

                // APPLY AUTO ROTATION
                if (roll >= 70 && roll <= 110)
                {
                    exportRotate = 180;
                }
                else if (roll <= -70 && roll >= -110)
                {
                    exportRotate = 0;
                }
                else if (Math.Abs(roll) <= 30)
                {
                    exportRotate = 90;
                }
                else if (Math.Abs(roll) >= 160 && Math.Abs(roll) <= 200)
                {
                    exportRotate = 270;
                }

                #endregion

                // The photo entity is saved first so that it has an Id before the capture row
                // refers to it through PhotoId. The note is taken first, because the page clears it
                // for the next capture while this save runs.
                var note = ViewModel.NewNote;
                await App.Database.SaveAsync(ViewModel.SelectedPhoto.InnerEntity);

                // CaptureNumber uses the same CaptureCount as the capture code; ExportRotate comes
                // from the roll above.
                var newCapture = new PhotoCapture
                {
                    PhotoId = ViewModel.SelectedPhoto.InnerEntity.Id,
                    Code = ViewModel.CaptureCode,
                    Latitude = ViewModel.CaptureLocation.Latitude,
                    Longitude = ViewModel.CaptureLocation.Longitude,
                    CapturedDate = ViewModel.CaptureTimestamp,
                    FileName = ViewModel.CaptureImageFileName,
                    CaptureNumber = ViewModel.SelectedPhoto.CaptureCount,
                    Notes = note,
                    ExportRotate = exportRotate
                };

                newCapture.Photo = ViewModel.SelectedPhoto.InnerEntity;

                await App.Database.SaveAsync(newCapture);

                // Adds the capture to the in-memory log; the photo is then saved once more.
                ViewModel.ViewPhotoLog.AddCapture(newCapture);

                var selectedPhoto = ViewModel.SelectedPhoto;
                
                await App.Database.SaveAsync(selectedPhoto.InnerEntity);

                // A single photo that is not a series is completed after its first saved capture.
                if (!selectedPhoto.IsComplete && !selectedPhoto.IsSeries)
                {
                    CompleteSelectedPhoto();
                }

                // The XML and the image go to the outbox only after the rows are saved.
                TransferCache.MoveFileToOutbox(xmlFilePath);
                TransferCache.MoveFileToOutbox(imagePath);
                ViewModel.IsSaveInProgress = false;

                selectedPhoto.Invalidate();

                // The camera stays ready in advanced mode and for an incomplete series; otherwise
                // the page returns to browsing.
                if (ViewModel.IsAdvancedCameraMode || (selectedPhoto.IsSeries && !selectedPhoto.IsComplete))
                {
                    SetReadyToCapture();
                }
                else
                {
                    SetPageMode(PageMode.Browsing);
                }

                if (App.IsNetworkAvailable)
                {
                    // Resetting the flag lets the offline message show again the next time the
                    // network is lost.
                    _noNetworkMessageShown = false;

                    try
                    {
                        await TransferCache.StartUploadOutboxFilesAsync();
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("There was a problem uploading filen\nPhotos will be saved locally.\n", "Upload Error", "OK");
                    }

                    // Only this online path clears IsBusy here.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        ViewModel.IsBusy = false;
                    });
                }
                else
                {
                    // While offline, the message shows at most once until a save finds the network
                    // again.
                    if (!_noNetworkMessageShown)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _noNetworkMessageShown = true;
                            App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above resets both flags and shows the message and stack
                // trace; the alert is not awaited.
                ViewModel.IsSaveInProgress = false;
                ViewModel.IsBusy = false;
                DisplayAlert(string.Format("Message:{0}\nStack:{1}", ex.Message, ex.StackTrace), "Exception", "OK");
            }
        }

        private void ShowPhotoCaptureReview()
        {
            ResizeImageControls();

            // Review opens only for a photo that has captures; the first review capture, if any,
            // is shown.
            if (ViewModel.SelectedPhoto.ViewCaptures.Count() > 0)
            {
                ViewModel.RefreshReviewCaptures();
                var firstCapture = ViewModel.ReviewCaptures.FirstOrDefault();
                if (firstCapture != null)
                {
                    DoReviewCapture(firstCapture);
                }
                ViewModel.CurrentMode = PageMode.Reviewing;
            }
        }

        private void HidePhotoCaptureReview()
        {
            // Zoom is left before the selected capture is cleared.
            if (ViewModel.IsZooming)
            {
                DoExitZoomingMode();
            }

            SetSelectedCapture(null);
        }

        private void SetSelectedCapture(ViewPhotoCapture capture)
        {
            // A null capture, or one with no file name (as SaveZeroCapture writes), clears the
            // selection.
            if (capture == null || string.IsNullOrEmpty(capture.FileName))
            {
                ViewModel.SelectedCapture = null;
                return;
            }

            var filename =  capture.FileName;

            // For example, X.jpg becomes X.jpg.thumb.jpg. The transfer cache is checked for that
            // thumbnail name, and the image cache for the original name at low resolution.
            if (!filename.Contains(".thumb"))
            {
                filename = filename + ".thumb.jpg";
            }

            if (TransferCache.Exists(filename))
            {
                Device.BeginInvokeOnMainThread(() => ViewModel.SelectedCapture = capture);
            }
            else if (ImageCache.HasLocalCopy(capture.FileName, ImageCache.Resolution.LoRes))
            {
                Device.BeginInvokeOnMainThread(() => ViewModel.SelectedCapture = capture);
            }
            else
            {
                // With no local copy, the selection stays unchanged; the user is told, and a
                // high-priority low-resolution download starts without being awaited.
                Device.BeginInvokeOnMainThread(() => DisplayCaptureImageUnavailableMessage());
                Task.Run(async () => await ImageCache.RequestImageAsync(capture.FileName, ImageCache.Resolution.LoRes, ImageCache.Priority.High));
            }
        }

        private void DisplayCaptureImageUnavailableMessage()
        {
            DisplayAlert(AppResources.AlertFailedTitle, AppResources.LoadingText, AppResources.OKText);
        }

        private void PinchToZoom_Tapped(TappedEventArgs e)
        {
            // A tap exits zoom only when the content is at scale 1.
            if (_pinchToZoom.Content.Scale == 1)
            {
                DoExitZoomingMode();
            }
        }

        private void ToggleNotesDialog()
        {
            ViewModel.IsAddingNote = !ViewModel.IsAddingNote;
        }

        private void ShowNoteDialog(string message = null, string title = null, string subtitle = null)
        {
                // The dialog text is set before IsAddingNote opens it; any text left unset is
                // null.
                addNoteDialog.Title = title;
                addNoteDialog.Subtitle = subtitle;
                addNoteDialog.Message = message;
                ViewModel.IsAddingNote = true;
        }

        private async void SaveZeroCapture()
        {
            ViewModel.IsSaveInProgress = true;
            
            var selectedPhoto = ViewModel.SelectedPhoto;
            // The count is read before CompleteSelectedPhoto runs, and the code and capture row
            // use that value.
            var captureNumber = selectedPhoto.CaptureCount;
            
            if (!selectedPhoto.IsComplete)
            {
                CompleteSelectedPhoto();
            }
            
            ViewModel.CaptureTimestamp = DateTime.Now;
            ViewModel.CaptureCode = string.Format("{0}_{1:#00}_{2:yyMMddHHmmss}", selectedPhoto.Code, captureNumber, ViewModel.CaptureTimestamp.ToUniversalTime());
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;
            
            var f = new FileHelper();
            string xmlFilePath = f.GetLocalFilePath(ViewModel.CaptureMetadataFileName, "Photos", "Workarea");
            
            // The metadata marks an ExceptionCapture with the note and the last known location,
            // and no image is written.
            SerializeHelper.WriteToXmlFile(new CaptureMetadata
            {
                EventType = CaptureEventType.ExceptionCapture,
                EventTimestamp = ViewModel.CaptureTimestamp,
                EventUtcTimestamp = ViewModel.CaptureTimestamp.ToUniversalTime(),
                Notes = ViewModel.NewNote,
                Longitude = ViewModel.CaptureLocation.Longitude,
                Latitude = ViewModel.CaptureLocation.Latitude
            }, xmlFilePath);
            
            await App.Database.SaveAsync(selectedPhoto.InnerEntity);
            
            // The row has an empty FileName, which SetSelectedCapture treats as no image.
            var newCapture = new PhotoCapture
            {
                PhotoId = selectedPhoto.InnerEntity.Id,
                Code = ViewModel.CaptureCode,
                Latitude = ViewModel.CaptureLocation.Latitude,
                Longitude = ViewModel.CaptureLocation.Longitude,
                CapturedDate = ViewModel.CaptureTimestamp,
                FileName = "",
                CaptureNumber = captureNumber,
                Notes = ViewModel.NewNote
            };
            
            await App.Database.SaveAsync(newCapture);
            
            ViewModel.IsSaveInProgress = false;
            SetReadyToCapture();
            
            // Only the XML is queued; the upload follows the same online and offline handling as
            // SavePendingCapture.
            TransferCache.MoveFileToOutbox(xmlFilePath);

            if (App.IsNetworkAvailable)
            {
                _noNetworkMessageShown = false;

                try
                {
                    await TransferCache.StartUploadOutboxFilesAsync();
                }
                catch (Exception)
                {
                    await DisplayAlert("There was a problem uploading files.\n\nPhotos will be saved locally.\n", "Upload Error", "OK");
                }
            }
            else
            {
                if (!_noNetworkMessageShown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _noNetworkMessageShown = true;
                        App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    });
                }
            }
        }

        private async void SaveNewCaptureNote()
        {
            ViewModel.IsSaveInProgress = true;
            
            var selectedCapture = ViewModel.SelectedCapture;

            ViewModel.CaptureTimestamp = DateTime.Now;
            // The amendment reuses the selected capture's code, so the note is tied to that
            // capture.
            ViewModel.CaptureCode = selectedCapture.Code;
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;

            var f = new FileHelper();
            // Note amendments are written to Workarea and sent directly to the server. Only a note
            // that can't be sent is queued through the outbox.
            string xmlFilePath = f.GetLocalFilePath(ViewModel.AmendCaptureMetadataFileName, "Photos", "Workarea");

            SerializeHelper.WriteToXmlFile(new CaptureMetadata
            {
                EventType = CaptureEventType.NoteAdded,
                EventTimestamp = ViewModel.CaptureTimestamp,
                EventUtcTimestamp = ViewModel.CaptureTimestamp.ToUniversalTime(),
                Notes = ViewModel.NewNote,
                Longitude = ViewModel.CaptureLocation.Longitude,
                Latitude = ViewModel.CaptureLocation.Latitude
            }, xmlFilePath);

            ViewModel.IsSaveInProgress = false;

            if (App.IsNetworkAvailable)
            {
                _noNetworkMessageShown = false;

                try
                {
                    var provider = new CmdCentralWSClient();
                    // A note the site does not take goes to the outbox for the next upload, and
                    // the user is told.
                    if (await provider.PostCaptureUpdateAsync(selectedCapture.Code, ViewModel.NewNote, PhotoCaptureStatus.NoteAdded) == null)
                    {
                        // A null reply is turned into an exception so the catch block queues the
                        // file, as it does for a failed call.
                        throw new InvalidOperationException("The note was not taken.");
                    }
                }
                catch (Exception)
                {
                    TransferCache.MoveFileToOutbox(xmlFilePath);
                    await DisplayAlert("Upload Error", "There was a problem uploading the note.\n\nIt will be sent with the next upload.\n", "OK");
                }
            }
            else
            {
                // While offline, the note is always queued; the message still shows at most once.
                TransferCache.MoveFileToOutbox(xmlFilePath);
                if (!_noNetworkMessageShown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _noNetworkMessageShown = true;
                        App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    });
                }
            }
        }

        #region command forwarding methods

        private void SetupCommands()
        {
            // Nothing is bound when ViewModel is null. CanSaveCapture gates delete, save and
            // add-note; CanCapture gates both capture commands.
            if (ViewModel != null)
            {
                ViewModel.DeletePendingCaptureCommand = new Command(DoDeletePendingCapture, CanSaveCapture);
                ViewModel.SavePendingCaptureCommand = new Command(DoSavePendingCapture, CanSaveCapture);
                ViewModel.AdvancedCaptureCommand = new Command(DoAdvancedCapture, CanCapture);
                ViewModel.CaptureCommand = new Command(DoCapture, CanCapture);
                ViewModel.ToggleFlashStateCommand = new Command(DoToggleFlashState);
                ViewModel.CompletePhotoCommand = new Command<string>(DoCompletePhoto, CanCompletePhoto);
                ViewModel.ReviewCapturesCommand = new Command(DoReviewCaptures, CanReviewCaptures);
                ViewModel.ReviewNextCaptureCommand = new Command(DoReviewNextCapture, CanReviewNextCapture);
                ViewModel.ReviewPrevCaptureCommand = new Command(DoReviewPrevCapture, CanReviewPrevCapture);
                ViewModel.ImageTapCommand = new Command<string>(DoImageTap);
                ViewModel.EnterZoomingModeCommand = new Command(DoEnterZoomingMode);
                ViewModel.AddNoteCommand = new Command(DoAddNote, CanSaveCapture);
                ViewModel.CancelNoteCommand = new Command(DoCancelNote);
                ViewModel.SaveNoteCommand = new Command(DoSaveNote);
                ViewModel.SelectPhotoCommand = new Command<string>(DoSelectPhoto);
                ViewModel.TogglePickersCommand = new Command(DoTogglePickers);
                ViewModel.ShowPickersCommand = new Command<string>(DoShowPickers);
                ViewModel.HidePickersCommand = new Command(DoHidePickers);
                ViewModel.ToggleAllSectionsCommand = new Command(DoToggleAllSections);
                ViewModel.AllFilterTapCommand = new Command(DoAllFilterTap);
                ViewModel.SelectAllFilterCommand = new Command<string>(DoSelectAllFilter);
                ViewModel.HideFilterPopupMenuCommand = new Command(DoHideFilterPopupMenu);
                ViewModel.ToggleTilesTypeCommand = new Command(DoToggleTilesType);
                ViewModel.ToggleSectionCommand = new Command<string>(DoToggleSection);
                ViewModel.TileTapCommand = new Command<string>(DoTileTap);
                ViewModel.SectionTapCommand = new Command<string>(DoSectionTap);
                ViewModel.FilterTapCommand = new Command<string>(DoFilterTap);
                ViewModel.SelectSectionFilterCommand = new Command<string>(DoSelectSectionFilter);
                ViewModel.RetakePhotoCommand = new Command(DoRetakePhoto);
                ViewModel.ToggleCameraModeCommand = new Command(DoToggleCameraMode);
                ViewModel.CloseCommand = new Command(DoClose);
                ViewModel.ShowSettingsCommand = new Command(DoShowSettings);
                // The photo log gets the same command instance as SelectAllFilterCommand.
                ViewModel.ViewPhotoLog.FilterTapCommand = ViewModel.SelectAllFilterCommand;
                ViewModel.IncreaseTileSizeCommand = new Command(DoIncreaseTileSize);
                ViewModel.DecreaseTileSizeCommand = new Command(DoDecreaseTileSize);
            }
        }

        private void DoDecreaseTileSize()
        {
            // Smaller tiles mean a span one higher, and larger tiles a span one lower; no bound is
            // checked here.
            SetTilesSpan(ViewModel.BrowseTilesSpan + 1);
        }

        private void DoIncreaseTileSize()
        {
            SetTilesSpan(ViewModel.BrowseTilesSpan - 1);
        }

        #endregion

    }
}
