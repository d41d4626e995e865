using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ScanDataLib;
using TorveTra;
using Xunit;

namespace DefaultFilters.Tests
{
    public class ResultTypeTests
    {
        /// <summary>
        /// Eight samples, so each sample is 45 degrees of the trace: 360 / 8.
        /// </summary>
        static readonly float[] Runout = { 0, 100, 300, 200, -100, -300, -200, 0 };
        static readonly Harmonic[] Harmonics = { new Harmonic(1, 250.5f, 90), new Harmonic(3, 20.25f, -45) };

        /// <summary>
        /// Records what a result draws on the host's view.
        /// </summary>
        class RecordingDraw : IProcessingResultDraw
        {
            /// <summary>
            /// Each entry is angle_1, radius_1, angle_2, radius_2, so indexes 1 and 3 hold radii.
            /// </summary>
            public List<double[]> m_lines = new List<double[]>();
            public List<Tuple<double, double>> m_indicators = new List<Tuple<double, double>>();

            public void AddResultIndicator(double angle, double radius, bool selected)
            {
                m_indicators.Add(Tuple.Create(angle, radius));
            }

            public double GetAverageRadius()
            {
                return 280000;
            }

            /// <summary>
            /// Draws nothing and records nothing, so no test can see a dashed circle.
            /// </summary>
            public void DrawDashedCircle(Color color, int width, double radius)
            {
            }

            public void DrawLine(Color color, int width, double angle_1, double radius_1, double angle_2, double radius_2)
            {
                m_lines.Add(new[] { angle_1, radius_1, angle_2, radius_2 });
            }
        }

        /// <summary>
        /// Builds one instance of each of the six result types, each wrapped in its own argument
        /// array for MemberData.
        /// </summary>
        public static IEnumerable<object[]> StoredResults()
        {
            return new ProcessingResult[]
            {
                new SWProcessingResult(MeasurementType.Aggregative, "Section Width", 1000, 998.5f, 1000, 2000, 1000, 2000),
                new LROProcessingResult(MeasurementType.LRO_COMP, "LRO Composite", 45, 300000, 612.5f, Runout, Runout.Reverse().ToArray(), 500, 1000, 1, 2, "Upper", Harmonics, true),
                new WBProcessingResult(MeasurementType.WB, "Wobble", 45, 300000, 300.5f, Runout, 1000, 2000, 2, "Upper", Harmonics),
                new RROProcessingResult(MeasurementType.RRO_COMP, "RRO Composite", 90, 50000, 600.5f, 280000, Runout, Runout.Reverse().ToArray(), 1000, 2000, 3, "Tread", Harmonics, true),
                new CircumferenceProcessingResult(MeasurementType.CIRCUMMFERENCE, "Circumference", 1756000, 1755000.5f, Runout, 2000, 4000, 2000, 4000, 3, "Tread"),
                new BulgeProcessingResult(MeasurementType.Bulge, "Bulge", 30, 300000, 812.5f, Runout, 500, 1000, 0, 1, "Upper"),
            }.Select(result => new object[] { result });
        }

        [Theory]
        [MemberData(nameof(StoredResults))]
        public void Each_result_type_round_trips_through_its_stored_layout(ProcessingResult original)
        {
            MemoryStream stream = new MemoryStream();
            original.Serialize(stream);
            // Serialize leaves the position at the end, so the read has to start again from 0.
            stream.Position = 0;

            // Uses the parameterless constructor of the same concrete type, so Deserialize fills a
            // blank object of the right kind.
            ProcessingResult copy = (ProcessingResult)Activator.CreateInstance(original.GetType());
            copy.Deserialize(stream);

            // Compares the two results through their JSON text, which covers their serialized
            // state, arrays included.
            Assert.Equal(JsonConvert.SerializeObject(original), JsonConvert.SerializeObject(copy));
            // The read has to use up exactly the bytes written, with none left over.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void Deserialize_rejects_a_stream_of_another_result_type()
        {
            MemoryStream stream = new MemoryStream();
            // A default LRO result is written and then read as a wobble result, which has to throw
            // with a message naming the magic number.
            new LROProcessingResult().Serialize(stream);
            stream.Position = 0;

            Exception error = Assert.Throws<Exception>(() => new WBProcessingResult().Deserialize(stream));
            Assert.Contains("magic number", error.Message);
        }

        [Fact]
        public void Bulge_indicator_is_mirrored_on_a_flipped_view()
        {
            BulgeProcessingResult bulge = new BulgeProcessingResult(MeasurementType.Bulge, "Bulge", 30, 300000, 812.5f, Runout, 500, 1000, 0, 1, "Upper");
            RecordingDraw draw = new RecordingDraw();

            bulge.Draw(draw, null, 0, false, false);
            bulge.Draw(draw, null, 0, true, false);

            // The result is at 30 degrees, so the flipped view puts it at 360 - 30 = 330 with the
            // same radius.
            Assert.Equal(new[] { Tuple.Create(30.0, 300000.0), Tuple.Create(330.0, 300000.0) }, draw.m_indicators);
        }

        public static IEnumerable<object[]> Traces(bool with_waveform)
        {
            // Only the first runout array becomes null, which leaves the second array set in the
            // no-waveform case.
            float[] runout = with_waveform ? Runout : null;
            yield return new object[] { new LROProcessingResult(MeasurementType.LRO_COMP, "LRO Composite", 90, 300000, 600, runout, Runout, 500, 1000, 0, 0, "Upper", null, true) };
            yield return new object[] { new RROProcessingResult(MeasurementType.RRO_COMP, "RRO Composite", 90, 50000, 600, 280000, runout, Runout, 500, 1000, 0, "Tread", null, true) };
        }

        [Theory]
        [MemberData(nameof(Traces), true)]
        public void Runout_trace_joins_consecutive_samples_and_marks_the_sample_under_the_result(ProcessingResult result)
        {
            RecordingDraw draw = new RecordingDraw();
            result.Draw(draw, new ScanData(1, Runout.Length, 400000, 300000, 0), 0, false, false);

            // Eight samples joined one after another give seven segments, with no segment back
            // from the last sample to the first.
            Assert.Equal(Runout.Length - 1, draw.m_lines.Count);
            // The first two samples are 0 and 100, so unequal radii show that the trace follows
            // the runout values.
            Assert.NotEqual(draw.m_lines[0][1], draw.m_lines[0][3]);
            for (int i = 0; i < draw.m_lines.Count - 1; i++)
            {
                // Each segment ends where the next begins.
                Assert.Equal(draw.m_lines[i][2], draw.m_lines[i + 1][0]);
                Assert.Equal(draw.m_lines[i][3], draw.m_lines[i + 1][1]);
            }
            // 90 degrees of 8 samples is sample 2.
            Assert.Equal(Tuple.Create(90.0, draw.m_lines[2][1]), Assert.Single(draw.m_indicators));
        }

        [Theory]
        [MemberData(nameof(Traces), true)]
        public void Runout_trace_and_indicator_are_mirrored_on_a_flipped_view(ProcessingResult result)
        {
            RecordingDraw draw = new RecordingDraw();
            result.Draw(draw, new ScanData(1, Runout.Length, 400000, 300000, 0), 0, true, false);

            // On a flipped view the angles are negated, so the first segment runs from 0 to -45
            // rather than to 45.
            Assert.Equal(new[] { 0.0, -45.0 }, new[] { draw.m_lines[0][0], draw.m_lines[0][2] });
            // The indicator moves from 90 to 360 - 90 = 270 and keeps the radius of sample 2.
            Assert.Equal(Tuple.Create(270.0, draw.m_lines[2][1]), Assert.Single(draw.m_indicators));
        }

        [Theory]
        [MemberData(nameof(Traces), false)]
        public void Runout_result_without_a_waveform_draws_no_trace_and_no_indicator(ProcessingResult result)
        {
            RecordingDraw draw = new RecordingDraw();
            result.Draw(draw, new ScanData(1, Runout.Length, 400000, 300000, 0), 0, false, false);

            // With a null first waveform, Draw records neither segments nor an indicator.
            Assert.Empty(draw.m_lines);
            Assert.Empty(draw.m_indicators);
        }
    }
}
