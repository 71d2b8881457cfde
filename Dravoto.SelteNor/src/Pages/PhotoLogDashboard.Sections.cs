/*
 * Runs section browsing on the dashboard: it expands and collapses section controls, switches
 * between photo and capture tiles, applies display filters to one section or to all of them, and
 * turns tile taps into selection and page-mode changes. The Do* handlers change the view model and
 * the section objects directly. ViewModel.ExpandedSections records which sections are open, and
 * accordion mode keeps it to a single section. Several steps, such as the refresh after a section
 * expands and the picker selection after a photo is chosen, are queued through timers or
 * Device.BeginInvokeOnMainThread, so they finish after the method that starts them returns.
 * SetPageMode clears the busy flag on every call, ending busy states that its callers raised.
 */
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using MagicGradients;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Dravoto.SelteNor.ViewModels.PhotoLogDashboardViewModel;

namespace Dravoto.SelteNor.Pages
{
    public partial class PhotoLogDashboard : BasePage
    {
        /// <summary>
        /// Despite its name, this method only changes visibility: it sets sectionPickerGrid for
        /// sectionPicker and photoSetFilterPickerGrid for photoSetFilterPicker, and does nothing
        /// for the other two pickers.
        /// </summary>
        private void RefreshPickerWidth(CollectionView picker)
        {
            var count = 1;
            if (picker.ItemsSource != null)
            {
                // ItemsSource is typed only as IEnumerable, so the count is read by reflection.
                // The source must have a public Count property, otherwise GetProperty returns null
                // and the call throws. A null source counts as 1.
                count = (int)picker.ItemsSource.GetType().GetProperty("Count").GetValue(picker.ItemsSource);
            }

            bool hideGrid = false;

            if (picker != sectionFilterPicker)
            {
                if (picker == sectionPicker)
                {
                    // The grid can be hidden only when there is exactly one item. An empty source
                    // (count 0) or several items leave it visible.
                    if (count == 1)
                    {
                        var option = ViewModel.SelectedDisplaySectionFilter.FirstOrDefault();
                        if (option != null)
                        {
                            IListViewItem value = ViewModel.SelectedDisplaySection.FirstOrDefault();
                            // With a single option the grid is hidden when no section is selected,
                            // or its text is empty or equals the selected filter text.
                            hideGrid = (string.IsNullOrEmpty(value?.Text) || option.Text == value.Text);
                        }
                    }
                    sectionPickerGrid.IsVisible = !hideGrid;
                }
                else if (picker == photoSetFilterPicker)
                {
                    if (count == 1)
                    {
                        var photoSetFilter = ViewModel.SelectedDisplayPhotoSetFilter.FirstOrDefault();
                        if (photoSetFilter != null)
                        {
                            // With a single photo-set filter, the grid is hidden only when that
                            // filter's text is null or empty. If there is no filter at all, the
                            // grid stays visible.
                            hideGrid = string.IsNullOrEmpty(photoSetFilter.Text);
                        }
                    }
                    photoSetFilterPickerGrid.IsVisible = !hideGrid;

                }
            }
        }

        /// <summary>
        /// Call this after the pickers are repopulated so the grids' visibility matches the new
        /// item counts. SelectPhoto calls it directly after PopulatePhotoSetPickers.
        /// </summary>
        private void RefreshPickerWidths()
        {
            RefreshPickerWidth(sectionFilterPicker);
            RefreshPickerWidth(sectionPicker);
            RefreshPickerWidth(photoSetFilterPicker);
            RefreshPickerWidth(photoSetPicker);
        }

        /// <summary>
        /// The mode-change steps run only when the mode actually changes. When it changes to
        /// Browsing, zooming is ended before CurrentMode is updated. Toolbars are set up only when
        /// entering Reviewing, and the photo set pickers panel is collapsed on every change.
        /// </summary>
        private void SetPageMode(PageMode mode)
        {
            if (ViewModel.CurrentMode != mode)
            {
                if (mode == PageMode.Browsing && ViewModel.IsZooming)
                {
                    DoExitZoomingMode();
                }
                ViewModel.CurrentMode = mode;

                if (mode == PageMode.Reviewing)
                {
                    SetupToolbars();
                }

                CollapsePhotoSetPickersPanel(true);

                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
            }
            // This line sits outside the change check, so every call ends the busy state, even
            // when the mode is unchanged. DoTileTap relies on it after setting IsBusy.
            ViewModel.IsBusy = false;
        }

        private void DoToggleAllSections()
        {
            // The flipped flag chooses the branch. ExpandAllSections and CollapseAllSections then
            // write the same value back.
            ViewModel.IsAllExpanded = !ViewModel.IsAllExpanded;
            ViewModel.IsBusy = true;
            if (ViewModel.IsAllExpanded)
            {
                ExpandAllSections();
            }
            else
            {
                CollapseAllSections();
            }
            ViewModel.IsBusy = false;
        }

        /// <summary>
        /// In accordion mode, each ExpandSection call closes the previously expanded section. After
        /// the loop only the last section is still open, yet IsAllExpanded is still set to true.
        /// </summary>
        private void ExpandAllSections()
        {
            ViewModel.IsBusy = true;
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                ExpandSection(section);
            }
            ViewModel.IsBusy = false;
            ViewModel.IsAllExpanded = true;
        }

        /// <summary>
        /// CollapseSection skips sections that are already collapsed, so calling this repeatedly
        /// changes nothing further.
        /// </summary>
        private void CollapseAllSections()
        {
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                CollapseSection(section);
            }
            ViewModel.IsAllExpanded = false;
        }

        private void ExpandFirstSection()
        {
            // Only the first browser control is checked. If its BindingContext is not a
            // ViewPhotoLogSection, or the section is already open, nothing happens.
            if (ViewModel.SectionBrowsers.Count() > 0)
            {
                var section = ViewModel.SectionBrowsers[0].BindingContext as ViewPhotoLogSection;
                if (section != null && !section.IsExpanded)
                {
                    ExpandSection(section);
                }
            }
        }

        /// <summary>
        /// Polls every 20 ms until App.IsJobReady is set, keeping the page busy while waiting;
        /// returning true repeats the timer and returning false stops it after the single build
        /// pass, which ends the busy state.
        /// </summary>
        private void AddAllSectionControls()
        {
            var isWaiting = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                if (!App.IsJobReady)
                {
                    isWaiting = true;
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewModel.IsBusy = true;
                        });
                    return true;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Controls are re-added only when they have no parent, so a control still
                    // attached elsewhere is skipped instead of being added twice.
                    browseTilesLayout.Children.Clear();
                    foreach (var control in ViewModel.SectionBrowsers)
                    {
                        // Commands are reassigned on every pass so that controls, sections, photos
                        // and captures created since the last build also get the current handlers.
                        control.ToggleSectionCommand = ViewModel.ToggleSectionCommand;
                        control.SelectFilterCommand = ViewModel.SelectSectionFilterCommand;
                        if (control.Parent == null)
                        {
                            browseTilesLayout.Children.Add(control);
                        }
                    }
                    foreach (var section in ViewModel.AllPhotoLogSections)
                    {
                        section.ImageTapCommand = ViewModel.ImageTapCommand;
                        section.FilterTapCommand = ViewModel.FilterTapCommand;
                    }

                    foreach (var photo in ViewModel.AllPhotos)
                    {
                        photo.TileTapCommand = ViewModel.TileTapCommand;
                    }

                    foreach (var capture in ViewModel.AllPhotoCaptures)
                    {
                        capture.TileTapCommand = ViewModel.TileTapCommand;
                    }

                    // A span of 1 or less leaves the tile layout as it was built.
                    if (ViewModel.BrowseTilesSpan > 1)
                    {
                        SetTilesSpan(ViewModel.BrowseTilesSpan);
                    }
                    // The busy flag raised while waiting for the job ends with the build pass.
                    if (isWaiting)
                    {
                        ViewModel.IsBusy = false;
                    }
                });
                return false;
            });
        }


        private void DoAllFilterTap()
        {
            ViewModel.PopupMenuIsVisible = true;
        }

        /// <summary>
        /// Closes the all-sections popup and every section's popup, and also clears SelectedSection
        /// and IsFilteringAll. After this, a section filter tap has no selected section to work on
        /// until DoSelectSectionFilter sets one again.
        /// </summary>
        private void DoHideFilterPopupMenu()
        {
            ViewModel.PopupMenuIsVisible = false;
            foreach (var control in ViewModel.SectionBrowsers)
            {
                control.PopupIsVisible = false;
            }

            ViewModel.SelectedSection = null;
            ViewModel.IsFilteringAll = false;
        }

        private void DoToggleTilesType()
        {
            // Only Photo and Capture are swapped. Any other value is left as it is, but it is
            // still copied to every section, and every section is invalidated so its tiles are
            // redrawn.
            switch (ViewModel.CurrentBrowseMode)
            {
                case BrowseMode.Photo:
                    ViewModel.CurrentBrowseMode = BrowseMode.Capture;
                    break;
                case BrowseMode.Capture:
                    ViewModel.CurrentBrowseMode = BrowseMode.Photo;
                    break;
            }
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                section.CurrentBrowseMode = ViewModel.CurrentBrowseMode;
                section.Invalidate();
            }
        }
        /// <summary>
        /// Adds the section to ExpandedSections once. In accordion mode it first collapses every
        /// open section, which can include this one before it is reopened. The refresh is deferred
        /// through a one-shot 10 ms timer (returning false stops it) and runs only if some browser
        /// control is bound to this section.
        /// </summary>
        private void ExpandSection(ViewPhotoLogSection section)
        {
            if (section != null)
            {
                if (ViewModel.IsAccordianMode)
                {
                    foreach (var expandedSection in ViewModel.ExpandedSections)
                    {
                        expandedSection.IsExpanded = false;
                    }
                    ViewModel.ExpandedSections.Clear();
                }
                if (!ViewModel.ExpandedSections.Contains(section))
                {
                    ViewModel.ExpandedSections.Add(section);
                }
                section.IsExpanded = true;

                Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                {
                    if (ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section) != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // IsPopulated changes only from false to true. It is never reset here,
                            // so a section that has been populated stays marked as populated.
                            if (!section.IsPopulated)
                            {
                                section.IsPopulated = true;
                            }
                            ViewModel.RefreshBrowsePhotos();
                            ViewModel.RefreshReviewCaptures();
                            ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                        });
                    }
                    return false;
                });
            }
        }

        private void CollapseSection(ViewPhotoLogSection section)
        {
            if (section != null)
            {
                // The section is removed from ExpandedSections only when IsExpanded is true. A
                // section that is collapsed but still listed stays in the list.
                if (section.IsExpanded)
                {
                    section.IsExpanded = false;
                    if (ViewModel.ExpandedSections.Contains(section))
                    {
                        ViewModel.ExpandedSections.Remove(section);
                    }
                }
            }
        }

        private void DoToggleSection(string code)
        {
            // Find returns the first section whose code matches. An unknown code gives null, and
            // the tap is ignored.
            var section = ViewModel.AllPhotoLogSections.Find(e => e.Code == code);
            if (section != null)
            {
                if (section.IsExpanded)
                {
                    CollapseSection(section);
                }
                else
                {
                    ExpandSection(section);
                }
            }
        }

        private void DoSelectPhoto(string code)
        {
            var photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            SetSelectedPhoto(photo);
            // These four commands depend on the selection, so their can-execute state is
            // re-evaluated after the selection changes.
            ViewModel.CompletePhotoCommand.ChangeCanExecute();
            ViewModel.ReviewCapturesCommand.ChangeCanExecute();
            ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
            ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
        }

        private void DoTileTap(string code)
        {
            ViewPhotoCapture capture = null;
            // The code is looked up among photos first and treated as a capture code only if no
            // photo matches. For example, for a photo with three captures, LastOrDefault picks the
            // third capture to review.
            var photo = App.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            if (photo != null)
            {
                SelectPhoto(photo);
                if (photo.CaptureCount == 0)
                {
                    // A photo with no captures goes to the camera preview. In that case capture
                    // stays null, so the review block below is skipped.
                    SetPageMode(PageMode.Previewing);
                }
                else
                {
                    capture = photo.ViewCaptures.LastOrDefault();
                }
            }
            else
            {
                capture = App.ViewPhotoLog.AllPhotoCaptures.Find(e => e.Code == code);
            }

            if (capture != null)
            {
                // SetPageMode already clears IsBusy, so the busy state ends there, before the line
                // after it runs.
                ViewModel.IsBusy = true;
                ViewModel.RefreshReviewCaptures();
                SelectCapture(capture);
                SetPageMode(PageMode.Reviewing);
                ViewModel.IsBusy = false;
            }
        }

        private void DoRetakePhoto()
        {
            // SelectedPhoto must not be null. The photo is looked up again by its code in
            // App.ViewPhotoLog before it is selected.
            var photoCode = ViewModel.SelectedPhoto.Code;
            var photo = App.ViewPhotoLog.AllPhotos.Find(e => e.Code == photoCode);
            if (photo != null)
            {
                SelectPhoto(photo);
                SetPageMode(PageMode.Previewing);
            }
        }

        private void SelectCapture(ViewPhotoCapture capture)
        {
            // capture must not be null and must have a Photo. SelectPhoto queues its own write of
            // SelectedPhoto, so the value is set here immediately and may be set again when the
            // queued action runs.
            ViewModel.SelectedCapture = capture;
            SelectPhoto(capture.Photo);
            ViewModel.SelectedPhoto = capture.Photo;
            ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
            ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
        }

        private void SelectPhoto(ViewPhoto photo)
        {
            // The flag covers only the synchronous picker repopulation. The queued picker
            // selection and view model updates may run after it has already been reset to false.
            // For a null photo, only the flag is toggled.
            _selectionInProgress = true;
            if (photo != null)
            {
                PopulatePhotoSetPickers(photo.PhotoLogSection);
                RefreshPickerWidths();
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetPickerSelections(photo);
                    ViewModel.SetDisplayPhotos(photo.PhotoSet);
                    ViewModel.SelectedPhoto = photo;
                    ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                    ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
                    ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
                    ViewModel.CompletePhotoCommand.ChangeCanExecute();

                });
            }
            _selectionInProgress = false;
        }


        private void DoSectionTap(string code)
        {
        }

        private void DoSelectAllFilter(string code)
        {
            // Closing the popup and raising the busy state are queued to the main thread. The
            // filter itself is applied straight away, and an unknown code gives a null filter,
            // which ApplyDisplayFilter ignores while the busy state is still cleared afterwards.
            Device.BeginInvokeOnMainThread(() => 
            {
                ViewModel.PopupMenuIsVisible = false;
                ViewModel.IsBusy = true;
            });
            var filter = ViewModel.ViewPhotoLog.AllDisplayFilters.FirstOrDefault(e => e.Code == code);
            ApplyDisplayFilter(filter, true);
            Device.BeginInvokeOnMainThread(() => 
            {
                ViewModel.IsBusy = false;
            });
        }

        private void DoFilterTap(string code)
        {
            // The selected section and IsFilteringAll are read before DoHideFilterPopupMenu resets
            // them. If the order were reversed, SelectedSection would be null here.
            var filter = ViewModel.SelectedSection.AllDisplayFilters.FirstOrDefault(e => e.Code == code);
            ApplyDisplayFilter(filter, ViewModel.IsFilteringAll);
            DoHideFilterPopupMenu();
        }
        /// <summary>
        /// Opens the popup on the browser control bound to the section and records that section as
        /// SelectedSection, which DoFilterTap later reads. If no section or control matches,
        /// nothing changes.
        /// </summary>
        private void DoSelectSectionFilter(string code)
        {
            var section = ViewModel.AllPhotoLogSections.FirstOrDefault(e => e.Code == code);
            if (section != null)
            {
                var control = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                if (control != null)
                {
                    control.PopupIsVisible = true;
                    ViewModel.SelectedSection = section;
                }
            }
        }

        /// <summary>
        /// A null filter does nothing. With allSections, each section takes the filter: All and
        /// None always keep it visible, while other filters keep it visible only if
        /// FilteredPhotoCount is nonzero. Otherwise, only SelectedSection is filtered, its photos
        /// are refreshed, and it is opened if it was collapsed.
        /// </summary>
        private void ApplyDisplayFilter(ViewFilter filter, bool allSections = false)
        {
            if (filter != null)
            {
                if (allSections)
                {
                    foreach (var section in ViewModel.AllPhotoLogSections)
                    {
                        section.DisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                        if (section.DisplayPhotoFilter == PhotoFilter.All || section.DisplayPhotoFilter == PhotoFilter.None)
                        {
                            section.IsFilteredIn = true;
                        }
                        else
                        {
                            section.IsFilteredIn = section.FilteredPhotoCount != 0;
                        }
                        var control = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                        if (control != null)
                        {
                            if (!section.IsFilteredIn)
                            {
                                // A height of 0 hides a section that no longer matches. For
                                // example, a section with zero photos passing the filter shrinks
                                // to nothing.
                                control.HeightRequest = 0;
                            }
                            else
                            {
                                // -1 returns the control to automatic sizing, so a section that
                                // matches again reappears at its natural height.
                                control.HeightRequest = -1;
                            }
                        }
                    }
                    ViewModel.AllDisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                }
                else
                {
                    var section = ViewModel.SelectedSection;
                    if (section != null)
                    {
                        section.DisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                        ViewModel.RefreshBrowsePhotos();
                        if (!section.IsExpanded)
                        {
                            ExpandSection(section);
                        }
                    }
                }
            }
        }

        private void DoToggleCameraMode()
        {
            // Any state other than basic switches to Basic, so the camera alternates between the
            // two modes.
            if (ViewModel.IsBasicCameraMode)
            {
                ViewModel.CurrentCameraMode = PhotoLogDashboardViewModel.CameraMode.Advanced;
            }
            else
            {
                ViewModel.CurrentCameraMode = PhotoLogDashboardViewModel.CameraMode.Basic;
            }
        }
    }
}
