// Stand-in for the host's ScanDataLib types that DefaultIgnoreFilter works with: the scan recipe's
// ignore threshold and the minima a scan result records per sensor position.
using System.Collections.Generic;

namespace ScanDataLib
{
    public enum SensorPosition
    {
        RedLasers = 0,
        GreenLasers = 1
    }

    public class ScanRecipe
    {
        public double m_ignore_threshold;
    }

    public class MinimumLocation
    {
        public int m_row_index;
        public int m_column_index;

        public MinimumLocation(int row, int column)
        {
            m_row_index = row;
            m_column_index = column;
        }
    }

    public class ScanResult
    {
        /// <summary>
        /// One list per sensor position; each CurveFitting call adds the minima of its rows.
        /// </summary>
        public List<List<MinimumLocation[]>>[] m_minimum_positions =
        {
            new List<List<MinimumLocation[]>>(),
            new List<List<MinimumLocation[]>>()
        };
    }
}
