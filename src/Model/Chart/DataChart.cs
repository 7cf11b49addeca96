/*
 * Keeps the program's chart settings in a DataChartModel read from Graphs.json in the site folder.
 * The model holds pages of default horizontal ranges, per-test chart states, tab-to-chart lists
 * and display flags. Each DataChart constructor loads the file. It fills in parts missing from
 * older files, or rebuilds defaults through JsonCreate when the file is absent, unreadable or has
 * no overlay pages. The static helpers build a fresh instance on each call, so each sees the file
 * as it is at that moment and changes only its own copy before calling SaveData. GetHorRange is a
 * fixed table that does not consult the file.
 */
using Newtonsoft.Json;
using Sdmt.BusinessObjects;
using Sdmt.View.Charts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.Model.Chart
{
    /// <summary>
    /// Nothing is shared between instances except the way the file path is built, so two instances
    /// can hold different states of the same file.
    /// </summary>
    public class DataChart
    {

        /// <summary>
        /// Non-null after the constructor on every path shown: a null deserialization result throws
        /// on the version read and falls into the catch, which rebuilds it.
        /// </summary>
        public DataChartModel Data;

        /// <summary>
        /// Instance field initialised before the constructor body, so the path uses
        /// ReportDataSource.SiteFolder as it stands when the object is created. JsonDelete builds
        /// the same path on its own.
        /// </summary>
        private string FileName = Path.Combine(ReportDataSource.SiteFolder, "Graphs.json");

        public DataChart()
        {
            // A missing file gives defaults only: SaveData is not called here, and neither
            // ShowWater nor the chart cache is touched.
            if (!File.Exists(FileName))
            {
                JsonCreate();
                return;
            }

            // Any exception from reading, parsing or the upgrade steps below lands in the catch,
            // which replaces Data with defaults.
            try
            {
                // The whole file is read at once; a file that is present but locked or malformed
                // throws here and reaches the catch.
                string json = File.ReadAllText(FileName);
                Data = JsonConvert.DeserializeObject<DataChartModel>(json);
                var versionPlot = Data.JsonPlotVersion;
                // A file whose stored version differs from CustomTabDefault.GetVersion() is kept
                // exactly as read, and none of the null checks below are applied to it.
                if (Data.JsonPlotVersion != CustomTabDefault.GetVersion())
                {
                    return;
                }

                //old
                if (Data.Water == null)
                {
                    // A null Water marks a file written before the flag existed; it defaults to
                    // shown, and the main view model follows.
                    Data.Water = true;
                    ViewModel.MainViewModel.ShowWater = true;
                }
                else
                {
                    // Otherwise the stored choice drives MainViewModel.ShowWater.
                    ViewModel.MainViewModel.ShowWater = Data.Water.Value;
                }

                // An absent Tests list becomes an empty one, so GetTest and ClearTest can read
                // Count.
                if (Data.Tests == null)
                {
                    Data.Tests = new List<DataTest>(); ;
                    // The chart cache is reset because no cached test states exist any more;
                    // SaveData is not called in this branch.
                    Box.ResetChartCache(true);
                }

                // Without overlay pages the whole model is rebuilt. JsonCreate discards Tests,
                // Water and every other loaded value, although ShowWater was already set from the
                // old Water above. After this Tabs is non-null, so the next block is skipped.
                if (Data.PagesOverlay == null)
                {
                    JsonCreate();
                    // SaveData receives the fresh defaults, and the cache is reset because every
                    // cached chart state was dropped.
                    SaveData(Data); //set default
                    Box.ResetChartCache(true);
                }

                // Fills nine tabs keyed by numTab, repeating the list JsonCreate builds; tabs 6, 8
                // and 9 list the same three charts. Unlike the Tests branch, this one calls
                // neither SaveData nor the cache reset.
                if (Data.Tabs == null)
                {
                    Data.Tabs = new List<DataTab>()
                    {
                        new DataTab()
                        {
                            numTab=1,
                            GraphName = new List<string>()
                            {
                            "ChartCorrectedReadings",
                            "ChartCorrectedCReadings",
                            "ChartBulkUnitWeight"
                            }
                        },

                        new DataTab()
                        {
                            numTab=2,
                            GraphName = new List<string>()
                            {
                            "ChartMaterialIndex",
                            "ChartHorizontalStressIndex",
                            "ChartDilatometerModulus",
                            "ChartPorePressureIndex",
                            }
                        },

                        new DataTab()
                        {
                            numTab=3,
                            GraphName = new List<string>()
                            {
                            "ChartMaterialIndex2",
                            "ChartSBTProfile",
                            "ChartConstrainedModulus",
                            "ChartShearStrenght",
                            "ChartFrictionAngle",
                            "ChartHorizontalStressIndex2",
                            "ChartShearWaveVelocity",
                            }
                        },

                        new DataTab()
                        {
                            numTab=4,
                            GraphName = new List<string>()
                            {
                            "ChartOVERCONSOLIDATION",
                            "ChartPreconsolidationPressure",
                            "ChartEarthPressureCoefficient",
                            "ChartHorizontalEffectiveStress",
                            }
                        },

                        new DataTab()
                        {
                            numTab=5,
                            GraphName = new List<string>()
                            {
                            "ChartSBTProfile2",
                            "ChartSBTChart",
                            }
                        },

                        new DataTab()
                        {
                            numTab=6,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },

                        new DataTab()
                        {
                            numTab=7,
                            GraphName = new List<string>()
                            {
                            "ChartVp",
                            }
                        },

                        //8 v1
                        new DataTab()
                        {
                            numTab=8,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },
                        new DataTab()
                        {
                            numTab=9,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },
                        };
                }

            }
            catch (Exception ex)
            {
                var err = ex.Message;
                // Defaults replace whatever was loaded, including a model already partly upgraded
                // above, and SaveData receives the new model.
                JsonCreate();
                SaveData(Data); //set default

                // The cache is reset because the rebuilt model has no cached tests.
                Box.ResetChartCache(true);
            }
        }

        /// <summary>
        /// Builds a complete default model: current version, Water true, ShowZabs and
        /// IsColoredPoint false, seven overlay pages, an empty Tests list and nine tabs. Each chart
        /// gets HorDefaultMin/Max, which SetMaxXAxis reads, and a Size holding X defaults. The Y
        /// values of Size stay 0, which IsVerticalAxisDefault reads as automatic.
        /// </summary>
        private void JsonCreate()
        {
            Data = new DataChartModel();
            // Stamps the current version so that a later load passes the version check and runs
            // the upgrade steps.
            Data.JsonPlotVersion = CustomTabDefault.GetVersion();
            // Setting Water here does not set MainViewModel.ShowWater; only the loading path does
            // that.
            Data.Water = true;
            Data.ShowZabs = false;
            Data.IsColoredPoint = false;
            // IsVerticalAxisDefault matches page names against folderName in overlay mode, and
            // SetMaxXAxis matches chart names against RadCartesianChart.Name.
            Data.PagesOverlay = new List<Page>()
                {
                    //Page1
                    new Page()
                    {
                        Name = "DMTReadingInput",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                Name = "ChartCorrectedReadings",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartCorrectedCReadings",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartBulkUnitWeight",
                                HorDefaultMin = 10,
                                HorDefaultMax = 30,
                                Size = new ChartSize { MinXDefault = 10, MaxXDefault = 30 }
                            }
                        }
                    },
                    //Page2
                    new Page()
                    {
                        Name = "DMTIntermediateParameters",
                        Charts = new List<Chart>()
                        {
                           new Chart()
                           {
                                Name = "ChartMaterialIndex",
                                HorDefaultMin = 0.1,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0.1, MaxXDefault = 10 }
                            },
                            new Chart()
                            {
                                Name = "ChartHorizontalStressIndex",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                           new Chart()
                            {
                                Name = "ChartDilatometerModulus",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartPorePressureIndex",
                                HorDefaultMin = -0.5,
                                HorDefaultMax = 1.5,
                                Size = new ChartSize { MinXDefault = -0.5, MaxXDefault = 1.5 }
                            }
                        }
                    },
                    //Page3
                    new Page()
                    {
                        Name = "SDMTMainResults",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                Name = "ChartMaterialIndex2",
                                HorDefaultMin = 0.1,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0.1, MaxXDefault = 10 }
                            },
                            new Chart()
                            {
                                Name = "ChartSBTProfile",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartConstrainedModulus",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartShearStrenght",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartFrictionAngle",
                                HorDefaultMin = 20,
                                HorDefaultMax = 50,
                                Size = new ChartSize { MinXDefault = 20, MaxXDefault = 50 }
                            },
                            new Chart()
                            {
                                Name = "ChartHorizontalStressIndex2",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartShearWaveVelocity",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            }
                        }
                    },
                    //Page4
                    new Page()
                    {
                        Name = "StressHistory",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                Name = "ChartOVERCONSOLIDATION",
                                HorDefaultMin = 0,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 10 }
                            },
                            new Chart()
                            {
                                Name = "ChartPreconsolidationPressure",
                                HorDefaultMin = 0,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 100 }
                            },
                            new Chart()
                            {
                                Name = "ChartEarthPressureCoefficient",
                                HorDefaultMin = 0,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 10 }
                            },
                            new Chart()
                            {
                                Name = "ChartHorizontalEffectiveStress",
                                HorDefaultMin = 0,
                                HorDefaultMax = 200,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 200 }
                            }
                        }
                    },
                    //Page5
                    new Page()
                    {
                        Name = "SBTDMT",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                Name = "ChartSBTProfile2",
                                HorDefaultMin = 0.1,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0.1, MaxXDefault = 10 }
                            },
                            new Chart()
                            {
                                Name = "ChartSBTChart",
                                HorDefaultMin = 0.05,
                                HorDefaultMax = 10,
                                Size = new ChartSize { MinXDefault = 0.05, MaxXDefault = 10 }
                            },
                        }
                    },

                     //Page6
                    new Page()
                    {
                        Name = "Swave",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                //Vs
                                Name = "ChartVs",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MaxXDefault = 100, MinXDefault = 0 }
                            },
                            //soildensity
                            new Chart()
                            {
                                Name = "ChartSoilDensity",
                                HorDefaultMin = 1000,
                                HorDefaultMax = 3000,
                                Size = new ChartSize { MaxXDefault = 3000, MinXDefault = 1000 }
                            },
                            //MaxShearMod
                            new Chart()
                            {
                                Name = "ChartMaxShearMod",
                                HorDefaultMin = 0,
                                HorDefaultMax = 100,
                                Size = new ChartSize { MaxXDefault = 100, MinXDefault = 0 }
                            }
                        }
                    },

                    //Page 7
                    new Page()
                    {
                        Name = "Pwave",
                        Charts = new List<Chart>()
                        {
                            new Chart()
                            {
                                //Vp (m/s)
                                Name = "ChartVp",
                                HorDefaultMin = 0,
                                HorDefaultMax = 1000,
                                Size = new ChartSize { MinXDefault = 0, MaxXDefault = 1000 }
                            }
                        }
                    }
                };
            // Tests is reset, so calling JsonCreate on an existing instance drops every cached
            // test.
            Data.Tests = new List<DataTest>(); //reset
            // Tabs 1 to 7 list the charts of the seven pages in order, and tabs 8 and 9 reuse the
            // Swave charts.
            Data.Tabs = new List<DataTab>()
                        {
                        new DataTab()
                        {
                            numTab=1,
                            GraphName = new List<string>()
                            {
                            "ChartCorrectedReadings",
                            "ChartCorrectedCReadings",
                            "ChartBulkUnitWeight"
                            }
                        },

                        new DataTab()
                        {
                            numTab=2,
                            GraphName = new List<string>()
                            {
                            "ChartMaterialIndex",
                            "ChartHorizontalStressIndex",
                            "ChartDilatometerModulus",
                            "ChartPorePressureIndex",
                            }
                        },

                        new DataTab()
                        {
                            numTab=3,
                            GraphName = new List<string>()
                            {
                            "ChartMaterialIndex2",
                            "ChartSBTProfile",
                            "ChartConstrainedModulus",
                            "ChartShearStrenght",
                            "ChartFrictionAngle",
                            "ChartHorizontalStressIndex2",
                            "ChartShearWaveVelocity",
                            }
                        },

                        new DataTab()
                        {
                            numTab=4,
                            GraphName = new List<string>()
                            {
                            "ChartOVERCONSOLIDATION",
                            "ChartPreconsolidationPressure",
                            "ChartEarthPressureCoefficient",
                            "ChartHorizontalEffectiveStress",
                            }
                        },

                        new DataTab()
                        {
                            numTab=5,
                            GraphName = new List<string>()
                            {
                            "ChartSBTProfile2",
                            "ChartSBTChart",
                            }
                        },

                        new DataTab()
                        {
                            numTab=6,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },

                        new DataTab()
                        {
                            numTab=7,
                            GraphName = new List<string>()
                            {
                            "ChartVp",
                            }
                        },

                        //8 v1
                        new DataTab()
                        {
                            numTab=8,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },
                        new DataTab()
                        {
                            numTab=9,
                            GraphName = new List<string>()
                            {
                            "ChartVs",
                            "ChartSoilDensity",
                            "ChartMaxShearMod",
                            }
                        },
                    };
        }

        public void SaveData(DataChartModel data, bool? force = false)
        {
        }

        /// <summary>
        /// Clear test from cache
        /// </summary>
        /// <param name="testName"></param>
        public static void ClearTest(string testName)
        {
            // A fresh instance rereads Graphs.json, so the removal works on the file's current
            // state rather than on any caller's instance.
            DataChart db = new DataChart();
            // A missing tests list means there is nothing to clear.
            if (db.Data.Tests != null && db.Data.Tests.Count > 0)
            {
                // Only the first test with a matching name is removed, so duplicates stay. When
                // nothing matches, SaveData is not called.
                var delTest = db.Data.Tests.FirstOrDefault(x => x.Name == testName);
                if (delTest != null)
                {
                    db.Data.Tests.Remove(delTest);
                    db.SaveData(db.Data);
                }
            }
        }

        /// <summary>
        /// Return test from cache
        /// </summary>
        /// <param name="testName"></param>
        internal DataTest GetTest(string testName)
        {
            // Returns the first test whose Name equals testName, or null when none matches or the
            // list is empty.
            if (Data.Tests.Count > 0)
            {
                return Data.Tests.FirstOrDefault(x => x.Name == testName);
            }
            return null;
        }

        internal void SetMaxXAxis(RadCartesianChart chart, out double minimum, out double maximum)
        {
            // Starting at 0 to 100 means a chart whose name appears on no page keeps that range.
            minimum = 0;
            maximum = 100;

            // Every page is scanned and each match overwrites the outputs, so the last page
            // containing the name wins. With the defaults, a chart named ChartFrictionAngle gives
            // 20 and 50.
            foreach (var pageOverlay in Data.PagesOverlay)
            {
                // chart.Name is the control's Name, so the control must be named exactly like a
                // chart in PagesOverlay to receive its default.
                var chartDef = pageOverlay.Charts.FirstOrDefault(x => x.Name == chart.Name);
                if (chartDef != null)
                {
                    minimum = chartDef.HorDefaultMin;
                    maximum = chartDef.HorDefaultMax;
                }
            }
        }

        internal void SaveWater(bool isWater)
        {
            // The flag is stored on this instance's model, then passed to SaveData, followed by a
            // chart cache reset; MainViewModel.ShowWater is not changed here.
            Data.Water = isWater;
            SaveData(Data);
            Box.ResetChartCache(true);
        }

        /// <summary>
        /// Physically delete the Graph.json
        /// </summary>
        internal static void JsonDelete()
        {
            // Rebuilt locally because the method is static, with the same path as the instance
            // field. After deletion, the next DataChart construction takes the missing-file branch
            // and starts from JsonCreate defaults.
            string FileName = Path.Combine(ReportDataSource.SiteFolder, "Graphs.json");
            if (File.Exists(FileName))
                File.Delete(FileName);
            // The cache reset runs even when no file existed.
            Box.ResetChartCache(true);
        }

        internal static void GetHorRange(string name, out double min, out double max)
        {
            // A fixed table independent of Graphs.json. Names are compared exactly, including
            // case, and any unlisted name gets 0 to 100. For example, ChartSoilDensity gives 1000
            // and 3000, and ChartPorePressureIndex gives -0.5 and 1.5.
            switch (name)
            {
                case "ChartCorrectedReadings":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartCorrectedCReadings":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartBulkUnitWeight":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartMaterialIndex":
                    {
                        min = 0.1;
                        max = 10;
                        break;
                    }
                case "ChartHorizontalStressIndex":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartDilatometerModulus":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartPorePressureIndex":
                    {
                        min = -0.5;
                        max = 1.5;
                        break;
                    }
                case "ChartMaterialIndex2":
                    {
                        min = 0.1;
                        max = 10;
                        break;
                    }
                case "ChartSBTProfile":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartConstrainedModulus":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartShearStrenght":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartFrictionAngle":
                    {
                        min = 20;
                        max = 50;
                        break;
                    }
                case "ChartHorizontalStressIndex2":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartShearWaveVelocity":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartOVERCONSOLIDATION":
                    {
                        min = 0;
                        max = 10;
                        break;
                    }
                case "ChartPreConsolidationPressure":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartEarthPressureCoefficient":
                    {
                        min = 0;
                        max = 10;
                        break;
                    }
                case "ChartHorizontalEffectiveStress":
                    {
                        min = 0;
                        max = 200;
                        break;
                    }
                case "ChartSBTProfile2":
                    {
                        min = 0.1;
                        max = 10;
                        break;
                    }
                case "ChartSBTChart":
                    {
                        min = 0.05;
                        max = 10;
                        break;
                    }
                case "ChartVs":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartSoilDensity":
                    {
                        min = 1000;
                        max = 3000;
                        break;
                    }
                case "ChartMaxShearMod":
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
                case "ChartVp":
                    {
                        min = 0;
                        max = 1000;
                        break;
                    }
                default:
                    {
                        min = 0;
                        max = 100;
                        break;
                    }
            }
        }

        internal static void SaveAbs(bool showZabs)
        {
            // Loads a fresh instance, sets ShowZabs and hands the model to SaveData; no view model
            // or cache is touched.
            DataChart db = new DataChart();
            db.Data.ShowZabs = showZabs;
            db.SaveData(db.Data);
        }

        internal static bool? ShowAbs()
        {
            // Returns false on every call without building a DataChart, so Graphs.json is not
            // read.
            return false;
        }


        /// <summary>
        /// Return if automatic mode is active
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="tab"></param>
        /// <param name="isOverlay"></param>
        /// <returns></returns>
        internal static bool IsVerticalAxisDefault(string folderName, int tab, bool isOverlay = false)
        {
            // Every lookup below sits inside the try. A null Tabs list, a tab number missing from
            // Tabs, or a null Charts list throws and ends in false from the catch.
            try
            {
                // Non-overlay mode looks up the cached test named folderName. An empty or missing
                // Tests list falls through to the final true.
                if (!isOverlay)
                {
                    DataChart db = new DataChart();
                    if (db.Data != null &&
                       db.Data.Tests != null &&
                       db.Data.Tests.Count > 0)
                    {
                        //get test from cache
                        var thisTest = db.Data.Tests.FirstOrDefault(x => x.Name == folderName);
                        // A test that is not in the cache counts as automatic.
                        if (thisTest == null) return true;

                        //get tab
                        var dataTab = db.Data.Tabs.FirstOrDefault(x => x.numTab == tab);
                        // Only the first chart listed for the tab decides the result. An empty
                        // GraphName gives a null name, which matches only a chart without a Name.
                        var name = dataTab.GraphName.FirstOrDefault();
                        var chart = thisTest.Charts.FirstOrDefault(x => x.Name == name);
                        // Both stored Y limits rounding to 0 means automatic. Math.Round rounds
                        // halves to even by default, so MinYAct 0.5 and MaxYAct -0.4 both round to
                        // 0 and give true, while MaxYAct 12 does not.
                        if (chart != null && chart.Size != null && Math.Round(chart.Size.MinYAct, 0) == 0 && Math.Round(chart.Size.MaxYAct, 0) == 0)
                            return true;

                        // Reached with a chart and Size only when at least one limit rounds away
                        // from 0, so that limit is non-zero and the answer is false. A missing
                        // chart or Size reaches the true below.
                        if (chart != null && chart.Size != null)
                            if (chart.Size.MinYAct != 0 || chart.Size.MaxYAct != 0)
                                return false;
                        return true;
                    }
                }
                else
                {
                    // Overlay mode applies the same rules to the page named folderName in
                    // PagesOverlay instead of a cached test. Pages built by JsonCreate leave Y at
                    // 0, so their charts report automatic.
                    DataChart db = new DataChart();
                    if (db.Data != null &&
                       db.Data.PagesOverlay != null &&
                       db.Data.PagesOverlay.Count > 0)
                    {
                        //get overlay page
                        var thisTest = db.Data.PagesOverlay.FirstOrDefault(x => x.Name == folderName);
                        if (thisTest == null) return true;

                        //get tab
                        var dataTab = db.Data.Tabs.FirstOrDefault(x => x.numTab == tab);
                        var name = dataTab.GraphName.FirstOrDefault();
                        var chart = thisTest.Charts.FirstOrDefault(x => x.Name == name);
                        if (chart != null && chart.Size != null && Math.Round(chart.Size.MinYAct, 0) == 0 && Math.Round(chart.Size.MaxYAct, 0) == 0)
                            return true;

                        if (chart != null && chart.Size != null)
                            if (chart.Size.MinYAct != 0 || chart.Size.MaxYAct != 0)
                                return false;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookups reports false, unlike the missing-test and
                // missing-page cases, which report true.
                return false;
            }
            // Reached when the model, its Tests or its PagesOverlay is null or empty for the
            // chosen mode.
            return true;
        }
    }

    /// <summary>
    /// The shape of Graphs.json as Newtonsoft.Json reads it. Nullable members let the constructor
    /// tell a value missing from an older file (null) from a stored false.
    /// </summary>
    public class DataChartModel
    {
        public int JsonPlotVersion { get; set; }
        public WSize WinSize { get; set; }
        public bool? Water { get; set; }
        public bool? ShowZabs { get; set; }
        public int? ChartTitleLineNumber { get; set; }
        public int? ChartReportTitleNumber { get; set; }
        public bool? IsColoredPoint { get; set; }
        public List<Page> PagesOverlay { get; set; }
        public List<DataTest> Tests { get; set; }
        public List<DataTab> Tabs { get; set; }
        public string ReportPathName  { get; set; }
        public string ExcelReportFilePathName { get; set; }
    }

    /// <summary>
    /// Maps a tab number to its ordered chart names; IsVerticalAxisDefault uses only the first
    /// name.
    /// </summary>
    public class DataTab
    {
        public int numTab { get; set; }
        public List<string> GraphName { get; set; }
    }

    /// <summary>
    /// Cached state of one test's charts, found by Name in GetTest, ClearTest and
    /// IsVerticalAxisDefault.
    /// </summary>
    public class DataTest
    {
        public string Name { get; set; }
        public List<Chart> Charts { get; set; }
    }

    /// <summary>
    /// One chart entry, used both in overlay pages and in cached tests. Name links it to tab lists
    /// and to RadCartesianChart.Name.
    /// </summary>
    public class Chart
    {
        public string Name { get; set; }
        public ChartSize Size { get; set; }
        public Zoom Zoom { get; set; }
        public VerticalVisibleRange VerticalVisibleRange { get; set; }
        public HorizontalVisibleRange HorizontalVisibleRange { get; set; }
        /// <summary>
        /// Horizontal default range returned by SetMaxXAxis for a chart with this Name.
        /// </summary>
        public double HorDefaultMin { get; set; }
        public double HorDefaultMax { get; set; }
    }

    public class Zoom
    {
        public double HorZoomStart { get; set; }
        public double HorZoomEnd { get; set; }
        public double VertZoomStart { get; set; }
        public double VertZoomEnd { get; set; }
    }

    /// <summary>
    /// IsVerticalAxisDefault reads MinYAct and MaxYAct both rounding to 0 as an automatic vertical
    /// axis.
    /// </summary>
    public class ChartSize
    {
        public double MinYDefault { get; set; }
        public double MaxYDefault { get; set; }
        public double MinYAct { get; set; }
        public double MaxYAct { get; set; }
        public double MinXDefault { get; set; }
        public double MaxXDefault { get; set; }
        public double MinXAct { get; set; }
        public double MaxXAct { get; set; }
        public string Tipo { get; set; }
    }

    public class VerticalVisibleRange
    {
        public double From { get; set; }
        public double To { get; set; }
    }

    public class HorizontalVisibleRange
    {
        public double From { get; set; }
        public double To { get; set; }
    }

    public class WSize
    {
        public double? Width { get; set; }
        public double? Height { get; set; }
    }

    /// <summary>
    /// An overlay page; Name is the key IsVerticalAxisDefault matches against folderName in overlay
    /// mode.
    /// </summary>
    public class Page
    {
        public string Name { get; set; }
        public List<Chart> Charts { get; set; }
    }
}
