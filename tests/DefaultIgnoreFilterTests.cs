using System.Linq;
using ScanDataLib;
using TorveTra;
using Xunit;

namespace DefaultFilters.Tests
{
    public class DefaultIgnoreFilterTests
    {
        // Local minima at columns 2 (4), 5 (1), 8 (6) and 11 (7) inside the region 1 to 13.
        static readonly float[] Profile = { 10, 10, 4, 10, 10, 1, 10, 10, 6, 10, 10, 7, 10, 10 };
        const int START_COL = 1;
        const int END_COL = 13;

        static ScanData RegionScan(SensorPosition sensor_position)
        {
            ScanData scan = new ScanData(3, Profile.Length, 300000, 290000, (int)sensor_position);
            for (int row = 0; row < scan.Rows; row++)
            {
                for (int column = 0; column < Profile.Length; column++)
                {
                    scan.SetDataPoint(row, column, Profile[column]);
                }
            }
            return scan;
        }

        static ScanData Fit(SensorPosition sensor_position, int type, ScanResult result)
        {
            ScanRecipe recipe = new ScanRecipe { m_ignore_threshold = 0 };
            return DefaultIgnoreFilter.CurveFitting(recipe, result, RegionScan(sensor_position), START_COL, END_COL, 0, 2, type);
        }

        [Fact]
        public void LinearInterpolation_fills_each_row_with_a_straight_line()
        {
            ScanData scan = new ScanData(2, 5, 300000, 290000, 0);
            for (int row = 0; row < 2; row++)
            {
                scan.SetDataPoint(row, 0, 2);
                scan.SetDataPoint(row, 4, 6);
            }

            DefaultIgnoreFilter.LinearInterpolation(scan, 0, 4, 0, 1);

            for (int row = 0; row < 2; row++)
            {
                Assert.Equal(new float[] { 2, 3, 4, 5, 6 }, Enumerable.Range(0, 5).Select(column => scan.GetDataPoint(row, column)));
            }
        }

        /// <summary>
        /// Green lasers with threshold 0 merge the lowest minimum (1 at column 5) into the one
        /// before it, so each row's curve runs through the anchors 1 and 13 and the minima at 2,
        /// 8 and the last one at 11; the expected values are those of the line, the least-squares
        /// cubic through the five points and the natural cubic spline through them.
        /// </summary>
        [Theory]
        [InlineData(1, 4.0, 5.0, 8.5)]
        [InlineData(2, 5.4543, 1.8499, 9.2910)]
        [InlineData(3, 4.0, 0.5199, 8.2301)]
        public void CurveFitting_fits_every_row_through_the_kept_minima_and_records_them(int type, double at_column_2, double at_column_5, double at_column_12)
        {
            ScanResult result = new ScanResult();
            ScanData scan = Fit(SensorPosition.GreenLasers, type, result);

            for (int row = 0; row <= 2; row++)
            {
                Assert.Equal(at_column_2, scan.GetDataPoint(row, 2), 3);
                Assert.Equal(at_column_5, scan.GetDataPoint(row, 5), 3);
                Assert.Equal(at_column_12, scan.GetDataPoint(row, 12), 3);
            }
            MinimumLocation[][] rows = Assert.Single(result.m_minimum_positions[(int)SensorPosition.GreenLasers]).ToArray();
            Assert.Equal(3, rows.Length);
            Assert.All(rows, minima => Assert.Equal(new[] { 1, 2, 8, 11, 13 }, minima.Select(m => m.m_column_index)));
            Assert.Empty(result.m_minimum_positions[(int)SensorPosition.RedLasers]);
        }

        [Fact]
        public void CurveFitting_on_red_lasers_merges_the_minima_at_or_above_the_cutoff()
        {
            // With threshold 0 the cutoff is the third lowest minimum, 6, so column 8 merges into
            // column 5 and the line runs from 1 at column 5 to 7 at column 11.
            ScanResult result = new ScanResult();
            ScanData scan = Fit(SensorPosition.RedLasers, 1, result);

            Assert.Equal(4f, scan.GetDataPoint(2, 8), 3);
            Assert.All(Assert.Single(result.m_minimum_positions[(int)SensorPosition.RedLasers]),
                minima => Assert.Equal(new[] { 1, 2, 5, 11, 13 }, minima.Select(m => m.m_column_index)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void CurveFitting_fits_a_row_without_minima_through_the_two_anchors(int type)
        {
            // The profile column * column rises over the whole region, so no row has a minimum.
            ScanData scan = new ScanData(1, Profile.Length, 300000, 290000, (int)SensorPosition.GreenLasers);
            for (int column = 0; column < Profile.Length; column++)
            {
                scan.SetDataPoint(0, column, column * column);
            }
            ScanResult result = new ScanResult();

            DefaultIgnoreFilter.CurveFitting(new ScanRecipe { m_ignore_threshold = 0 }, result, scan, START_COL, END_COL, 0, 0, type);

            Assert.Equal(57f, scan.GetDataPoint(0, 5), 3);
            Assert.Equal(new[] { 1, 13 }, Assert.Single(Assert.Single(result.m_minimum_positions[(int)SensorPosition.GreenLasers])).Select(m => m.m_column_index));
        }

        [Fact]
        public void CurveFitting_with_an_unknown_type_leaves_the_rows_unchanged()
        {
            ScanData scan = Fit(SensorPosition.GreenLasers, 4, new ScanResult());

            for (int row = 0; row <= 2; row++)
            {
                Assert.Equal(Profile, Enumerable.Range(0, Profile.Length).Select(column => scan.GetDataPoint(row, column)));
            }
        }
    }
}
