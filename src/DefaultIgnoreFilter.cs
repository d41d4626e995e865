using System;
using System.Collections.Generic;
using System.Linq;
using ScanDataLib;
using CalibrationUtil;


namespace TorveTra
{
    public class DefaultIgnoreFilter
    {
        /// <summary>
        /// Replaces, in each row from startRow to endRow inclusive, the cells from startCol up to
        /// endCol - 1 with a straight line. The line runs from the startCol value toward the endCol
        /// value, and the endCol cell itself is never written.
        /// </summary>
        public static ScanData LinearInterpolation(ScanData scanData, int startCol, int endCol, int startRow, int endRow)
        {
            for (int rowCounter = startRow; rowCounter <= endRow; rowCounter++)
            {
                float diff = scanData.GetDataPoint(rowCounter, endCol)
                            - scanData.GetDataPoint(rowCounter, startCol);
                // Example: the start cell holds 2, the end cell holds 6 and they are 4 columns
                // apart, so the slope is 1 and the cells become 2, 3, 4 and 5.
                float slope = diff / (endCol - startCol);
                int interCount = 0;
                for (int colCounter = startCol; colCounter < endCol; colCounter++)
                {
                    scanData.SetDataPoint(rowCounter, startCol + interCount,
                        scanData.GetDataPoint(rowCounter, startCol) + slope * interCount);
                    interCount++;
                }
            }
            return scanData;
        }



        /// <summary>
        /// For each row, finds local minima of the absolute profile value and merges the minima
        /// that the ignore threshold selects. It then fits a curve through the remaining minima and
        /// writes it over startCol..endCol. Type 1 is linear, 2 is polynomial and 3 is cubic
        /// spline; any other type leaves the row unchanged and records no minima for it.
        /// </summary>
        public static ScanData CurveFitting(ScanRecipe recipe, ScanResult scanResult, ScanData scanData, int startCol, int endCol, int startRow, int endRow, int type)
        {
            List<MinimumLocation[]> minLocationArray = new List<MinimumLocation[]>();
            for (int rowCounter = startRow; rowCounter <= endRow; rowCounter++)
            {
                List<double> minimum = new List<double>();
                List<MinimumLocation> minLocation = new List<MinimumLocation>();
                // Each test reads the neighbours colCounter - 1 and colCounter + 1, so startCol
                // must be at least 1 and endCol must be a valid column.
                for (int colCounter = startCol; colCounter < endCol; colCounter++)
                    if (Math.Abs(scanData.GetDataPoint(rowCounter, colCounter - 1)) > Math.Abs(scanData.GetDataPoint(rowCounter, colCounter))
                        && Math.Abs(scanData.GetDataPoint(rowCounter, colCounter)) <= Math.Abs(scanData.GetDataPoint(rowCounter, colCounter + 1)))
                    {
                        // The signed value is stored even though the comparison above uses
                        // magnitudes.
                        minimum.Add(scanData.GetDataPoint(rowCounter, colCounter));
                        minLocation.Add(new MinimumLocation(rowCounter, colCounter));
                    }

                List<double> sortedMin = minimum.ToList();
                sortedMin.Sort();

                // sortedMin is ascending and the cutoff index is Count * threshold / 2; for
                // example 10 minima with threshold 0.4 give index 2. A selected minimum takes the
                // previous minimum's column, so the dedup step below drops it. The first and last
                // minima are never reassigned.
                for (int i = 0; i < minimum.Count - 1; i++)
                {
                    // Green lasers merge minima at or below the cutoff; red lasers use 1 -
                    // threshold and merge minima at or above it.
                    if (scanData.SensorPosition == (int)SensorPosition.GreenLasers && minimum[i] <= sortedMin[(int)(sortedMin.Count * recipe.m_ignore_threshold / 2)] && i > 0)
                        minLocation[i].m_column_index = minLocation[i - 1].m_column_index;
                    else if (scanData.SensorPosition == (int)SensorPosition.RedLasers && minimum[i] >= sortedMin[(int)(sortedMin.Count * Math.Abs(1 - recipe.m_ignore_threshold) / 2)] && i > 0)
                        minLocation[i].m_column_index = minLocation[i - 1].m_column_index;
                }


                //Ignore repeated Minimum Location
                List<MinimumLocation> tempLoc = new List<MinimumLocation>();
                // A row with no local minima is fitted through the two anchors alone.
                if (minLocation.Count == 0 || minLocation[0].m_column_index != startCol)
                    tempLoc.Add(new MinimumLocation(rowCounter, startCol));

                // An entry is kept only when the next entry's column differs, so a run of merged
                // minima collapses to one point; the last minimum is never merged and is kept.
                for (int i = 0; i < minLocation.Count() - 1; i++)
                {
                    if (minLocation[i].m_column_index != minLocation[i + 1].m_column_index
                        && Math.Abs(minLocation[i].m_column_index - minLocation[i + 1].m_column_index) > 0)
                    {
                        tempLoc.Add(minLocation[i]);
                    }
                }
                if (minLocation.Count > 0)
                    tempLoc.Add(minLocation[minLocation.Count - 1]);

                // Anchoring both ends makes the fitted curve span the whole startCol..endCol
                // range.
                if (minLocation.Count == 0 || minLocation[minLocation.Count - 1].m_column_index != endCol)
                    tempLoc.Add(new MinimumLocation(rowCounter, endCol));

                double[] minimums = new double[tempLoc.Count()];
                double[] minPositions = new double[tempLoc.Count()];

                for (int i = 0; i < tempLoc.Count(); i++)
                {
                    minimums[i] = scanData.GetDataPoint(rowCounter, tempLoc[i].m_column_index);
                    minPositions[i] = tempLoc[i].m_column_index;
                }
                // Types 1 and 2 record their points and continue to the next row, so only type 3
                // reaches the cubic spline code below.
                switch (type)
                {
                    case 1: scanData = SplineLinearFit(scanData, minimums, minPositions, rowCounter); 
                            minLocationArray.Add(tempLoc.ToArray());continue;
                    case 2: scanData = SplinePolynomialLeastSquaresFit(scanData, minimums, minPositions, rowCounter, startCol, endCol); 
                            minLocationArray.Add(tempLoc.ToArray());continue;
                    case 3: break;
                    default: continue;
                }

                // The spline passes through every retained minimum, using column positions as
                // knots.
                double[] coef = Calibration.CubicSplineThroughPoints(minPositions, minimums);

                scanData = SplineCubicFit(scanData, minPositions, coef, rowCounter, startCol, endCol);

                List<MinimumLocation> minLocations = new List<MinimumLocation>();
                for (int i = 0; i < minPositions.Length; i++)
                {
                    // The knots come from integer column indices, so this cast does not lose
                    // precision.
                    minLocations.Add(new MinimumLocation(rowCounter, (int)minPositions[i]));
                }
                minLocationArray.Add(minLocations.ToArray());
            }
            // Minima of all processed rows are appended as one entry under this sensor position on
            // each call.
            scanResult.m_minimum_positions[scanData.SensorPosition].Add(minLocationArray);

            return scanData;
        }

        /// <summary>
        /// Applies cubic spline interpolation to the given Scandata object.
        /// </summary>
        /// <param name="scanData">ScanData object on which interpolation has to be applied.</param>
        /// <param name="knot">Array of cordinates to locate points.</param>
        /// <param name="coef">Spline coefficients for the knots.</param>
        /// <param name="row">Row index at which points has to be interpolated.</param>
        /// <param name="startCol">Starting coordinate.</param>
        /// <param name="endCol">Ending coordinate.</param>
        /// <returns></returns>
        public static ScanData SplineCubicFit(ScanData scanData, double[] knot, double[] coef, int row, int startCol, int endCol)
        {
            // endCol is exclusive here, unlike in the linear fit.
            for (int j = startCol; j < endCol; j++)
            {
                scanData.SetDataPoint(row, j, (float)Calibration.EvalCubicSpline(j, knot, coef));
            }
            return scanData;
        }

        /// <summary>
        /// Calculates linear spline through the points specified and applies through the entire Scandata passed
        /// </summary>
        /// <param name="scanData">Scandata on which linear interpolation has to be applied.</param>
        /// <param name="minimums">Point values.</param>
        /// <param name="minPositions">Column positions of the points.</param>
        /// <param name="row">Row on which linear interpolation is to be applied.</param>
        /// <returns></returns>
        public static ScanData SplineLinearFit(ScanData scanData, double[] minimums, double[] minPositions, int row)
        {
            // Each segment is written inclusive at both ends, so a shared knot is written twice
            // with the same value.
            for (int item = 0; item < minPositions.Count() - 1; item++)
            {
                float from = (float)minimums[item];
                // The gap is cast to int before dividing, and the knots are whole columns, so the
                // slope is exact per column.
                float slope = ((float)minimums[item + 1] - from) / (int)(minPositions[item + 1] - minPositions[item]);
                for (int colCounter = (int)minPositions[item]; colCounter <= (int)minPositions[item + 1]; colCounter++)
                {
                    scanData.SetDataPoint(row, colCounter, from + (float)(slope * (colCounter - minPositions[item])));
                }
            }
            return scanData;
        }

        /// <summary>
        /// Applies polynomial function to the given Scandata object to do  curve fitting.
        /// </summary>
        /// <param name="scanData">Scandata on which curve fitting has to be performed.</param>
        /// <param name="minimums">Minimum values through which the polynomial is fitted.</param>
        /// <param name="minPositions">Column positions of the minimum values.</param>
        /// <param name="row">Row on which polynomial counstruction has to be applied.</param>
        /// <param name="startCol">Start index for polynomial construction.</param>
        /// <param name="endCol">Ending index for polynomial construction.</param>
        /// <returns></returns>
        public static ScanData SplinePolynomialLeastSquaresFit(ScanData scanData, double[] minimums, double[] minPositions, int row, int startCol, int endCol)
        {
            int polynomialSize;

            // The degree is capped at 3. With 4 or fewer points the degree is n - 1, so the
            // polynomial passes through every point; for example, 3 points give a quadratic.
            if (minPositions.Length > 4)
                polynomialSize = 3;
            else
                polynomialSize = minPositions.Length - 1;

            double[] c = leastsquares.buildpolynomialleastsquares(minPositions, minimums, minPositions.Length, polynomialSize);
            for (int colCounter = startCol; colCounter < endCol; colCounter++)
            {
                float y = 0;
                for (int j = 0; j <= polynomialSize; j++)
                {
                    // c[j] is the coefficient of x^j, evaluated at the column index.
                    y += (float)(c[j] * (Math.Pow(colCounter, j)));
                }
                scanData.SetDataPoint(row, colCounter, y);
            }
            return scanData;
        }
    }
}
