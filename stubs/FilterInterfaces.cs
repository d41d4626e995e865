// Stand-in for the host's plug-in API in ScanDataLib: the interfaces the filters, factories and
// result types implement or are handed, and the small types they exchange with the host.
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ScanDataLib
{
    public enum FilterDataType
    {
        Sidewall,
        Tread,
        Aggregate
    }

    public interface IFilter
    {
        void Process(List<IProcessingResult> results, ScanData[] data, int sensor_number, int region_index, string region_name, IExtraSharedData extra_data);
        void SetTestRegion(TestRegionLocation loc);
        string GetFilterType();
        bool SetDebug(IDebug debug);
        UserControl GetUserConfig(int sensor_index);
        bool ValidateUserConfig(out string message);
        void Serialize(Stream s);
        void Deserialize(Stream s);
        string GetFilterName();
        void SetFilterName(string filter_name);
        int GetNumOfProcessingResults();
    }

    public interface IFilterFactory
    {
        IFilter GetFilter();
        FilterDataType GetFilterPos();
        string GetFilterType();
        IProcessingResult GetProcessingResult(string type);
    }

    public interface IProcessingResult
    {
        void Serialize(Stream s);
        void Deserialize(Stream s);
        void Draw(IProcessingResultDraw draw, ScanData scan, int count, bool flipped, bool selected);
    }

    /// <summary>
    /// The host's inspection view; angles are in degrees, radii in microns.
    /// </summary>
    public interface IProcessingResultDraw
    {
        void AddResultIndicator(double angle, double radius, bool selected);
        double GetAverageRadius();
        void DrawDashedCircle(Color color, int width, double radius);
        void DrawLine(Color color, int width, double angle_1, double radius_1, double angle_2, double radius_2);
    }

    /// <summary>
    /// Data the host shares between the filters of one inspection; GetData gives null for a key
    /// that was never set.
    /// </summary>
    public interface IExtraSharedData
    {
        object GetData(string key);
        void SetData(string key, object data);
    }

    public interface IDebug
    {
        void ShowDebugData(string title, double[] x, float[] y);
        void ShowDebugScan(string title, ScanData scan);
    }

    public class TestRegionLocation
    {
        public double m_radial_start;
        public double m_radial_end;
        public double m_tread_spindle_offset;
    }

    public enum MeasurementType
    {
        Bulge,
        Dent,
        LRO,
        LRO_COMP,
        WB,
        RRO,
        RRO_COMP,
        CIRCUMMFERENCE,
        TREAD_BUMP,
        Aggregative
    }

    /// <summary>
    /// One harmonic kept by a harmonic filter: its number, peak amplitude and phase (degrees).
    /// </summary>
    public class Harmonic
    {
        public int m_number;
        public float m_amplitude;
        public float m_phase;

        public Harmonic(int number, float amplitude, float phase)
        {
            m_number = number;
            m_amplitude = amplitude;
            m_phase = phase;
        }
    }

    public static class MagicNumberUtil
    {
        public static readonly int JSON_MAGIC_NUMBER = B("JSON");

        /// <summary>
        /// Packs four ASCII characters little-endian, so a BinaryWriter writes them in order.
        /// </summary>
        public static int B(string tag)
        {
            return tag[0] | (tag[1] << 8) | (tag[2] << 16) | (tag[3] << 24);
        }
    }
}
