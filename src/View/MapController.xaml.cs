namespace Sdmt.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using global::Sdmt.BusinessObjects;
    using global::Sdmt.Classes;
    using global::Sdmt.Model;
    using Telerik.Windows.Media.Imaging;

    /// <summary>
    /// Interazione logica per MapController.xaml.
    /// </summary>
    public partial class MapController : UserControl
    {
        private List<TextBlock> Name;

        private List<TextBlock> TestData;

        private List<TextBlock> Latidude;

        private List<TextBlock> Longitude;

        private List<Image> Maps;

        public MapController(ObservableCollection<GraphTest> graphTests, double hSpace, double vSpace)
        {
            this.InitializeComponent();

            try
            {
                this.Width = hSpace;
                this.Height = vSpace;
                
                this.Name = new List<TextBlock>() { this.TestName0, this.TestName1, this.TestName2, this.TestName3 };
                this.TestData = new List<TextBlock>() { this.AcquisitionDate0, this.AcquisitionDate1, this.AcquisitionDate2, this.AcquisitionDate3 };
                this.Latidude = new List<TextBlock>() { this.Lat0, this.Lat1, this.Lat2, this.Lat3 };
                this.Longitude = new List<TextBlock>() { this.Lon0, this.Lon1, this.Lon2, this.Lon3 };
                this.Maps = new List<Image>() { this.map0, this.map1, this.map2, this.map3 };

                for (int i = 0; i < graphTests.Count; i++)
                {
                    var test = ReportDataSource.GetTestById(graphTests[i].Code);
                    if (test != null)
                    {
                        this.Name[i].Text = test.Name;

                        string aq_date = string.Empty, aq_endDate = string.Empty;
                        if (test.Date != DateTime.MinValue)
                        {
                            aq_date = test.Date.ToString("d", CultureInfo.CurrentCulture);
                        }

                        if (test.EndDate != null && test.EndDate != DateTime.MinValue && test.Date != test.EndDate)
                        {
                            aq_endDate = test.EndDate.Value.ToString("d", CultureInfo.CurrentCulture);
                        }

                        if ((string.IsNullOrEmpty(aq_endDate)) && (string.IsNullOrEmpty(aq_date)))
                        {
                            this.TestData[i].Text = string.Empty;
                        }
                        else if (string.IsNullOrEmpty(aq_endDate) && !string.IsNullOrEmpty(aq_date))
                        {
                            this.TestData[i].Text = aq_date;
                        }
                        else if (!string.IsNullOrEmpty(aq_endDate) && !string.IsNullOrEmpty(aq_date))
                        {
                            this.TestData[i].Text = aq_date + "\r\n" + aq_endDate;
                        }

                        this.Coordinate(test, i);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("MapController", ex, true, true);
            }
        }

        private void Coordinate(Test test, int i)
        {
            decimal latitude = 0, longitude = 0;
            Coordinate coord = test.Coordinate;

            
            if (decimal.TryParse(coord.Latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) && decimal.TryParse(coord.Longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                if (coord.Type == "DD")
                {
                    this.Latidude[i].Text = "Lat: " + latitude.ToString("F8", CultureInfo.InvariantCulture);
                    this.Longitude[i].Text = "Lon: " + longitude.ToString("F8", CultureInfo.InvariantCulture);
                }
                else
                {
                    decimal latitudeDeg = 0, longitudeDeg = 0, latitudeMin = 0, longitudeMin = 0;
                    string latitudeHemisphere = string.Empty, longitudeHemisphere = string.Empty;

                    latitudeDeg = System.Math.Truncate(latitude);
                    latitudeHemisphere = latitude < 0 ? "S" : "N";
                    if (latitudeDeg < 0)
                    {
                        latitudeDeg = System.Math.Abs(latitudeDeg);
                        latitude = System.Math.Abs(latitude);
                    }

                    latitudeMin = (latitude - latitudeDeg) * 60;

                    longitudeDeg = System.Math.Truncate(longitude);
                    longitudeHemisphere = longitude < 0 ? "W" : "E";
                    if (longitudeDeg < 0)
                    {
                        longitudeDeg = System.Math.Abs(longitudeDeg);
                        longitude = System.Math.Abs(longitude);
                    }

                    longitudeMin = (longitude - longitudeDeg) * 60;

                    if (coord.Type == "DMM")
                    {
                        this.Latidude[i].Text = "Lat: " + latitudeHemisphere + " " + latitudeDeg.ToString("F0", CultureInfo.InvariantCulture) + "° " + latitudeMin.ToString("F4", CultureInfo.InvariantCulture) + "' ";
                        this.Longitude[i].Text = "Lon: " + longitudeHemisphere + " " + longitudeDeg.ToString("F0", CultureInfo.InvariantCulture) + "° " + longitudeMin.ToString("F4", CultureInfo.InvariantCulture) + "' ";
                    }
                    else if (coord.Type == "DMS")
                    {
                        var latSec = System.Math.Floor(latitudeMin);
                        var latSecDecimal = (latitudeMin - latSec) * 60;

                        var lonSec = System.Math.Floor(longitudeMin);
                        var lonSecDecimal = (longitudeMin - lonSec) * 60;

                        this.Latidude[i].Text = "Lat: " + latitudeHemisphere + " " + latitudeDeg.ToString("F0", CultureInfo.InvariantCulture) + "° " + latSec.ToString("F0", CultureInfo.InvariantCulture) + "' " + latSecDecimal.ToString("F4", CultureInfo.InvariantCulture) + "\" ";
                        this.Longitude[i].Text = "Lon: " + longitudeHemisphere + " " + longitudeDeg.ToString("F0", CultureInfo.InvariantCulture) + "° " + lonSec.ToString("F0", CultureInfo.InvariantCulture) + "' " + lonSecDecimal.ToString("F4", CultureInfo.InvariantCulture) + "\" ";
                    }
                }

                var imgPath = System.IO.Path.Combine(ReportDataSource.SiteFolder, test.FolderName, "map.png");

                if (File.Exists(imgPath))
                {
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.UriSource = new Uri(imgPath, UriKind.Absolute);
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.EndInit();

                    this.Maps[i].Source = source;
                }
                else
                {
                    var noGpsImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "nogps459x300.png");

                    if (File.Exists(noGpsImgPath))
                    {
                        var source = new BitmapImage();
                        source.BeginInit();
                        source.UriSource = new Uri(noGpsImgPath, UriKind.Absolute);
                        source.CacheOption = BitmapCacheOption.OnLoad;
                        source.EndInit();

                        this.Maps[i].Source = source;
                    }
                }
            }
            else // The coordinates are blank.
            {
                this.Latidude[i].Text = string.Empty;
                this.Longitude[i].Text = string.Empty;

                var noGpsImgPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "nogps459x300.png");

                if (File.Exists(noGpsImgPath))
                {
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.UriSource = new Uri(noGpsImgPath, UriKind.Absolute);
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.EndInit();

                    this.Maps[i].Source = source;
                }
            }
        }

        internal void ExportImage(MemoryStream stream)
        {
            this.MainBorder.ExportToImage(stream, 192, 192, new PngBitmapEncoder());
        }
    }
}
