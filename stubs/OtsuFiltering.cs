// Stand-in for the maker's OtsuFiltering library: finds the tread surface of a scan by Otsu's
// threshold, leaving the grooves out.
using System;
using System.Collections.Generic;
using ScanDataLib;

namespace OtsuFiltering
{
    public static class OtsuFiltering
    {
        /// <summary>
        /// Otsu's threshold over the valid samples splits the surface (high) from the grooves
        /// (low). Returns a new scan with each groove sample, widened to sensitivity columns, set
        /// to NaN; null when no threshold splits the samples.
        /// </summary>
        public static ScanData FindTreadSurface(ScanData scan, int sensitivity, IDebug debug)
        {
            List<float> samples = new List<float>();
            for (int row = 0; row < scan.Rows; row++)
            {
                for (int column = 0; column < scan.Columns; column++)
                {
                    float value = scan.GetDataPoint(row, column);
                    if (!float.IsNaN(value))
                    {
                        samples.Add(value);
                    }
                }
            }
            samples.Sort();

            double total = 0;
            foreach (float value in samples)
            {
                total += value;
            }

            // The split with the largest variance between the classes below and above it.
            float threshold = float.NaN;
            double best_variance = -1;
            double low_sum = 0;
            int count = samples.Count;
            for (int i = 1; i < count; i++)
            {
                low_sum += samples[i - 1];
                if (samples[i] == samples[i - 1])
                {
                    continue;
                }
                double low_mean = low_sum / i;
                double high_mean = (total - low_sum) / (count - i);
                double variance = (double)i * (count - i) / ((double)count * count) * (high_mean - low_mean) * (high_mean - low_mean);
                if (variance > best_variance)
                {
                    best_variance = variance;
                    threshold = samples[i];
                }
            }
            if (float.IsNaN(threshold))
            {
                return null;
            }

            ScanData surface = scan.Clone();
            for (int row = 0; row < scan.Rows; row++)
            {
                for (int column = 0; column < scan.Columns; column++)
                {
                    if (scan.GetDataPoint(row, column) < threshold)
                    {
                        for (int offset = -(sensitivity / 2); offset <= sensitivity / 2; offset++)
                        {
                            int wrapped = ((column + offset) % scan.Columns + scan.Columns) % scan.Columns;
                            surface.SetDataPoint(row, wrapped, float.NaN);
                        }
                    }
                }
            }
            debug?.ShowDebugScan("Tread Surface", surface);
            return surface;
        }
    }
}
