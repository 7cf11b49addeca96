/*
 * Lets the user view and edit a test's GPS coordinate in three formats: decimal degrees (DD),
 * degrees with decimal minutes (DMM) and degrees-minutes-seconds (DMS). It shows the point in a
 * WebView2-hosted map page, or in a fallback image when the map cannot be used. The constructor
 * reads and normalizes the coordinate, and Loaded either starts the map or fills the text boxes
 * directly. Loaded then starts a one-shot 5-second timer that re-arms itself after each
 * connectivity check. Every text edit goes through txtTextChanged to the ConvertFrom method for
 * FormatInUse, which detaches the TextChanged handlers while it rewrites the other two formats,
 * updates RawLat/RawLong and redraws the marker. Messages from the page carry a PNG capture
 * (saved, then labelled into map.png), the chosen map type, or the marker's pixel position, and
 * validity is broadcast through the MvvmLight Messenger.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Helpers;


namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for GPSControl.xaml
    /// </summary>
    public partial class GPSControl : UserControl
    {
        /// <summary>
        /// Latitude as an invariant-culture decimal string, or "" when missing or rejected; the
        /// conversions, RefreshMap, WriteImage and SetImage all read this shared value, so it must
        /// hold a plain number such as -33.86750000 or be empty.
        /// </summary>
        public string RawLat { get; private set; }
        public string RawLong { get; private set; }
        /// <summary>
        /// One of "DD", "DMM" or "DMS". txtTextChanged uses it to choose which panel's text boxes
        /// are the source for the conversion, and any other value falls through to ConvertFromDMS.
        /// </summary>
        public string FormatInUse;
        /// <summary>
        /// The coordinate as it was when the control was built. When offline, CheckInternetAsync
        /// and SetImage compare it with the current value to decide whether the saved map.png still
        /// shows the same point.
        /// </summary>
        private string PrevLat;
        private string PrevLong;
        /// <summary>
        /// Raised whenever a check finds no connection, so the next check that finds a connection
        /// and a coordinate redraws the marker once instead of on every 5-second tick.
        /// </summary>
        private bool IsFirst = true;
        /// <summary>
        /// The map type handed to the page's InitMapType after each DOM load; "map/..." web
        /// messages overwrite it.
        /// </summary>
        public string MapType = "";
        /// <summary>
        /// Static, so every instance shares one client; the 3-second timeout limits how long a
        /// background check can wait before it counts as offline.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };//for the timer that checks internet connection
        Sdmt.Model.Test Test = null;
        string PathNoConnection;
        string PathNotSupported;
        /// <summary>
        /// Pixel position of the marker reported by the page, used by AddTooltip to place the
        /// label; a malformed message leaves it at (0,0).
        /// </summary>
        Point Point = new Point();
        Uri UriNoConnection;
        string PathNoGPS;
        Uri UriNoGPS;
        /// <summary>
        /// Only assigned here; the methods that read or write map.png rebuild the same path from
        /// Test.FolderName themselves.
        /// </summary>
        string PathImgMap = "";
        string PathNoWebView2;
        /// <summary>
        /// One-shot timer (AutoReset false) that CheckInternetAsync restarts in its finally block,
        /// so checks never overlap and run about 5 s after the previous one ends.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Written on a timer thread by CheckInternetAsync and read on the UI thread. It stays
        /// false until the first check completes, so a RefreshMap call before then shows the
        /// no-connection image.
        /// </summary>
        private bool IsConnected = false;
        /// <summary>
        /// Set by CleanUp; stops CheckInternetAsync from restarting the timer after the control has
        /// been unloaded.
        /// </summary>
        private bool IsUnloaded = false;
        /// <summary>
        /// The whole body is in one try block, so a failure (for example a null test or
        /// test.Coordinate) leaves the remaining fields at their defaults and Loaded runs with
        /// them.
        /// </summary>
        public GPSControl(Sdmt.Model.Test test)
        {
            try
            {
                InitializeComponent();

                // The map starts visible and the fallback image hidden; SetImage later swaps them
                // when the map cannot be shown.
                Img.Visibility = Visibility.Hidden;
                MapView.Visibility = Visibility.Visible;

                Test = test;
                PathNoConnection = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "noconnection459x300.png");
                UriNoConnection = new Uri(PathNoConnection);
                PathNoGPS = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "nogps459x300.png");
                PathNotSupported = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "notsupported.png");
                PathNoWebView2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "webview2.png");
                UriNoGPS = new Uri(PathNoGPS);

                // With no folder name the path stays "", and every later map.png operation is
                // skipped or fails quietly.
                if (Test.FolderName != null)
                {
                    PathImgMap = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName, "map.png");
                }
              
                // The format combo's SelectionChanged handler is attached only in Loaded, so this
                // selection does not touch FormatInUse.
                comboCoordinateFormat.SelectedIndex = 0; //DD

                spDD.Visibility = Visibility.Visible;
                // An empty stored type defaults to "DD"; Loaded later selects the matching combo
                // entry.
                FormatInUse = string.IsNullOrEmpty(test.Coordinate.Type) ? "DD" : test.Coordinate.Type;
                
                RawLat = (!string.IsNullOrEmpty(test.Coordinate.Latitude) ? test.Coordinate.Latitude : "");
                RawLong = (!string.IsNullOrEmpty(test.Coordinate.Longitude) ? test.Coordinate.Longitude : "");
                // A parseable value is rewritten with eight decimals, for example "45.5" becomes
                // "45.50000000"; text that does not parse is kept unchanged.
                if(decimal.TryParse(RawLat, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal vRawLat))
                {
                    RawLat = vRawLat.ToString("F8", CultureInfo.InvariantCulture);
                }
                if(decimal.TryParse(RawLong, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal vRawLong))
                {
                    RawLong = vRawLong.ToString("F8", CultureInfo.InvariantCulture);
                }
                
                // The stored map type is passed to the page later by SetMapType.
                this.MapType = string.IsNullOrEmpty(test.Coordinate.Map) ? "": test.Coordinate.Map;
                // Taken after normalization, so an untouched coordinate compares equal as a string
                // in CheckInternetAsync.
                this.PrevLat =  RawLat;
                this.PrevLong = RawLong;
                // Map start-up, network checks and event wiring wait for Loaded, when the named
                // child controls are ready to use.
                Loaded += GPSControl_Loaded;
                Unloaded += GPSControl_Unloaded;
            }
            catch (Exception ex)
            {
                Log.Wl("GPSControl", ex, true, true);
            }
        }

        private void GPSControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the background checks when the control leaves the visual tree.
            CleanUp();
        }
        private void CleanUp() {
            try
            {
                // The flag is set before stopping the timer, so a check already running will not
                // restart it in its finally block.
                IsUnloaded = true;
                _timer?.Stop();
                _timer?.Dispose();
                Log.Wl("GPSControl Unloaded", null, false, false);
            } catch (Exception ex)
            {
                Log.Wl("GPSControl Unloaded", ex, true, true);
            }
        }

        /// <summary>
        /// Order matters here. The format combo handler is attached first so that selecting the
        /// stored format also switches the visible panel. The sign combo handlers are attached
        /// next. The map or the text boxes are filled after that, and the timer starts last.
        /// </summary>
        private async void GPSControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                comboCoordinateFormat.SelectionChanged += comboCoordinateFormat_SelectionChanged;
                // An unrecognized FormatInUse leaves the combo at index 0, the DD entry.
                switch (FormatInUse)
                {
                    case "DD":
                        comboCoordinateFormat.SelectedIndex = 0;
                        break;
                    case "DMM":
                        comboCoordinateFormat.SelectedIndex = 1;
                        break;
                    case "DMS":
                        comboCoordinateFormat.SelectedIndex = 2;
                        break;
                }

                // First attachment of the sign combo handlers; every later ActiveComboEvent call
                // is paired with a DeactiveComboEvent, so each handler stays attached once.
                ActiveComboEvent();
                // This synchronous check runs on the UI thread and can hold it for up to its
                // 3-second timeout.
                if (IsInternetAvailable())
                {
                    // When online, the text boxes are filled by InitMap once the page's DOM has
                    // loaded.
                    InitMap();
                } else
                {
                    // When offline, the DD boxes are filled directly and ConvertFromDD derives the
                    // DMM and DMS boxes; its RefreshMap call then shows the no-connection image.
                    txtLatDD.Text = RawLat;
                    txtLongDD.Text = RawLong;
                    ConvertFromDD();
                    ActiveEvent();
                }
                
                // Lost-focus reformatting is enabled only after the initial values are in place.
                ActiveFocusElement();
                SetupInternetCheckTimer();
            }
            catch (Exception ex)
            {
                Log.Wl("GPSControl_Loaded", ex, true, true);
            }           
        }

        /// <summary>
        /// Handles the three kinds of string the map page posts: a PNG data URL from captureMap,
        /// "map/&lt;type&gt;" when the map type changes, and "pixelpoint/x,y" with the marker's
        /// position on screen.
        /// </summary>
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string message = e.TryGetWebMessageAsString();
                // The image prefix is tested first, so a data URL is never mistaken for a "map"
                // message.
                bool IsImage = message.StartsWith("data:image/png;base64,");
                
                if (IsImage) //this is the img, we save it
                {
                    // WriteImage saves the capture as _map.png, and AddTooltip then turns it into
                    // the labelled map.png.
                    WriteImage(message);
                }
                else if (message.StartsWith("map"))
                {
                    // Every "map/" is removed, so "map/satellite" stores "satellite"; a message
                    // that starts with "map" without the slash is stored whole.
                    message = message.Replace("map/", "");
                    this.MapType = message;
                } else if (message.StartsWith("pixelpoint/")) {
                    message = message.Replace("pixelpoint/", "");
                    // Reset before parsing, so a message without exactly two parts leaves the
                    // point at (0,0). For example, "pixelpoint/120.5,80" gives X 120.5 and Y 80.
                    this.Point = new Point();

                    string[] itemPoint = message.Split(',');
                    if (itemPoint.Length == 2)
                    {
                        Point.X = double.Parse(itemPoint[0], CultureInfo.InvariantCulture);
                        Point.Y = double.Parse(itemPoint[1], CultureInfo.InvariantCulture);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Wl("WebView_WebMessageReceived", ex, true, true);
            }
        }
        //DD -> DMS , DD-> DMM
        private void ConvertFromDD()
        {
            // Treats the DD boxes as the source. Worked example: latitude -33.8675 gives degrees
            // 33 with the S entry (index 1), minutes 0.8675*60 = 52.05, and seconds (52.05-52)*60
            // = 3. The DMM boxes then show 33 and 52.0500, and the DMS boxes show 33, 52 and
            // 3.0000.
            try
            {
                // Handlers are detached while the other boxes are rewritten; otherwise each
                // assignment would re-enter txtTextChanged and convert again.
                DeactiveEvent();

                decimal degreesLat = 0;
                decimal minutesLat = 0;
                decimal secondsLat = 0;

                decimal degreesLon = 0;
                decimal minutesLon = 0;
                decimal secondsLon = 0;

                int latChoice = comboLatDD.SelectedIndex;
                int lonChoice = comboLongDD.SelectedIndex;
                // A comma typed as the decimal mark becomes a dot, so "45,5" parses as 45.5 under
                // the invariant culture.
                txtLatDD.Text = txtLatDD.Text.Replace(",", ".");
                txtLongDD.Text = txtLongDD.Text.Replace(",", ".");
                RawLat = txtLatDD.Text;
                RawLong = txtLongDD.Text;

                // Sends "valid" first; the calls below may follow with "invalid", so the last
                // message sent reflects the final state.
                EnableButton();
                bool IsLatEmpty = string.IsNullOrEmpty(txtLatDD.Text);
                bool IsLonEmpty = string.IsNullOrEmpty(txtLongDD.Text);
                // The flags are passed as validity, so one empty side gives (true,false) or
                // (false,true) and sends invalid, while both empty gives (true,true) and sends
                // valid.
                if (IsLatEmpty || IsLonEmpty)
                {
                    EnableButton(IsLatEmpty, IsLonEmpty);
                }

                // Latitude must parse and lie within -90..90 inclusive.
                if (TryParseCoordinate(RawLat, true, out decimal latitude))
                {
                    TextBoxError(txtLatDD, false);
                    // Truncation goes toward zero (-33.8675 gives -33), and the sign is then moved
                    // into the N/S combo so that all the derived fields are non-negative.
                    degreesLat = Math.Truncate(latitude);
                    if (degreesLat < 0) {
                        degreesLat = Math.Abs(degreesLat);
                        latitude = Math.Abs(latitude);
                        SetComboLat(1);
                    } else
                    {
                        SetComboLat(0);
                    }
                    
                    // The fractional degrees become minutes in [0,60); the whole part becomes the
                    // DMS minutes and the rest, times 60, the seconds.
                    minutesLat = (latitude - degreesLat) * 60;
                    secondsLat = Math.Floor(minutesLat);
                    decimal SecondsRemaining = (minutesLat - secondsLat) * 60;

                    txtLatMM.Text = degreesLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMMP.Text = minutesLat.ToString("F4", CultureInfo.InvariantCulture);

                    txtLatDMS.Text = degreesLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMSM.Text = secondsLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMSS.Text = SecondsRemaining.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (string.IsNullOrEmpty(RawLat))
                {
                    txtLatMM.Text = "";
                    txtLatDMMP.Text = "";
                    txtLatDMS.Text = "";
                    txtLatDMSM.Text = "";
                    txtLatDMSS.Text = "";
                    TextBoxError(txtLatDD, false);
                }
                else
                {
                    // Text that does not parse or is out of range clears RawLat, so the map and
                    // the capture treat the point as missing while the text stays visible with
                    // error styling.
                    RawLat = "";
                    TextBoxError(txtLatDD, true);
                    EnableButton(false, true);
                }

                // Longitude must lie within -180..180. Example: 151.2093 gives 151, minutes
                // 0.2093*60 = 12.558, DMS minutes 12 and seconds 0.558*60 = 33.48.
                if (TryParseCoordinate(RawLong, false, out decimal longitude))
                {
                    //valid
                    TextBoxError(txtLongDD, false);
                    degreesLon = Math.Truncate(longitude);
                    if (degreesLon < 0)
                    {
                        degreesLon = Math.Abs(degreesLon);
                        longitude = Math.Abs(longitude);
                        lonChoice = 1;
                    }
                    else
                    {
                        lonChoice = 0;
                    }
                    SetComboLon(lonChoice);

                    minutesLon = (longitude - degreesLon) * 60;
                    secondsLon = Math.Truncate(minutesLon);
                    decimal secondsRemaining = (minutesLon - secondsLon) * 60;

                    txtLongDMM.Text = degreesLon.ToString(CultureInfo.InvariantCulture);
                    txtLongDMMP.Text = minutesLon.ToString("F4", CultureInfo.InvariantCulture);

                    txtLongDMS.Text = degreesLon.ToString();
                    txtLongDMSM.Text = secondsLon.ToString(CultureInfo.InvariantCulture);
                    txtLongDMSS.Text = secondsRemaining.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (string.IsNullOrEmpty(RawLong))
                {
                    TextBoxError(txtLongDD, false);
                    txtLongDMM.Text = "";
                    txtLongDMMP.Text = "";
                    txtLongDMS.Text = "";
                    txtLongDMSM.Text = "";
                    txtLongDMSS.Text = "";
                }
                else
                {
                    RawLong = "";
                    TextBoxError(txtLongDD, true);
                    EnableButton(true, false);
                }

                // Runs on every conversion, so each keystroke clears the marker and places it
                // again.
                RefreshMap();
                ActiveEvent();
            }
            catch (Exception ex)
            {
                Log.Wl("ConvertFromDD", ex, true, true);
            }
        }
        /// <summary>
        /// Treats the DMM boxes as the source; degrees and minutes are unsigned and the sign comes
        /// from the DD combos. Example: 33 and 52.05 with index 1 gives 33 + 52.05/60 = 33.8675,
        /// shown as -33.86750000, and DMS 33, 52, 3.0000.
        /// </summary>
        private void ConvertFromDMM() {
            try
            {
                DeactiveEvent();

                decimal degreesLat;
                decimal degreesLon;
                decimal minutesLat;
                decimal minutesLon;
                decimal secondsLat;
                decimal secondsLon;
                decimal secondsRemaining;

                int latChoice = comboLatDD.SelectedIndex;
                int lonChoice = comboLongDD.SelectedIndex;
                string minLat = txtLatDMMP.Text;
                string minLon = txtLongDMMP.Text;

                // Both values are cleared up front and set only by a side that validates, so the
                // checks at the end can tell which sides are usable.
                RawLat = "";
                RawLong = "";

                EnableButton();
                txtLatMM.Text = (string.IsNullOrEmpty(txtLatMM.Text) ? "" : txtLatMM.Text);
                txtLongDMM.Text = (string.IsNullOrEmpty(txtLongDMM.Text) ? "" : txtLongDMM.Text);
                // A comma in the latitude minutes becomes a dot, so "52,05" is read as 52.05.
                txtLatDMMP.Text = (string.IsNullOrEmpty(txtLatDMMP.Text) ? "" : txtLatDMMP.Text).Replace(",", ".");

                // A side counts as empty only when both its degree and minute boxes are blank.
                bool IsLatEmpty = string.IsNullOrEmpty(txtLatMM.Text) && string.IsNullOrEmpty(txtLatDMMP.Text);
                bool IsLonEmpty = string.IsNullOrEmpty(txtLongDMM.Text) && string.IsNullOrEmpty(txtLongDMMP.Text);
                if (IsLatEmpty || IsLonEmpty)
                {
                    EnableButton(IsLatEmpty, IsLonEmpty);
                }

                // Degrees must be a whole number in 0..90, and minutes may carry a fraction but
                // must be in [0,60).
                if (IsValidDegree(txtLatMM.Text, true, out degreesLat) == true &&
                    IsValidMinute(txtLatDMMP.Text, true, out minutesLat) == true)
                {
                    TextBoxError(txtLatMM, false);
                    TextBoxError(txtLatDMMP, false);
                    
                    decimal latitude = degreesLat + (minutesLat / 60);
                    if (latChoice == 0)
                    {
                        txtLatDD.Text = latitude.ToString("F8", CultureInfo.InvariantCulture);
                        RawLat = latitude.ToString("F8", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        txtLatDD.Text = (-latitude).ToString("F8", CultureInfo.InvariantCulture);
                        RawLat = (-latitude).ToString("F8", CultureInfo.InvariantCulture);
                    }

                    // The whole minutes become the DMS minutes and the fraction times 60 the
                    // seconds; for example 52.05 gives 52 and 3.0000.
                    secondsLat = Math.Truncate(minutesLat);
                    decimal SecondsRemaining = (minutesLat - secondsLat) * 60;

                    txtLatDMS.Text = degreesLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMSM.Text = secondsLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMSS.Text = SecondsRemaining.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (IsLatEmpty)
                {
                    RawLat = "";
                    TextBoxError(txtLatMM, false);
                    TextBoxError(txtLatDMMP, false);
                }
                else
                {
                    TextBoxError(txtLatMM, true);
                    TextBoxError(txtLatDMMP, true);
                    RawLat = "";
                }

                // Longitude degrees are allowed up to 180.
                if (IsValidDegree(txtLongDMM.Text, false, out degreesLon) == true &&
                    IsValidMinute(txtLongDMMP.Text, true, out minutesLon) == true)
                {
                    TextBoxError(txtLongDMM, false);
                    TextBoxError(txtLongDMMP, false);

                    decimal longitude = degreesLon + (minutesLon / 60);
                    if (lonChoice == 0)
                    {
                        // RawLong keeps the exact decimal result, for example 151 + 12.558/60 =
                        // 151.2093, while the DD box below shows it with eight decimals.
                        RawLong = longitude.ToString(CultureInfo.InvariantCulture);
                    }
                    else //lonChoice = 1(-)
                    {
                        longitude = -longitude;
                        RawLong = longitude.ToString(CultureInfo.InvariantCulture);
                    }

                    txtLongDD.Text = longitude.ToString("F8", CultureInfo.InvariantCulture);

                    secondsLon = Math.Truncate(minutesLon);
                    secondsRemaining = (minutesLon - secondsLon) * 60;

                    txtLongDMS.Text = degreesLon.ToString(CultureInfo.InvariantCulture);
                    txtLongDMSM.Text = secondsLon.ToString(CultureInfo.InvariantCulture);
                    txtLongDMSS.Text = secondsRemaining.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (IsLonEmpty)
                {
                    RawLong = "";
                    TextBoxError(txtLongDMM, false);
                    TextBoxError(txtLongDMMP, false);
                }
                else
                {
                    TextBoxError(txtLongDMM, true);
                    TextBoxError(txtLongDMMP, true);
                    RawLat = "";
                }

                // Both sides empty counts as valid and refreshes, which shows the no-GPS image.
                // Two usable sides refresh the marker. Otherwise the form is marked invalid and
                // the map keeps its previous marker.
                ActiveEvent();
                if(IsLatEmpty && IsLonEmpty)
                {
                    EnableButton(true, true);
                    RefreshMap();
                }
                else if (RawLat != "" && RawLong != "")
                {
                    RefreshMap();
                    EnableButton(true, true);
                }
                else {
                    EnableButton(false, false);
                }


            }
            catch (Exception ex)
            {
                Log.Wl("ConvertFromDMM", ex, true, true);
            }
        }

        /// <summary>
        /// Treats the DMS boxes as the source; the sign comes from the DD combos. Example: 33, 52,
        /// 3 with index 1 gives 33 + 52/60 + 3/3600 = 33.8675, shown as -33.86750000, and DMM
        /// minutes 52 + 3/60 = 52.0500.
        /// </summary>
        private void ConvertFromDMS()
        {
            try
            {
                DeactiveEvent();

                decimal latitude;
                decimal longitude;
                decimal degreesLat;
                decimal minutesLat;
                decimal secondsLat;
                decimal degreesLon;
                decimal minutesLon;
                decimal secondsLon;

                // Commas in the seconds boxes become dots so they parse under the invariant
                // culture.
                txtLatDMSS.Text = txtLatDMSS.Text.Replace(",", ".");
                txtLongDMSS.Text = txtLongDMSS.Text.Replace(",", ".");

                // DMS fields are unsigned, so the hemisphere comes from the combos.
                int latChoice = comboLatDD.SelectedIndex;
                int lonChoice = comboLongDD.SelectedIndex;
                string secLat = txtLatDMSM.Text;
                string minLat = txtLatDMSM.Text;
                string secLat2 = txtLatDMSS.Text;
                string secLon = txtLongDMS.Text;
                string minLon = txtLongDMSM.Text;
                string secLon2 = txtLongDMSS.Text;

                RawLat = "";
                RawLong = "";

                EnableButton();
                txtLatDMS.Text = (string.IsNullOrEmpty(txtLatDMS.Text) ? "" : txtLatDMS.Text);
                txtLongDMSM.Text = (string.IsNullOrEmpty(txtLongDMSM.Text) ? "" : txtLongDMSM.Text);
                txtLatDMSS.Text = (string.IsNullOrEmpty(txtLatDMSS.Text) ? "" : txtLatDMSS.Text).Replace(",", ".");

                // A side is empty only when all three of its boxes are blank.
                bool IsLatEmpty = string.IsNullOrEmpty(txtLatDMS.Text) && string.IsNullOrEmpty(txtLatDMSM.Text) && string.IsNullOrEmpty(txtLatDMSS.Text);
                bool IsLonEmpty = string.IsNullOrEmpty(txtLongDMS.Text) && string.IsNullOrEmpty(txtLongDMSM.Text) && string.IsNullOrEmpty(txtLongDMSS.Text);

                if (IsLatEmpty || IsLonEmpty)
                {
                    EnableButton(IsLatEmpty, IsLonEmpty);
                }

                // Degrees and minutes must be whole numbers, and seconds may be fractional but
                // must be in [0,60).
                if(IsValidDegree(txtLatDMS.Text, true, out degreesLat) == true && 
                   IsValidMinute(txtLatDMSM.Text, false, out minutesLat) == true && 
                   IsValidSecond(txtLatDMSS.Text, true, out secondsLat) == true)
                {
                    TextBoxError(txtLatDMS, false);
                    TextBoxError(txtLatDMSM, false);
                    TextBoxError(txtLatDMSS, false);
                    latitude = degreesLat + (minutesLat / 60) + (secondsLat / 3600);
                    // Decimal minutes for the DMM panel: 52 minutes and 3 seconds give 52.05.
                    decimal MinuteDecimal = minutesLat + (secondsLat / 60);
                    if (latChoice == 0)
                    {
                        txtLatDD.Text = latitude.ToString("F8", CultureInfo.InvariantCulture);
                        RawLat = latitude.ToString("F8", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        txtLatDD.Text = (-latitude).ToString("F8", CultureInfo.InvariantCulture);
                        RawLat = (-latitude).ToString("F8", CultureInfo.InvariantCulture);
                    }

                    txtLatMM.Text = degreesLat.ToString(CultureInfo.InvariantCulture);
                    txtLatDMMP.Text = MinuteDecimal.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (IsLatEmpty)
                {
                    RawLat = "";
                    TextBoxError(txtLatDMS, false);
                    TextBoxError(txtLatDMSM, false);
                    TextBoxError(txtLatDMSS, false);
                }
                else
                {
                    TextBoxError(txtLatDMS, true);
                    TextBoxError(txtLatDMSM, true);
                    TextBoxError(txtLatDMSS, true);
                    RawLat = "";
                }

                // The same checks apply to longitude, with degrees allowed up to 180.
                if(IsValidDegree(txtLongDMS.Text, false, out degreesLon) == true && 
                   IsValidMinute(txtLongDMSM.Text, false, out minutesLon) == true && 
                   IsValidSecond(txtLongDMSS.Text, true, out secondsLon) == true)
                {

                    TextBoxError(txtLongDMS, false);
                    TextBoxError(txtLongDMSM, false);
                    TextBoxError(txtLongDMSS, false);
                    longitude = degreesLon + (minutesLon / 60) + (secondsLon / 3600);
                    decimal MinuteDecimal = minutesLon + (secondsLon / 60);
                    if (lonChoice == 0)
                    {
                        txtLongDD.Text = longitude.ToString("F8", CultureInfo.InvariantCulture);
                        RawLong = longitude.ToString("F8", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        txtLongDD.Text = (-longitude).ToString("F8", CultureInfo.InvariantCulture);
                        RawLong = (-longitude).ToString("F8", CultureInfo.InvariantCulture);
                    }

                    txtLongDMM.Text = degreesLon.ToString(CultureInfo.InvariantCulture);
                    txtLongDMMP.Text = MinuteDecimal.ToString("F4", CultureInfo.InvariantCulture);
                }
                else if (IsLonEmpty)
                {
                    RawLat = "";
                    TextBoxError(txtLongDMS, false);
                    TextBoxError(txtLongDMSM, false);
                    TextBoxError(txtLongDMSS, false);
                }
                else
                {
                    TextBoxError(txtLongDMS, true);
                    TextBoxError(txtLongDMSM, true);
                    TextBoxError(txtLongDMSS, true);
                    RawLat = "";
                }

                ActiveEvent();
                // The same closing rules as ConvertFromDMM: both sides empty is valid, two usable
                // sides redraw the marker, and anything else is invalid.
                if (IsLatEmpty && IsLonEmpty)
                {
                    EnableButton(true, true);
                    RefreshMap();
                } else if (RawLat != "" && RawLong != "")
                {
                    RefreshMap();
                    EnableButton(true, true);
                } else
                {
                    EnableButton(false, false);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("ConvertFromDMS", ex, true, true);
            }
        }

        /// <summary>
        /// Creates the WebView2 environment, loads the page from Resources/map.html as a string,
        /// and does the rest of the set-up once the page's DOM is ready. If the HTML file is
        /// missing, nothing is navigated and no message handler is attached.
        /// </summary>
        private async void InitMap()
        {
            try
            {
                // When the OS or the WebView2 runtime is unsupported, CheckCompatibility has
                // already shown the matching fallback image.
                if (!CheckCompatibility())
                {
                    return;
                }
                // The folder for the WebView2 control's additional files must be a location to which the app has write access.
                var creationProperties = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torrozo", "WebView2");

                // The user data folder is placed under the roaming application data folder, as the
                // comment above requires.
                var env = await CoreWebView2Environment.CreateAsync(null, creationProperties, null);
                await MapView.EnsureCoreWebView2Async(env);

                string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources", "map.html");
                if (File.Exists(path))
                {
                    string html = File.ReadAllText(path);
                    
                    // Navigation finishes asynchronously, so the DOMContentLoaded handler attached
                    // next is in place before the page raises it.
                    MapView.NavigateToString(html);
                    MapView.CoreWebView2.DOMContentLoaded += (s, ev) =>
                    {
                        // The text boxes are filled only now, so the conversion's RefreshMap can
                        // call the page's marker functions.
                        this.txtLatDD.Text = RawLat;
                        this.txtLongDD.Text = RawLong;
                        this.ConvertFromDD();

                        // ConvertFromDD has just attached the TextChanged handlers; this detach
                        // and re-attach pair leaves exactly one subscription per box.
                        DeactiveEvent();
                        ActiveEvent();

                        // Web messages are handled only once the page is ready.
                        MapView.CoreWebView2.WebMessageReceived += WebView_WebMessageReceived;
                        SetMapType();

                        // Unregistering first keeps a single test-name subscription even if the
                        // DOM loads again.
                        Messenger.Default.Unregister<MessageTestName>(this);
                        Messenger.Default.Register<MessageTestName>(this, action =>
                        {
                            SetTestName(action);
                        });
                    };
                }
            }
            catch (WebView2RuntimeNotFoundException)
            {
                // Either failure replaces the map with the not-supported image.
                SetImage("notsupported");
                Log.Wl("InitMap ** - WebView2 is not installed", null, true, true);
                 
            }
            catch (Exception ex)
            {
                SetImage("notsupported");
                Log.Wl("InitMap", ex, true, true);
            }
        }

        /// <summary>
        /// Called before any map work and on every timer tick. It returns false, and shows the
        /// not-supported or no-WebView2 image, when the OS check fails or no runtime version string
        /// is found; an exception also returns false.
        /// </summary>
        private bool CheckCompatibility()
        {
            try { 
                if (!OSVersionHelper.IsSupported())
                {
                    SetImage("notsupported");
                    return false;
                }
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                if (string.IsNullOrEmpty(version))
                {
                    SetImage("nowebview2");
                    Log.Wl("InitMap * - WebView2 is not installed", null, true, true);
                    return false;
                }
                return true;
            } catch (Exception ex)
            {
                Log.Wl("CheckCompability", ex, true, true);
                return false;
            }
        }

        /// <summary>
        /// Copies the folder and name from the given test into the held Test, so a capture goes to
        /// the current folder and uses the current label.
        /// </summary>
        internal async void SaveScreenShot(Sdmt.Model.Test test)
        {
            try
            {
                if (test!=null)
                {
                    Test.FolderName = test.FolderName;
                    Test.Name = test.Name;
                }

                // captureMap's return value is not used here; the PNG comes back later as a web
                // message, and WebView_WebMessageReceived writes the file after this method has
                // returned.
                if (IsConnected && !string.IsNullOrEmpty(RawLat) && !string.IsNullOrEmpty(RawLong))
                {
                    string sCript = "captureMap();";
                    await MapView.CoreWebView2.ExecuteScriptAsync(sCript);
                }
                else
                {
                    // Without a usable map there is nothing to capture, so any stale map.png is
                    // deleted; a null folder gives "", which File.Exists rejects.
                    string path = Test.FolderName != null ? Path.Combine(ReportDataSource.SiteFolder, Test.FolderName, "map.png") : "";
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SaveScreenShot", ex, true, true);
            }
        }
        /// <summary>
        /// Decodes the PNG data URL and writes it as _map.png in the test folder. With a null
        /// folder name the relative path "_map.png" is used.
        /// </summary>
        private void WriteImage(string strImage)
        {
            try
            {
                strImage = strImage.Replace("data:image/png;base64,", "");
                byte[] imageBytes = System.Convert.FromBase64String(strImage);
                // decimal.Parse throws on an empty or invalid coordinate, so no file is written
                // when either value is missing.
                decimal lat = decimal.Parse(RawLat, CultureInfo.InvariantCulture);
                decimal lon = decimal.Parse(RawLong, CultureInfo.InvariantCulture);

                string latSign = lat < 0 ? "S" : "N";
                string lonSign = lon < 0 ? "W" : "E";
                string provisionalName = $"{latSign}{Math.Abs(lat)}_{lonSign}{Math.Abs(lon)}.png";

                string imgPath = Test.FolderName != null ? Path.Combine(ReportDataSource.SiteFolder, Test.FolderName) : "";
                string fullImgPath = Path.Combine(imgPath, "_map.png");

                File.WriteAllBytes(fullImgPath, imageBytes);

                // Adds the label and produces map.png from the temporary file.
                AddTooltip();
            }
            catch (Exception ex)
            {
                Log.Wl("Write Image", ex, true, true);
            }
        }

        /// <summary>
        /// Reads _map.png, draws a rounded label with the test name above Point, writes the result
        /// as map.png and deletes _map.png. The temporary file is deleted only if every step before
        /// that succeeds.
        /// </summary>
        private void AddTooltip()
        {
            try
            {
                string fullImgPath = Test.FolderName != null ? Path.Combine(ReportDataSource.SiteFolder, Test.FolderName, "_map.png") : "";
                string pathImgMap = Test.FolderName != null ? Path.Combine(ReportDataSource.SiteFolder, Test.FolderName, "map.png") : "";

                BitmapImage bi = new BitmapImage();
                using (FileStream stream = new FileStream(fullImgPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    bi.BeginInit();
                    //set the stream to freeze so that it can be accessed across threads
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = stream;
                    bi.EndInit();
                    bi.Freeze();
                }

                double width = bi.PixelWidth;
                double height = bi.PixelHeight;

                // The output has the same pixel size as the capture, at 96 DPI, so the page's
                // pixel coordinates map one to one.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    dc.DrawImage(bi, new Rect(0, 0, width, height));
                    // text hierarchy                    
                    string text = Test.Name;
                    double padding = 10;
                    double fontSize = 15;
                    double margin = 8;
                    Typeface typeface = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    FormattedText formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, 15);
                    // Ten pixels of padding on each side horizontally, and ten in total
                    // vertically.
                    double textWidth = formattedText.Width + padding * 2;
                    double textHeight = formattedText.Height + padding;
                    double markerHeight = 41; //41 is 40 of the label with 1 px of the marker

                    // The box is centred on the marker horizontally and sits above it. Example:
                    // Point (200,150), text 100x20 gives a 120x30 box, bpX = 200-60 = 140 and bpY
                    // = 150-30-8-41 = 71.
                    double bpX = this.Point.X - textWidth / 2;
                    double bpY = this.Point.Y - textHeight - margin - markerHeight;

                    // drop shadow 
                    Brush shadowBrush = new SolidColorBrush(Color.FromArgb(60, 0, 0, 0)); // Semitransparent black
                    double shadowOffset = 2;
                    // The shadow is the same box shifted 2 px right and down, with a corner radius
                    // of 5.
                    RectangleGeometry shadowRectangle = new RectangleGeometry(new Rect(bpX + shadowOffset, bpY + shadowOffset, textWidth, textHeight), 5, 5);
                    dc.DrawGeometry(shadowBrush, null, shadowRectangle);

                    // shadow down
                    StreamGeometry shadowDownGeometry = new StreamGeometry();
                    using (StreamGeometryContext sgc = shadowDownGeometry.Open())
                    {
                        double bottom = bpY + textHeight + shadowOffset;
                        // A triangle pointing down: its tip is margin (8 px) below the box and its
                        // base is 12 px wide, centred on the box.
                        sgc.BeginFigure(new Point(bpX + textWidth / 2 + shadowOffset, bottom + margin), true, true);
                        sgc.LineTo(new Point(bpX + textWidth / 2 + 6 + shadowOffset, bottom), true, false);
                        sgc.LineTo(new Point(bpX + textWidth / 2 - 6 + shadowOffset, bottom), true, false);
                    }
                    dc.DrawGeometry(shadowBrush, null, shadowDownGeometry);

                    // rectangle
                    RectangleGeometry rectangle = new RectangleGeometry(new Rect(bpX, bpY, textWidth, textHeight), 5, 5);
                    // The white box with a gray outline is drawn over its shadow.
                    dc.DrawGeometry(Brushes.White, new Pen(Brushes.Gray, 1), rectangle);
                    // down arrow
                    StreamGeometry downArrow = new StreamGeometry();
                    using (StreamGeometryContext sgc = downArrow.Open())
                    {
                        double bottom = bpY + textHeight;
                        sgc.BeginFigure(new Point(bpX + textWidth / 2, bottom + margin), true, true);
                        sgc.LineTo(new Point(bpX + textWidth / 2 + 6, bottom), true, false);
                        sgc.LineTo(new Point(bpX + textWidth / 2 - 6, bottom), true, false);
                    }
                    dc.DrawGeometry(Brushes.White, new Pen(Brushes.Gray, 1), downArrow);
                    // line to hide
                    double height2 = 12;
                    double magin2 = 2;
                    double bpLineX = bpX + ((textWidth - height2)/2);
                    double bpLineY = bpY + textHeight - 1;
                    dc.DrawRectangle(Brushes.White, null, new Rect(bpLineX, bpLineY, height2, magin2));

                    // The text starts at the left padding and sits 7 px below the box top.
                    double textX = bpX + padding;
                    double textY = bpY + (padding / 2) + 2;

                    dc.DrawText(formattedText, new Point(textX, textY));
                }

                rtb.Render(visual);
                // FileMode.Create overwrites any previous map.png.
                using (FileStream stream = new FileStream(pathImgMap, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(stream);
                }

                File.Delete(fullImgPath);
            }
            catch (Exception ex)
            {
                Log.Wl("AddTooltip", ex, true, true);
            }
        }

        /// <summary>
        /// Redraws the marker. It stops at an unsupported system, shows the no-connection image
        /// when offline, and starts InitMap when the WebView2 core does not exist yet; InitMap's
        /// DOM handler later comes back here through ConvertFromDD.
        /// </summary>
        private async void RefreshMap()
        {
            try
            {
                if (!CheckCompatibility())
                {
                    return;
                }
                if (!IsConnected)
                {
                    SetImage("noconnection");
                    return;
                } else if (MapView.CoreWebView2 == null)
                {
                    InitMap();
                    return;
                }

                // Existing markers are removed before one new marker is added, so at most this one
                // point is drawn.
                await MapView.CoreWebView2.ExecuteScriptAsync("clearMarkers();");

                if (!string.IsNullOrEmpty(RawLat) && !string.IsNullOrEmpty(RawLong))
                {
                    MapView.Visibility = Visibility.Visible;

                    // A test without a folder name gets an empty colour.
                    string Color = Test.FolderName!=null ? Test.GetColor().ToString() : "";
                    string nameTest = !string.IsNullOrEmpty(Test.Name) ?  Test.Name.ToString(CultureInfo.InvariantCulture) : "";
                    // The coordinates go in unquoted as JavaScript numbers, for example
                    // addMarker(-33.86750000, 151.20930000, "Site A", "..."); the name is escaped
                    // as a JSON string.
                    string script = "addMarker(" + RawLat.ToString(CultureInfo.InvariantCulture) + ", " + RawLong.ToString(CultureInfo.InvariantCulture) + ", " + JsonConvert.ToString(nameTest) + ", \"" + Color + "\");";
                    await MapView.CoreWebView2.ExecuteScriptAsync(script);
                } else
                {
                    // A missing coordinate replaces the map with the no-GPS image.
                    SetImage("nogps");
                }
            }
            catch (Exception ex)
            {
                Log.Wl("RefreshMap", ex, true, true);
            }
        }

        private void SetupInternetCheckTimer()
        {
            try
            {
                // Inicializar el temporizador
                CheckInternetAsync(); //asi empezamos
                _timer = new System.Timers.Timer();
                _timer.Interval = 5000; // 5 segundo
                // Each Start gives one Elapsed, and CheckInternetAsync's finally starts the next,
                // so checks run about 5 s apart without overlapping. Calling Start on a running
                // timer has no effect.
                _timer.AutoReset = false;
                // Elapsed runs on a thread-pool thread, which is why CheckInternetAsync moves its
                // UI work onto the Dispatcher.
                _timer.Elapsed += async (s, e) => await CheckInternetAsync();
                _timer.Start();
            }
            catch (Exception ex)
            {
                Log.Wl("SetupInternetCheckTimer", ex, true, true);
            }
        }

        private async Task CheckInternetAsync()
        {
            try
            {
                // The request runs off the UI thread; only the result is shared with the UI
                // thread.
                this.IsConnected = await IsInternetAvailableAsync();



                await Dispatcher.InvokeAsync(() =>
                {
                    Log.Wl(IsConnected ? "Connected" : "No Internet", null, false, false);

                    // An unsupported system keeps its fallback image and skips the rest.
                    if (!CheckCompatibility())
                    {
                        return;
                    }

                    if (!IsConnected)
                    {
                        // Offline with the coordinate unchanged since load, the saved map.png is
                        // shown. SetImage("map") without that file falls to its last branch, which
                        // clears MapView.Source and shows Img with its previous picture.
                        if (RawLat == PrevLat && RawLong == PrevLong)
                        {
                            SetImage("map");
                            Log.Wl("Screen Shoot", null, false, false);
                        } else {
                            Log.Wl("Immage NO Connection", null, false, false);
                            SetImage("noconnection");
                        }
                        
                        // Ensures the map is redrawn once the connection returns.
                        IsFirst = true;
                        return;
                    }

                    // Online but without a coordinate, the no-GPS image is shown.
                    if (string.IsNullOrEmpty(RawLat) || string.IsNullOrEmpty(RawLong))
                    {
                        SetImage("nogps");
                        Log.Wl("Immage NO Coordinates", null, false, false);
                        return;
                    }

                    Log.Wl("View Maps", null, false, false);
                    // The first tick that is online with coordinates redraws the marker; later
                    // ticks only keep the map visible.
                    if (IsFirst)
                    {
                        RefreshMap();
                        IsFirst = false;
                    }
                    MapView.Visibility = Visibility.Visible;
                    Img.Visibility = Visibility.Hidden;
                });
                
                return;
            }
            catch
            {
                Log.Wl("Error checking internet connection", null, true, true);
            }
            finally
            {
                // Re-arming stops once the control has been unloaded.
                if (!IsUnloaded)
                {
                    _timer?.Start();
                }
            }
        }

        /// <summary>
        /// Sends a GET to a fixed public site and returns once the headers arrive, without reading
        /// the body. Any 2xx status counts as connected, and a timeout or network error returns
        /// false.
        /// </summary>
        private async Task<bool> IsInternetAvailableAsync()
        {
            try
            {
                using (var response = await _httpClient.GetAsync("https://www.google.com", HttpCompletionOption.ResponseHeadersRead))
                {
                    return response.IsSuccessStatusCode; // Solo headers
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Blocking HEAD request with a 3000 ms timeout. Only status 200 counts; GetResponse throws
        /// WebException for error statuses, and that lands in the catch as false.
        /// </summary>
        private bool IsInternetAvailable()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("https://www.google.com");
                request.Method = "HEAD"; // no download response content
                request.Timeout = 3000; // 3 segundos

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The three latitude combos share one handler and the three longitude combos another; each
        /// call here must be matched by DeactiveComboEvent, or the handlers run more than once.
        /// </summary>
        private void ActiveComboEvent()
        {
            try
            {
                comboLatDD.SelectionChanged += new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDD.SelectionChanged += new SelectionChangedEventHandler(comboLong_SelectionChanged);
                comboLatDMM.SelectionChanged += new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDMM.SelectionChanged += new SelectionChangedEventHandler(comboLong_SelectionChanged);
                comboLatDMS.SelectionChanged += new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDMS.SelectionChanged += new SelectionChangedEventHandler(comboLong_SelectionChanged);
            }
            catch (Exception ex)
            {
                Log.Wl("ActiveComboEvent", ex, true, true);
            }
        }
        private void DeactiveComboEvent()
        {
            try
            {
                // Removal matches on target and method, so a new delegate instance detaches the
                // one added earlier, and removing a handler that is not attached has no effect.
                comboLatDD.SelectionChanged -= new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDD.SelectionChanged -= new SelectionChangedEventHandler(comboLong_SelectionChanged);
                comboLatDMM.SelectionChanged -= new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDMM.SelectionChanged -= new SelectionChangedEventHandler(comboLong_SelectionChanged);
                comboLatDMS.SelectionChanged -= new SelectionChangedEventHandler(comboLat_SelectionChanged);
                comboLongDMS.SelectionChanged -= new SelectionChangedEventHandler(comboLong_SelectionChanged); 
            }
            catch (Exception ex)
            {
                Log.Wl("DeactiveComboEvent", ex, true, true);
            }
        }

        /// <summary>
        /// Attaches the same conversion handler to all twelve coordinate boxes in the three panels.
        /// </summary>
        private void ActiveEvent()
        {
            try
            {
                txtLatDD.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDD.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLatMM.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLatDMMP.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDMM.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDMMP.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLatDMS.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLatDMSM.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLatDMSS.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDMS.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDMSM.TextChanged += new TextChangedEventHandler(txtTextChanged);
                txtLongDMSS.TextChanged += new TextChangedEventHandler(txtTextChanged);
            }
            catch (Exception ex)
            {
                Log.Wl("ActiveEvent", ex, true, true);
            }
        }
        /// <summary>
        /// Called at the start of every conversion, so the boxes can be rewritten without
        /// triggering further conversions.
        /// </summary>
        private void DeactiveEvent()
        {
            try
            {
                txtLatDD.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDD.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLatMM.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLatDMMP.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDMM.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDMMP.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLatDMS.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLatDMSM.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLatDMSS.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDMS.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDMSM.TextChanged -= new TextChangedEventHandler(txtTextChanged);
                txtLongDMSS.TextChanged -= new TextChangedEventHandler(txtTextChanged);
            }
            catch (Exception ex)
            {
                Log.Wl("DeactiveEvent", ex, true, true);
            }
        }
        /// <summary>
        /// Only the DD boxes and the fractional fields (DMM minutes, DMS seconds) are reformatted
        /// on lost focus; degree and whole-minute boxes keep what was typed.
        /// </summary>
        private void ActiveFocusElement()
        {
            try
            {
                txtLatDD.LostFocus += new RoutedEventHandler(txtTextLostFocus);
                txtLongDD.LostFocus += new RoutedEventHandler(txtTextLostFocus);
                txtLatDMMP.LostFocus += new RoutedEventHandler(txtTextLostFocus);
                txtLongDMMP.LostFocus += new RoutedEventHandler(txtTextLostFocus);
                txtLatDMSS.LostFocus += new RoutedEventHandler(txtTextLostFocus);
                txtLongDMSS.LostFocus += new RoutedEventHandler(txtTextLostFocus);
            }
            catch (Exception ex)
            {
                Log.Wl("ActiveFocusElement", ex, true, true);
            }
        }
        private void DeActiveFocusElement()
        {
            try
            {
                txtLatDD.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
                txtLongDD.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
                txtLatDMMP.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
                txtLongDMMP.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
                txtLatDMSS.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
                txtLongDMSS.LostFocus -= new RoutedEventHandler(txtTextLostFocus);
            }
            catch (Exception ex)
            {
                Log.Wl("DeActiveFocusElement", ex, true, true);
            }
        }
        /// <summary>
        /// Pads a number to a fixed precision when its box loses focus: F8 for the boxes tagged
        /// "LatDD" or "LonDD", F4 otherwise. For example, "45.5" in LatDD becomes "45.50000000" and
        /// "7" in a minutes box becomes "7.0000".
        /// </summary>
        private void txtTextLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus handlers are detached while the text is rewritten and attached again
                // afterwards.
                DeActiveFocusElement();
                TextBox textBox = (TextBox)sender;
                // Every box wired in ActiveFocusElement needs a Tag; a null Tag throws here.
                string tag = textBox.Tag.ToString();
                Log.Wl("txtTextLostFocus -> " + tag, null, true, false);
                string ggStile = "F4";
                if (tag=="LatDD" || tag == "LonDD")
                {
                    ggStile = "F8";
                }
                if (decimal.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal num))
                {
                    // TextChanged handlers stay attached, so this rewrite runs the current
                    // format's conversion again.
                    textBox.Text = num.ToString(ggStile, CultureInfo.InvariantCulture);
                }
                ActiveFocusElement();
            }
            catch (Exception ex)
            {
                Log.Wl("txtTextLostFocus", ex, true, true);
            }
        }
        /// <summary>
        /// Whatever box changed, the conversion runs from the panel that matches FormatInUse, so
        /// edits in a hidden panel are overwritten by the visible one.
        /// </summary>
        private void txtTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (FormatInUse == "DD")
                {
                    ConvertFromDD();
                } else if (FormatInUse == "DMM")
                {
                    ConvertFromDMM();
                }
                else
                {
                    ConvertFromDMS();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("txtTextChanged", ex, true, true);
            }
            
        }
        /// <summary>
        /// Keeps the three longitude sign combos on the same index and moves the sign into the DD
        /// text. For example, "151.2093" with index 1 selected becomes "-151.2093".
        /// </summary>
        private void comboLong_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Detached so setting the other two combos does not re-enter this handler.
                DeactiveComboEvent();
                int index = ((ComboBox)sender).SelectedIndex;
                comboLongDD.SelectedIndex = index;
                comboLongDMM.SelectedIndex = index;
                comboLongDMS.SelectedIndex = index;

                decimal num;
                num = 0;
                bool isNum = decimal.TryParse(this.txtLongDD.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                // When the DD box holds no number, only the combos change and no conversion runs.
                if (isNum && index == 1) {
                    // Setting the text raises TextChanged, which re-runs the conversion; the DMM
                    // and DMS conversions read the updated combo index as the sign.
                    this.txtLongDD.Text = (-1 * num).ToString(CultureInfo.InvariantCulture);
                } else if(isNum) {
                    this.txtLongDD.Text = Math.Abs(num).ToString(CultureInfo.InvariantCulture);
                }
                ActiveComboEvent();
            }
            catch (Exception ex)
            {
                Log.Wl("comboLong_SelectionChanged", ex, true, true);
            }
        }

        /// <summary>
        /// Latitude counterpart of comboLong_SelectionChanged, with the same detach, sync and
        /// sign-flip steps.
        /// </summary>
        private void comboLat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DeactiveComboEvent();
                int index = ((ComboBox)sender).SelectedIndex;
                comboLatDD.SelectedIndex = index;
                comboLatDMM.SelectedIndex = index;
                comboLatDMS.SelectedIndex = index;
                decimal num;
                num = 0;
                bool isNum = decimal.TryParse(this.txtLatDD.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                if (isNum && index == 1)
                {
                    this.txtLatDD.Text = (-1 * num).ToString(CultureInfo.InvariantCulture);
                }
                else if (isNum)
                {
                    this.txtLatDD.Text = Math.Abs(num).ToString(CultureInfo.InvariantCulture);
                }
                ActiveComboEvent();
            }
            catch (Exception ex)
            {
                Log.Wl("comboLat_SelectionChanged", ex, true, true);
            }
        }

        /// <summary>
        /// Only switches the visible panel and FormatInUse; no conversion runs, because every
        /// conversion has already filled all three panels.
        /// </summary>
        private void comboCoordinateFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.comboCoordinateFormat.SelectedIndex == 0)
                {
                    this.spDD.Visibility = Visibility.Visible;
                    this.spDMS.Visibility = Visibility.Collapsed;
                    this.spDMM.Visibility = Visibility.Collapsed;
                    this.FormatInUse = "DD";
                }
                else if (this.comboCoordinateFormat.SelectedIndex == 1)
                {
                    this.spDD.Visibility = Visibility.Collapsed;
                    this.spDMS.Visibility = Visibility.Collapsed;
                    this.spDMM.Visibility = Visibility.Visible;
                    this.FormatInUse = "DMM";
                }
                else
                {
                    this.spDD.Visibility = Visibility.Collapsed;
                    this.spDMS.Visibility = Visibility.Visible;
                    this.spDMM.Visibility = Visibility.Collapsed;
                    this.FormatInUse = "DMS";
                }
            }
            catch (Exception ex)
            {
                Log.Wl("comboCoordinateFormat_SelectionChanged", ex, true, true);
            }
        }
        /// <summary>
        /// Sets the three longitude combos with their handlers detached, so a programmatic sign
        /// change does not flip the DD text again.
        /// </summary>
        private void SetComboLon(int lonSign)
        {
            try
            {
                DeactiveComboEvent();
                this.comboLongDD.SelectedIndex = lonSign;
                this.comboLongDMM.SelectedIndex = lonSign;
                this.comboLongDMS.SelectedIndex = lonSign;
                ActiveComboEvent();
            }
            catch (Exception ex)
            {
                Log.Wl("SetComboLon", ex, true, true);
            }
        }
        /// <summary>
        /// Latitude counterpart of SetComboLon, used by ConvertFromDD.
        /// </summary>
        private void SetComboLat(int value)
        {
            try
            {
                DeactiveComboEvent();
                this.comboLatDD.SelectedIndex = value;
                this.comboLatDMM.SelectedIndex = value;
                this.comboLatDMS.SelectedIndex = value;
                ActiveComboEvent();
            }
            catch (Exception ex)
            {
                Log.Wl("SetComboLat", ex, true, true);
            }
        }
        /// <summary>
        /// Runs when a test-name message arrives through the Messenger; the marker is redrawn so
        /// its label shows the new name.
        /// </summary>
        private void SetTestName(MessageTestName action)
        {
            try
            {
                Test.Name = action.TestName;
                RefreshMap();
            } catch (Exception ex)
            {
                Log.Wl("SetTestName", ex, true, true);
            }
        }
        /// <summary>
        /// Passes the stored map type to the page's InitMapType; it is called after each DOM load.
        /// </summary>
        private async void SetMapType()
        {
            try
            {
                var script = "InitMapType(\"" + this.MapType + "\")";
                await MapView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Log.Wl("SetMapType", ex, true, true);
            }
        }
        /// <summary>
        /// Shows one of the fallback pictures and hides the map. "map" loads the saved map.png only
        /// when the file exists and the current coordinate equals the loaded one numerically, so
        /// "-33.8675" matches "-33.86750000".
        /// </summary>
        private async void SetImage(string type)
        {
            try
            {
                string pathImgMap2 = Test.FolderName != null ? Path.Combine(ReportDataSource.SiteFolder, Test.FolderName, "map.png") : "";
                // Unparseable or empty values become 0, so two empty coordinates also compare
                // equal.
                decimal.TryParse(RawLat, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal lat);
                decimal.TryParse(RawLong, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal lon);
                decimal.TryParse(PrevLat, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal prevLat);
                decimal.TryParse(PrevLong, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal prevLon);
                if (type == "map" && File.Exists(pathImgMap2) && lat==prevLat && lon == prevLon)
                {
                    BitmapImage bi = new BitmapImage();
                    using (FileStream stream = new FileStream(pathImgMap2, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bi.BeginInit();
                        //set the stream to freeze so that it can be accessed across threads
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.StreamSource = stream;
                        bi.EndInit();
                        bi.Freeze();
                    }
                    Img.Source = bi;
                    
                } else if (type == "noconnection")
                {
                    PutImage(PathNoConnection);
                } else if (type == "nogps")
                {
                    PutImage(PathNoGPS);
                } else if (type == "notsupported")
                {
                    PutImage(PathNotSupported);
                } else if (type == "nowebview2")
                {
                    PutImage(PathNoWebView2);
                }
                else {
                    // Reached by an unknown type, or by "map" when the saved file is missing or
                    // the point has moved; Img keeps its previous picture.
                    MapView.Source = null;
                }

                // Every path ends with the image shown and the map hidden.
                Img.Visibility = Visibility.Visible;
                MapView.Visibility = Visibility.Hidden;                
            }
            catch (Exception ex)
            {
                Log.Wl("SetImage", ex, true, true);
            }
        }
        /// <summary>
        /// Has no try block of its own; a missing image file throws into SetImage's catch, which is
        /// its only caller.
        /// </summary>
        private void PutImage(string path) {

            BitmapImage bi = new BitmapImage();
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                bi.BeginInit();
                //set the stream to freeze so that it can be accessed across threads
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = stream;
                bi.EndInit();
                bi.Freeze();
            }
            Img.Source = bi;
        }
        /// <summary>
        /// Sends a single MessageValidation whose isValid is true only when both flags are true;
        /// with no arguments it sends valid.
        /// </summary>
        private void EnableButton(bool isLatValid = true, bool isLonValid = true)
        {
            try
            {
                if (isLatValid && isLonValid)
                {
                    Messenger.Default.Send(new MessageValidation { isValid = true });
                }
                else
                {
                    Messenger.Default.Send(new MessageValidation { isValid = false });
                }
            } catch (Exception ex)
            {
                Log.Wl("EnableButton", ex, true, true);
            }
        }
        /// <summary>
        /// Styles any given box: an error gives a coral background, a 2 px red border and white
        /// text, and no error restores a gray 1 px border and black text.
        /// </summary>
        private void TextBoxError(TextBox txtLongDD, bool IsError)
        {
            try
            {
                if (IsError)
                {
                    txtLongDD.Background = Brushes.LightCoral;
                    txtLongDD.BorderBrush = Brushes.Red;
                    txtLongDD.BorderThickness = new Thickness(2);
                    txtLongDD.Foreground = Brushes.White;
                }
                else
                {
                    txtLongDD.Background = null;
                    txtLongDD.BorderBrush = Brushes.DarkGray;
                    txtLongDD.BorderThickness = new Thickness(1);
                    txtLongDD.Foreground = Brushes.Black;
                }
            } catch (Exception ex)
            {
                Log.Wl("TextBoxError", ex, true, true);
            }
        }
        /// <summary>
        /// Accepts only integer text (surrounding whitespace and a sign are allowed by
        /// NumberStyles.Integer) in 0..90 for latitude or 0..180 for longitude. "33.5" fails to
        /// parse and "-5" parses but is rejected.
        /// </summary>
        static bool IsValidDegree(string strDegree, bool isLatitude, out decimal degree)
        {
            try
            {
                degree = 0;
                if (!decimal.TryParse(strDegree, NumberStyles.Integer, CultureInfo.InvariantCulture, out decimal result))
                {
                    return false;
                }
                degree = result;

                int maxDegree = isLatitude ? 90 : 180;
                // Both ends are inclusive, so 90 and 180 are valid.
                if (degree < 0 || degree > maxDegree || degree % 1 != 0)
                {
                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                Log.Wl("IsValidDegree", ex, true, true);
                degree = 0;
                return false;
            }
        }
        /// <summary>
        /// hasDecimal true allows fractions in [0,60), and false also requires a whole number.
        /// "59.99" passes only with true, "12.5" fails with false, and "60" always fails.
        /// </summary>
        static bool IsValidMinute(string strMinute, bool hasDecimal, out decimal minute)
        {
            try
            {
                minute = 0;
                if (!decimal.TryParse(strMinute, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal result))
                {
                    return false;
                }
                minute = result;
                if (hasDecimal)
                {
                    if (minute < 0 || minute >= 60)
                    {
                        return false;
                    }
                }
                if (!hasDecimal)
                {
                    if (minute < 0 || minute >= 60 || minute % 1 != 0)
                    {
                        return false;
                    }
                }
                return true;
            } catch (Exception ex)
            {
                Log.Wl("IsValidMinute", ex, true, true);
                minute = 0;
                return false;
            }
        }
        /// <summary>
        /// Same rules as IsValidMinute, applied to seconds.
        /// </summary>
        static bool IsValidSecond(string strSecond, bool hasDecimal, out decimal second)
        {
            try
            {
                second = 0;
                if (!decimal.TryParse(strSecond, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal result))
                {
                    return false;
                }
                second = result;
                if (hasDecimal)
                {
                    if (second < 0 || second >= 60)
                    {
                        return false;
                    }
                }
                if (!hasDecimal)
                {
                    if (second < 0 || second >= 60 || second % 1 != 0)
                    {
                        return false;
                    }
                }
                return true;
            } catch (Exception ex)
            {
                Log.Wl("IsValidSecond", ex, true, true);
                second = 0;
                return false;
            }
        }

        /// <summary>
        /// Parses both parts with the current culture, not the invariant one. Degrees must be whole
        /// and within 0..90 or 0..180, and minutes within [0,60).
        /// </summary>
        public static bool IsValidDmm(string degreesStr, string minutesStr, bool isLatitude, out decimal minutes, out decimal degrees)
        {
            try { 
                minutes = 0;
                degrees = 0;

                if (!decimal.TryParse(degreesStr, out decimal deg))
                {
                    return false;
                }
                degrees = deg;

                if (!decimal.TryParse(minutesStr, out decimal min))
                {
                    return false;
                }
                minutes = min;

                int maxDegree = isLatitude ? 90 : 180;
                if (degrees < 0 || degrees > maxDegree || degrees % 1 != 0)
                {
                    return false;
                }
                if (minutes < 0 || minutes >= 60)
                {
                    return false;
                }
                return true;
            } catch (Exception ex)
            {
                Log.Wl("IsValidDmm", ex, true, true);
                minutes = 0;
                degrees = 0;
                return false;
            }
        }

        /// <summary>
        /// Degrees and minutes must be integer text and seconds may be fractional. TryParse writes
        /// 0 into the out value when it fails, so a false result leaves zeros for any part that did
        /// not parse.
        /// </summary>
        public static bool IsValidDms(string degreesStr, string minutesStr, string secondsStr, bool isLatitude, out decimal degrees, out decimal minutes, out decimal seconds)
        {
            degrees = 0;
            minutes = 0;
            seconds = 0;
            try {
                if (!decimal.TryParse(degreesStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out degrees))
                {
                    return false;
                }
                if (!decimal.TryParse(minutesStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes))
                {
                    return false;
                }
                if (!decimal.TryParse(secondsStr, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return false;
                }

                int maxDegree = isLatitude ? 90 : 180;
                if (degrees < 0 || degrees > maxDegree || degrees % 1 != 0)
                {
                    return false;
                }
                if (minutes < 0 || minutes >= 60 || minutes % 1 != 0)
                {
                    return false;
                }
                if (seconds < 0 || seconds >= 60)
                {
                    return false;
                }
                return true;
            } catch (Exception ex)
            {
                Log.Wl("IsValidDms", ex, true, true);
                return false;
            }
        }
        /// <summary>
        /// Accepts invariant-culture float text within -90..90 for latitude or -180..180 for
        /// longitude, both inclusive. "-90" passes and "90.0001" fails. On any failure the out
        /// value stays 0.
        /// </summary>
        private bool TryParseCoordinate(string input, bool isLatitude, out decimal coordinate)
        {
            coordinate = 0;

            try {
                if (!decimal.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal num))
                {
                    return false;
                }
                if (isLatitude)
                {
                    if (num < -90 || num > 90)
                    {
                        return false;
                    }
                }
                if (!isLatitude)
                {
                    if (num < -180 || num > 180)
                    {
                        return false;
                    }
                }
                coordinate = num;
                return true;
            }
            catch (Exception ex)
            {
                Log.Wl("TryParseCoordinate", ex, true, true);
                return false;
            }
        }
    }
}
