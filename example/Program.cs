// Does the host's part for the plug-in: builds the settings, finds and creates the factories,
// makes scans from simple formulas, runs the ignore filter and each filter, stores and rebuilds
// the recipes and results, and draws the results on the console. Under Mono it stops at the
// first GetFilter, because the filters hold WPF types.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using BytewiseSetting;
using PluginUtil;
using ScanDataLib;
using TorveTra;

namespace FilterHost
{
    class Program
    {
        const int COLUMNS = Util.Util.ENCODER_TICKS_PER_REVOLUTION;

        class SharedData : IExtraSharedData
        {
            private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();

            public object GetData(string key)
            {
                object data;
                return m_data.TryGetValue(key, out data) ? data : null;
            }

            public void SetData(string key, object data)
            {
                m_data[key] = data;
            }
        }

        class ConsoleDraw : IProcessingResultDraw
        {
            public void AddResultIndicator(double angle, double radius, bool selected)
            {
                Console.WriteLine($"    draw: indicator at {angle:F1} deg, {radius:F0}");
            }

            public double GetAverageRadius()
            {
                return 280000;
            }

            public void DrawDashedCircle(Color color, int width, double radius)
            {
                Console.WriteLine($"    draw: dashed circle, radius {radius:F0}");
            }

            public void DrawLine(Color color, int width, double angle_1, double radius_1, double angle_2, double radius_2)
            {
                // A trace has a line per sample; only the first is shown.
                if (angle_1 == 0)
                {
                    Console.WriteLine($"    draw: trace from {angle_1:F1} deg, {radius_1:F0} to {angle_2:F1} deg, {radius_2:F0}, ...");
                }
            }
        }

        static void Main()
        {
            // 1. The settings the host hands to CreatePlugin, and a test region per filter.
            BytewiseSettingsTemplateImp settings = new BytewiseSettingsTemplateImp
            {
                Units = "mm", FilterWindowDegree = false, EnableMotors = true,
                DetectionAlgorithm = 1, SidewallFilterLevel = "medium", BulgeFilterRadius = 20000, DentFilterRadius = 20000,
                BulgeLimit1 = 500, BulgeLimit2 = 1000, DentLimit1 = 500, DentLimit2 = 1000,
                LROHarmonics = 4, LROLimit1 = 500, LROLimit2 = 1000, WBLimit1 = 1000, WBLimit2 = 2000,
                TreadFilterLevel = "medium", RROHarmonics = 4, RROLimit1 = 1000, RROLimit2 = 2000,
                TBRadius = 20000, TBLimit1 = 1000, TBLimit2 = 2000,
                C_Limit1_Low = 2000, C_Limit2_Low = 4000, C_Limit1_High = 2000, C_Limit2_High = 4000,
                SW_Limit1_High = 1000, SW_Limit2_High = 2000, SW_Limit1_Low = 1000, SW_Limit2_Low = 2000
            };
            Dictionary<FilterDataType, TestRegionLocation> regions = new Dictionary<FilterDataType, TestRegionLocation>
            {
                { FilterDataType.Sidewall, new TestRegionLocation { m_radial_start = 280000, m_radial_end = 320000 } },
                { FilterDataType.Tread, new TestRegionLocation { m_radial_start = 10000, m_radial_end = 90000, m_tread_spindle_offset = 280000 } },
                { FilterDataType.Aggregate, new TestRegionLocation { m_radial_start = 0, m_radial_end = 150000 } }
            };
            Console.WriteLine("Settings: " + settings.Units + ", detection algorithm " + settings.DetectionAlgorithm);

            // 2. The factories: every type of the plug-in that implements the creator interface.
            List<IFilterFactory> factories = new List<IFilterFactory>();
            foreach (Type type in LoadableTypes(typeof(DefaultIgnoreFilter).Assembly))
            {
                if (type.GetInterfaces().Contains(typeof(IGeo360FactoryPluginCreator<IFilterFactory>)))
                {
                    IGeo360FactoryPluginCreator<IFilterFactory> creator = (IGeo360FactoryPluginCreator<IFilterFactory>)Activator.CreateInstance(type, true);
                    IFilterFactory factory = creator.CreatePlugin(settings);
                    factories.Add(factory);
                    Console.WriteLine($"Factory {type.Name}: type {factory.GetFilterType()}, position {factory.GetFilterPos()}");
                }
            }

            // 3. Scans: sidewalls with a bulge and a dent, a tread with grooves, the two width lasers.
            Dictionary<FilterDataType, ScanData[]> scans = new Dictionary<FilterDataType, ScanData[]>
            {
                { FilterDataType.Sidewall, new[] { SidewallScan(0), SidewallScan(1) } },
                { FilterDataType.Tread, new[] { TreadScan() } },
                { FilterDataType.Aggregate, new[] { WidthScan(SensorPosition.RedLasers, 120000), WidthScan(SensorPosition.GreenLasers, 20000) } }
            };
            Console.WriteLine($"Scans: {COLUMNS} columns; sidewall {scans[FilterDataType.Sidewall][0].Rows} rows, tread {scans[FilterDataType.Tread][0].Rows} rows");

            // 4. An ignore region of the sensor 1 sidewall, replaced by a cubic spline.
            ScanResult scan_result = new ScanResult();
            DefaultIgnoreFilter.CurveFitting(new ScanRecipe { m_ignore_threshold = 0.3 }, scan_result, SidewallScan(1), 100, 140, 6, 8, 3);
            foreach (MinimumLocation[] row in scan_result.m_minimum_positions[1].Last())
            {
                Console.WriteLine($"Ignore region minima, row {row[0].m_row_index}: columns {string.Join(", ", row.Select(m => m.m_column_index))}");
            }

            // 5. Each filter on its scans.
            foreach (IFilterFactory factory in factories)
            {
                RunFilter(factory, regions[factory.GetFilterPos()], scans[factory.GetFilterPos()]);
            }
        }

        static void RunFilter(IFilterFactory factory, TestRegionLocation region, ScanData[] data)
        {
            IFilter filter = factory.GetFilter();
            Console.WriteLine($"Filter {filter.GetFilterName()} ({filter.GetFilterType()}), up to {filter.GetNumOfProcessingResults()} results");
            EnableOptionalResults(filter);
            filter.SetTestRegion(region);

            List<IProcessingResult> results = new List<IProcessingResult>();
            int sensors = factory.GetFilterPos() == FilterDataType.Sidewall ? 2 : 1;
            for (int sensor = 0; sensor < sensors; sensor++)
            {
                filter.Process(results, data, sensor, 0, "Region 0", new SharedData());
            }

            MemoryStream recipe = new MemoryStream();
            filter.Serialize(recipe);
            recipe.Position = 0;
            IFilter restored = factory.GetFilter();
            restored.Deserialize(recipe);
            Console.WriteLine($"  recipe stored in {recipe.Length} bytes, restored as {restored.GetFilterName()}");

            foreach (ProcessingResult result in results)
            {
                Console.WriteLine($"  {result.m_name} (sensor {result.m_sensor_number}): {result.m_magnitude:F1} at {result.m_x_location:F1} deg, {result.m_y_location:F0}");
                MemoryStream stored = new MemoryStream();
                result.Serialize(stored);
                stored.Position = 0;
                IProcessingResult rebuilt = factory.GetProcessingResult(result.m_processing_result_type);
                rebuilt.Deserialize(stored);
                rebuilt.Draw(new ConsoleDraw(), data[0], results.Count, false, false);
            }
        }

        /// <summary>
        /// Turns on what the recipes leave off, as a user would in the settings controls.
        /// </summary>
        static void EnableOptionalResults(IFilter filter)
        {
            if (filter is DefaultSidewallFilter sidewall)
            {
                sidewall.m_wb_filter_enabled = true;
            }
            if (filter is DefaultTreadFilter tread)
            {
                tread.m_tread_rejection_enabled = true;
                tread.m_tread_bump_filter_enabled = true;
            }
        }

        /// <summary>
        /// The plug-in's types that load here; where WPF is missing, the settings controls don't.
        /// </summary>
        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        /// <summary>
        /// Rows from 350 mm (row 0) to 250 mm; a first-harmonic runout, a bulge at column 200, a
        /// dent at column 700 and a ripple of lettering. Sensor 0 sees the sidewall mirrored.
        /// </summary>
        static ScanData SidewallScan(int sensor)
        {
            ScanData scan = new ScanData(21, COLUMNS, 350000, 250000, sensor);
            double sign = sensor == 0 ? -1 : 1;
            for (int row = 0; row < scan.Rows; row++)
            {
                for (int column = 0; column < COLUMNS; column++)
                {
                    double angle = 2 * Math.PI * column / COLUMNS;
                    double value = 300 * Math.Cos(angle - sensor) + 20 * Math.Sin(2 * Math.PI * column / 8)
                        + sign * (800 * Bump(column, 200) - 600 * Bump(column, 700));
                    scan.SetDataPoint(row, column, (float)value);
                }
            }
            return scan;
        }

        /// <summary>
        /// Radii about 280 mm across a 100 mm tread, with runout, a bump at column 500 and two
        /// grooves 8 mm deep.
        /// </summary>
        static ScanData TreadScan()
        {
            ScanData scan = new ScanData(40, COLUMNS, 100000, 0, 2);
            for (int row = 0; row < scan.Rows; row++)
            {
                bool groove = row % 16 == 7 || row % 16 == 8;
                for (int column = 0; column < COLUMNS; column++)
                {
                    double angle = 2 * Math.PI * column / COLUMNS;
                    double radius = 280000 + 250 * Math.Cos(angle - 1) + 80 * Math.Cos(3 * angle) + 400 * Bump(column, 500) - (groove ? 8000 : 0);
                    scan.SetDataPoint(row, column, (float)radius);
                }
            }
            return scan;
        }

        /// <summary>
        /// A section profile across the rows, highest at row 15.
        /// </summary>
        static ScanData WidthScan(SensorPosition sensor, double peak)
        {
            ScanData scan = new ScanData(31, COLUMNS, 150000, 0, (int)sensor);
            for (int row = 0; row < scan.Rows; row++)
            {
                for (int column = 0; column < COLUMNS; column++)
                {
                    scan.SetDataPoint(row, column, (float)(peak - 40 * (row - 15) * (row - 15)));
                }
            }
            return scan;
        }

        static double Bump(int column, int centre)
        {
            return Math.Exp(-Math.Pow((column - centre) / 8.0, 2));
        }
    }
}
