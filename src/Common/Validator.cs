/*
 * Checks whether the selection in the main view model allows one of three transfers: mobile device
 * to PC, PC library to mobile device, or one mobile device to another. Each method stops at its
 * first failed condition, shows a warning through the application with a caption for that
 * direction, and returns false. A caller therefore only needs to test the result. When a method
 * reaches its end, both of its flags are already true, so it returns true.
 */
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.ViewModel;
using System.Linq;
using System.Windows;

namespace DrateVan.PhonTunes.Common
{
    public class Validator
    {
        #region Transfer Express Related Validation

        /// <summary>
        /// The source is the selected mobile device's library. It must exist and have at least one
        /// selected track, either in LibraryData.SelectedMusicId or in any playlist's
        /// SelectedMusicIdList. The target is DeviceViewModel.SelectedLibrary, which must exist and
        /// be loading neither playlists nor music. The source is checked first, so when both are
        /// invalid only the source warning is shown.
        /// </summary>
        public static bool ValidateTransferToPCRequest(MainViewModel viewModel)
        {
            bool musicValid = false;
            bool dataLoaded = false;
            if (viewModel.CurrentSelectedMobileDevice != null)
            {
                PhonTunesLibraryViewModel sourceDevice = viewModel.CurrentSelectedMobileDevice.SelectedLibrary;
                // The null test short-circuits before LibraryData is read. Any stops at the first
                // playlist with a selection, and an empty playlist collection yields false.
                if (sourceDevice != null &&
                    (sourceDevice.LibraryData.SelectedMusicId.Count > 0 ||
                     sourceDevice.PlaylistsViewModel.Any(p => p.SelectedMusicIdList.Count > 0)))
                {
                    musicValid = true;
                }
                else
                {
                    ((App)Application.Current).NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Source"), MessageType.Warning,
                                App.GetResourceForKey("Title_To_PC"));
                    return false;
                }
            }
            else
            {
                ((App)Application.Current).NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Source"), MessageType.Warning,
                                App.GetResourceForKey("Title_To_PC"));
                // A missing mobile device gets the same source warning as an empty selection.
                return false;
            }

            if (viewModel.DeviceViewModel.SelectedLibrary != null)
            {
                // While either load is still running, the request is refused with the refreshing
                // warning rather than the target warning.
                if (!viewModel.DeviceViewModel.SelectedLibrary.LoadingPlaylists &&
                    !viewModel.DeviceViewModel.SelectedLibrary.LoadingMusic)
                {
                    dataLoaded = true;
                }
                else
                {
                    ((App)Application.Current).
                    NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Refreshing"),
                                               MessageType.Warning, App.GetResourceForKey("Title_To_PC"));
                    return false;
                }
            }
            else
            {
                ((App)Application.Current).NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Target"),
                                                      MessageType.Warning, App.GetResourceForKey("Title_To_PC"));
                return false;
            }
            return dataLoaded && (musicValid);
        }

        /// <summary>
        /// This is the reverse direction: DeviceViewModel.SelectedLibrary is the source and the
        /// selected mobile device's library is the target. The source selection is only recorded
        /// here, and its warning waits until all device checks pass. As a result, a missing or
        /// unprepared device is reported in preference to an empty selection.
        /// </summary>
        public static bool ValidateTransferToDeviceRequest(MainViewModel viewModel)
        {
            bool musicValid = false;
            bool dataLoaded = false;
            PhonTunesLibraryViewModel sourceDevice = viewModel.DeviceViewModel.SelectedLibrary;
            // A null source library leaves musicValid false instead of returning, so the target is
            // still validated first.
            if (sourceDevice != null)
            {
                if (sourceDevice.LibraryData.SelectedMusicId.Count > 0 ||
                    sourceDevice.PlaylistsViewModel.Any(p => p.SelectedMusicIdList.Count > 0))
                {
                    musicValid = true;
                }
            }

            // With no mobile device selected, there is no target library to transfer to.
            if (viewModel.CurrentSelectedMobileDevice != null)
            {
                // A device that is not yet prepared gets the refreshing warning before its library
                // is even looked at.
                if (viewModel.CurrentSelectedMobileDevice.IsDevicePrepared)
                {
                    if (viewModel.CurrentSelectedMobileDevice.SelectedLibrary != null)
                    {
                        dataLoaded = true;
                    }
                    else
                    {
                        ((App)Application.Current).
                        NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Target"),
                                                   MessageType.Warning, App.GetResourceForKey("Title_To_Device"));
                        return false;
                    }
                }
                else
                {
                    ((App)Application.Current).
                    NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Refreshing"),
                                               MessageType.Warning, App.GetResourceForKey("Title_To_Device"));
                    return false;
                }
            }
            else
            {
                ((App)Application.Current).
                NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Target"),
                                           MessageType.Warning, App.GetResourceForKey("Title_To_Device"));
                return false;
            }

            // This is reached only when the target checks passed, so an empty or missing source is
            // the one remaining reason to refuse.
            if (!musicValid)
            {
                ((App)Application.Current).
                    NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Source"),
                                               MessageType.Warning, App.GetResourceForKey("Title_To_Device"));
                return false;
            }

            return dataLoaded && (musicValid);
        }

        /// <summary>
        /// The source is the selected mobile device's library with at least one selected track. The
        /// target can be any other connected device that is prepared. A missing device, a missing
        /// library and an empty selection all produce the same source warning.
        /// </summary>
        public static bool ValidateTransferBetweenDeviceRequest(MainViewModel viewModel)
        {
            bool musicValid = false;
            bool dataLoaded = false;
            if (viewModel.CurrentSelectedMobileDevice != null && viewModel.CurrentSelectedMobileDevice.SelectedLibrary != null)
            {
                PhonTunesLibraryViewModel sourceDevice = viewModel.CurrentSelectedMobileDevice.SelectedLibrary;
                if (sourceDevice.LibraryData.SelectedMusicId.Count > 0 ||
                    sourceDevice.PlaylistsViewModel.Any(p => p.SelectedMusicIdList.Count > 0))
                {
                    musicValid = true;
                }
            }

            if (!musicValid)
            {
                ((App)Application.Current).
                    NotifyUserWithErrorMessage(App.GetResourceForKey("Error_Invalid_Transfer_Source"),
                                               MessageType.Warning, App.GetResourceForKey("Title_To_Other_Device"));
                return false;
            }

            // Removes every device equal to the selected one and leaves the candidate targets.
            // Except also drops duplicates, and Count and Any each re-evaluate the query. Example:
            // with devices A, B and C and B selected, A and C remain, and validation passes if
            // either of them is prepared.
            var availableTargetDevices = viewModel.MobileDevices.Except(viewModel.MobileDevices.Where(d => d.Equals(viewModel.CurrentSelectedMobileDevice)));
            // An empty result means only the selected device is connected, which leads to the
            // connect-another-device warning.
            if (availableTargetDevices != null && availableTargetDevices.Count() > 0)
            {
                if (availableTargetDevices.Any(d => d.IsDevicePrepared))
                {
                    dataLoaded = true;
                }
                else
                {
                    ((App)Application.Current).
                    NotifyUserWithErrorMessage("Please wait until target device is prepared.",
                                               "No target device available",
                                               MessageType.Warning, App.GetResourceForKey("Title_To_Other_Device"));
                    return false;
                }
            }
            else
            {
                ((App)Application.Current).
                    NotifyUserWithErrorMessage("Please connect another device.",
                                               "No target device available",
                                               MessageType.Warning, App.GetResourceForKey("Title_To_Other_Device"));
                return false;
            }

            return dataLoaded && (musicValid);
        }
        #endregion Transfer Express Related Validation
    }
}
