// Stand-in for the host's settings object that CreatePlugin hands to the factories: the settings
// the filters read, filled by the host. Lengths are in microns.
namespace BytewiseSetting
{
    public class BytewiseSettingsTemplateImp
    {
        public string Units { get; set; }
        public bool FilterWindowDegree { get; set; }
        public bool EnableMotors { get; set; }

        public int DetectionAlgorithm { get; set; }
        public string SidewallFilterLevel { get; set; }
        public int BulgeFilterRadius { get; set; }
        public int DentFilterRadius { get; set; }
        public double BulgeLimit1 { get; set; }
        public double BulgeLimit2 { get; set; }
        public double DentLimit1 { get; set; }
        public double DentLimit2 { get; set; }
        public int LROHarmonics { get; set; }
        public double LROLimit1 { get; set; }
        public double LROLimit2 { get; set; }
        public double WBLimit1 { get; set; }
        public double WBLimit2 { get; set; }

        public string TreadFilterLevel { get; set; }
        public int RROHarmonics { get; set; }
        public double RROLimit1 { get; set; }
        public double RROLimit2 { get; set; }
        public int TBRadius { get; set; }
        public double TBLimit1 { get; set; }
        public double TBLimit2 { get; set; }
        public double C_Limit1_Low { get; set; }
        public double C_Limit2_Low { get; set; }
        public double C_Limit1_High { get; set; }
        public double C_Limit2_High { get; set; }

        public double SW_Limit1_High { get; set; }
        public double SW_Limit2_High { get; set; }
        public double SW_Limit1_Low { get; set; }
        public double SW_Limit2_Low { get; set; }
    }
}
