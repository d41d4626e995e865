// Stand-in for the host's ScanDataLib.ScanData: a grid of laser samples, Rows radial tracks by
// Columns equal angle steps over one revolution (column 0 at 0 degrees), and the processing the
// filters call on it. An invalid sample is NaN and is left out; along a row, windows wrap around.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScanDataLib
{
    public class ScanData : IDisposable
    {
        /// <summary>
        /// The rebuilt row with the largest peak-to-peak, and the harmonics it was rebuilt from.
        /// </summary>
        public class HarmonicInfo
        {
            public float max_value;
            public int max_value_index;
            public int max_value_track;
            public float[] waveform;
            public Harmonic[] harmonics;
        }

        private float[,] m_data;

        public int Rows { get; private set; }
        public int Columns { get; private set; }
        /// <summary>
        /// Radial position of row 0.
        /// </summary>
        public double Y1 { get; private set; }
        /// <summary>
        /// Radial position of the last row.
        /// </summary>
        public double Y2 { get; private set; }
        public int SensorPosition { get; private set; }

        public ScanData(int rows, int columns, double y1, double y2, int sensor_position)
        {
            m_data = new float[rows, columns];
            Rows = rows;
            Columns = columns;
            Y1 = y1;
            Y2 = y2;
            SensorPosition = sensor_position;
        }

        public void Dispose()
        {
            m_data = null;
        }

        public float GetDataPoint(int row, int column)
        {
            return m_data[row, column];
        }

        public void SetDataPoint(int row, int column, float value)
        {
            m_data[row, column] = value;
        }

        #region Geometry and copies
        public double ConvertRadialPosToRow(double radial_pos)
        {
            return Rows > 1 ? (radial_pos - Y1) * (Rows - 1) / (Y2 - Y1) : 0;
        }

        public double ConvertRowToRadialPos(int row)
        {
            return Rows > 1 ? Y1 + (Y2 - Y1) * row / (Rows - 1) : Y1;
        }

        public double ConvertColumnToAnglePos(int column)
        {
            return column * 360.0 / Columns;
        }

        public double ConvertAnglePosToColumn(double angle)
        {
            return angle * Columns / 360.0;
        }

        public ScanData CreateSubData(int row, int row_count, int column, int column_count)
        {
            ScanData sub = new ScanData(row_count, column_count, ConvertRowToRadialPos(row), ConvertRowToRadialPos(row + row_count - 1), SensorPosition);
            for (int r = 0; r < row_count; r++)
            {
                for (int c = 0; c < column_count; c++)
                {
                    sub.m_data[r, c] = m_data[row + r, column + c];
                }
            }
            return sub;
        }

        public ScanData Clone()
        {
            ScanData copy = new ScanData(Rows, Columns, Y1, Y2, SensorPosition);
            copy.m_data = (float[,])m_data.Clone();
            return copy;
        }

        /// <summary>
        /// Each output row is the mean of rows_per_track consecutive rows.
        /// </summary>
        public ScanData RowReduction(int rows_per_track)
        {
            ScanData reduced = new ScanData(Rows / rows_per_track, Columns, Y1, Y2, SensorPosition);
            for (int r = 0; r < reduced.Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    reduced.m_data[r, c] = Mean(Enumerable.Range(r * rows_per_track, rows_per_track).Select(row => m_data[row, c]));
                }
            }
            return reduced;
        }

        /// <summary>
        /// One row; each column is the mean of its count highest valid samples, so the grooves
        /// are left out.
        /// </summary>
        public ScanData SingleRowReduction(int count)
        {
            ScanData reduced = new ScanData(1, Columns, Y1, Y2, SensorPosition);
            for (int c = 0; c < Columns; c++)
            {
                reduced.m_data[0, c] = Mean(Valid(Enumerable.Range(0, Rows).Select(row => m_data[row, c])).OrderByDescending(v => v).Take(count));
            }
            return reduced;
        }

        /// <summary>
        /// One column; each row is the mean of its valid samples.
        /// </summary>
        public ScanData SingleColumnReduction()
        {
            ScanData reduced = new ScanData(Rows, 1, Y1, Y2, SensorPosition);
            for (int r = 0; r < Rows; r++)
            {
                reduced.m_data[r, 0] = Mean(Enumerable.Range(0, Columns).Select(c => m_data[r, c]));
            }
            return reduced;
        }

        /// <summary>
        /// The row and value of the largest sample of a one-column scan.
        /// </summary>
        public Tuple<int, float> CalculateSingleColumnMaxValue()
        {
            int max_row = 0;
            float max_value = float.NaN;
            for (int r = 0; r < Rows; r++)
            {
                if (float.IsNaN(max_value) || m_data[r, 0] > max_value)
                {
                    max_row = r;
                    max_value = m_data[r, 0];
                }
            }
            return Tuple.Create(max_row, max_value);
        }

        public float[] GetWaveformData()
        {
            return m_data.Cast<float>().ToArray();
        }

        public float Average()
        {
            return Mean(m_data.Cast<float>());
        }

        public ScanData SubtractData(ScanData other)
        {
            ScanData difference = Clone();
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    difference.m_data[r, c] -= other.m_data[r, c];
                }
            }
            return difference;
        }

        public void ScaleInPlace(float factor)
        {
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    m_data[r, c] *= factor;
                }
            }
        }
        #endregion

        #region Filters
        public void MedianFilterRows(int size)
        {
            m_data = Filtered((r, c) => Median(RowWindow(r, c, size)));
        }

        /// <summary>
        /// Median over a size x size block; rows are clamped at the edges.
        /// </summary>
        public void MedianFilter(int size)
        {
            m_data = Filtered((r, c) => Median(Enumerable.Range(r - size / 2, size)
                .SelectMany(row => RowWindow(Math.Min(Math.Max(row, 0), Rows - 1), c, size))));
        }

        public void MeanFilterRowsInPlaceWrap(int size)
        {
            m_data = Filtered((r, c) => Mean(RowWindow(r, c, size)));
        }

        /// <summary>
        /// Each NaN takes the nearest valid sample before it in its row (a row's first samples
        /// take its last valid one).
        /// </summary>
        public void FlatFillInvalids()
        {
            for (int r = 0; r < Rows; r++)
            {
                float last = float.NaN;
                for (int c = 0; c < Columns; c++)
                {
                    if (!float.IsNaN(m_data[r, c]))
                    {
                        last = m_data[r, c];
                    }
                }
                for (int c = 0; c < Columns; c++)
                {
                    if (float.IsNaN(m_data[r, c]))
                    {
                        m_data[r, c] = last;
                    }
                    else
                    {
                        last = m_data[r, c];
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each row from only the listed harmonics of its DFT over the columns.
        /// </summary>
        public HarmonicInfo HarmonicFilter(int[] harmonics)
        {
            HarmonicInfo info = null;
            for (int r = 0; r < Rows; r++)
            {
                float[] rebuilt = new float[Columns];
                Harmonic[] row_harmonics = new Harmonic[harmonics.Length];
                for (int h = 0; h < harmonics.Length; h++)
                {
                    double cos_part = 0;
                    double sin_part = 0;
                    for (int c = 0; c < Columns; c++)
                    {
                        if (!float.IsNaN(m_data[r, c]))
                        {
                            double angle = 2 * Math.PI * harmonics[h] * c / Columns;
                            cos_part += m_data[r, c] * Math.Cos(angle) * 2 / Columns;
                            sin_part += m_data[r, c] * Math.Sin(angle) * 2 / Columns;
                        }
                    }
                    for (int c = 0; c < Columns; c++)
                    {
                        double angle = 2 * Math.PI * harmonics[h] * c / Columns;
                        rebuilt[c] += (float)(cos_part * Math.Cos(angle) + sin_part * Math.Sin(angle));
                    }
                    row_harmonics[h] = new Harmonic(harmonics[h], (float)Math.Sqrt(cos_part * cos_part + sin_part * sin_part), (float)(Math.Atan2(sin_part, cos_part) * 180 / Math.PI));
                }
                float max = rebuilt.Max();
                float peak_to_peak = max - rebuilt.Min();
                if (info == null || peak_to_peak > info.max_value)
                {
                    info = new HarmonicInfo { max_value = peak_to_peak, max_value_index = Array.IndexOf(rebuilt, max), max_value_track = r, waveform = rebuilt, harmonics = row_harmonics };
                }
            }
            return info;
        }

        public HarmonicInfo TreadRROFilter(int[] harmonics)
        {
            return HarmonicFilter(harmonics);
        }

        /// <summary>
        /// Max minus min within radius columns to either side.
        /// </summary>
        public Tuple<float, int, int> PeakToPeakFilter(int radius)
        {
            return Strongest((r, c) =>
            {
                List<float> window = RowWindow(r, c, 2 * radius + 1).ToList();
                return window.Count == 0 ? float.NaN : window.Max() - window.Min();
            });
        }

        public Tuple<float, int, int> BulgeFilterShortSide(int radius)
        {
            return SideFilter(radius, 1.0, false);
        }

        public Tuple<float, int, int> DentFilterShortSide(int radius)
        {
            return SideFilter(radius, 1.0, true);
        }

        public Tuple<float, int, int> BulgeFilter7030(int radius)
        {
            return SideFilter(radius, 0.7, false);
        }

        public Tuple<float, int, int> DentFilter7030(int radius)
        {
            return SideFilter(radius, 0.7, true);
        }

        public Tuple<float, int, int> BulgeFilter5050(int radius)
        {
            return SideFilter(radius, 0.5, false);
        }

        public Tuple<float, int, int> DentFilter5050(int radius)
        {
            return SideFilter(radius, 0.5, true);
        }

        /// <summary>
        /// Against the straight line between the samples radius columns to either side.
        /// </summary>
        public Tuple<float, int, int> BulgeFilterLine(int radius)
        {
            return Strongest((r, c) => Sample(r, c) - (Sample(r, c - radius) + Sample(r, c + radius)) / 2);
        }

        public Tuple<float, int, int> DentFilterLine(int radius)
        {
            return Strongest((r, c) => (Sample(r, c - radius) + Sample(r, c + radius)) / 2 - Sample(r, c));
        }

        /// <summary>
        /// For a one-row contour of radii: the row smoothed by a wrapping mean of smoothing
        /// columns, and the perimeter of the closed polygon through those radii.
        /// </summary>
        public Tuple<float, float[]> CalculateCircumference(int smoothing)
        {
            float[] waveform = Enumerable.Range(0, Columns).Select(c => Mean(RowWindow(0, c, smoothing))).ToArray();
            double step = 2 * Math.PI / Columns;
            double perimeter = 0;
            for (int c = 0; c < Columns; c++)
            {
                double r1 = waveform[c];
                double r2 = waveform[(c + 1) % Columns];
                perimeter += Math.Sqrt(r1 * r1 + r2 * r2 - 2 * r1 * r2 * Math.Cos(step));
            }
            return Tuple.Create((float)perimeter, waveform);
        }
        #endregion

        #region Helpers
        private float Sample(int row, int column)
        {
            return m_data[row, ((column % Columns) + Columns) % Columns];
        }

        /// <summary>
        /// The valid samples of size columns centred on the column, wrapping around the row.
        /// </summary>
        private IEnumerable<float> RowWindow(int row, int column, int size)
        {
            return Valid(Enumerable.Range(column - size / 2, size).Select(c => Sample(row, c)));
        }

        private float[,] Filtered(Func<int, int, float> filter)
        {
            float[,] filtered = new float[Rows, Columns];
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    filtered[r, c] = filter(r, c);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Baseline from the means of the radius samples on each side: the higher side (the lower
        /// for a dent) weighs near_weight, the other the rest.
        /// </summary>
        private Tuple<float, int, int> SideFilter(int radius, double near_weight, bool dent)
        {
            return Strongest((r, c) =>
            {
                float left = Mean(Enumerable.Range(1, radius).Select(i => Sample(r, c - i)));
                float right = Mean(Enumerable.Range(1, radius).Select(i => Sample(r, c + i)));
                float near = dent ? Math.Min(left, right) : Math.Max(left, right);
                float far = dent ? Math.Max(left, right) : Math.Min(left, right);
                float rise = Sample(r, c) - (float)(near_weight * near + (1 - near_weight) * far);
                return dent ? -rise : rise;
            });
        }

        /// <summary>
        /// The magnitude, column and row of the place where measure is largest.
        /// </summary>
        private Tuple<float, int, int> Strongest(Func<int, int, float> measure)
        {
            float best = 0;
            int best_column = 0;
            int best_row = 0;
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    float magnitude = measure(r, c);
                    if (magnitude > best)
                    {
                        best = magnitude;
                        best_column = c;
                        best_row = r;
                    }
                }
            }
            return Tuple.Create(best, best_column, best_row);
        }

        private static IEnumerable<float> Valid(IEnumerable<float> samples)
        {
            return samples.Where(v => !float.IsNaN(v));
        }

        private static float Mean(IEnumerable<float> samples)
        {
            List<float> valid = Valid(samples).ToList();
            return valid.Count == 0 ? float.NaN : valid.Average();
        }

        private static float Median(IEnumerable<float> samples)
        {
            List<float> sorted = samples.OrderBy(v => v).ToList();
            if (sorted.Count == 0)
            {
                return float.NaN;
            }
            int middle = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }
        #endregion
    }
}
