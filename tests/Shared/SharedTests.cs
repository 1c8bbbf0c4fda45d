/*
 * Checks three parts of the shared layer. The resource classes return their texts and have no
 * empty keys. CheckBoxSelectionItem chooses its display text in a fixed order and clones
 * shallowly. A measurement DTO with nested takes, samples and a 2-D array survives a round trip
 * through ByteSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALDATIX.Utils;
using MPA.Shared;
using MPA.Shared.DTOs;
using Xunit;

namespace Tests.Shared
{
    public class SharedTests
    {
        [Fact]
        public void ResourceClasses_ReturnTheirTexts()
        {
            Assert.Equal("The MPA is disconnected.", StatusMessages.Text_MPADisconnected);
            Assert.Equal("Within tolerance", CheckcalText.Text_WithinTolerance);
            Assert.Equal("Cutometer parameter R0 in measurement mode 1.", HelpToolMessages.Text_Mode1_R0);
            Assert.Equal("Manual page: Software, main menu", ManualPages.Software_MainMenu);
            // Every key a class reads must be in its resource file: a missing one reads as null.
            foreach (Type t in new[] { typeof(StatusMessages), typeof(CheckcalText), typeof(HelpToolMessages), typeof(ManualPages) })
            {
                // Lists the name of every public static string property that reads as null or
                // empty, so a failure shows which keys are missing.
                var empty = t.GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                    .Select(p => p.Name);
                Assert.Empty(empty);
            }
        }

        [Fact]
        public void CheckBoxSelectionItem_ToStringPrefersLabelThenValue_CloneIsShallow()
        {
            // This list is later used as Value, so the clone test can check that the same
            // reference is carried over.
            var value = new List<int> { 7 };
            var item = new CheckBoxSelectionItem { Label = "Label", Value = 42, IsChecked = true };
            Assert.Equal("Label", item.ToString());
            item.Label = null;
            Assert.Equal("42", item.ToString());
            item.Value = null;
            // With both Label and Value null, ToString falls back to the full type name, as
            // object.ToString does.
            Assert.Equal("MPA.Shared.CheckBoxSelectionItem", item.ToString());

            item = new CheckBoxSelectionItem { Label = "L", Value = value, IsChecked = true };
            var clone = (CheckBoxSelectionItem)item.Clone();
            Assert.NotSame(item, clone);
            // Assert.Same passes only if the clone holds the very same list instance, which shows
            // that Value is not copied deeply.
            Assert.Same(value, clone.Value);
            Assert.Equal("L", clone.Label);
            Assert.True(clone.IsChecked);
        }

        [Fact]
        public void MeasurementWithTakesAndSamples_SurvivesByteSerializerRoundTrip()
        {
            // T_Raw is a 2 by 3 array, so the round trip also covers multidimensional arrays
            // inside a list inside a list.
            var sample = new SampleTMHexDto
            {
                Index = 3,
                ElapsedTime = new TimeSpan(0, 0, 1, 30, 250),
                TETL = 3.25,
                TLTEWL = 0.5,
                TSkin = 31.5,
                T_Raw = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }
            };
            var take = new TMHex_C_TakeDto
            {
                Index = 2,
                Ambient_rH = 45.5,
                MeasurementDuration = TimeSpan.FromSeconds(20),
                TEWLRobust = 12.5,
                Samples = new List<SampleTMHexDto> { sample }
            };
            // The DTO nests a session with a study and a list of takes, so a single round trip
            // checks each level of the object graph.
            var dto = new MeasurementTMHexDto
            {
                Remark = "r",
                Tags = new List<string> { "a", "b" },
                Session = new MeasurementSessionDto { Study = new MeasurementStudy { Name = "S" }, T = 4 },
                MO_C_Takes = new List<TMHex_C_TakeDto> { take },
                MO_AvgTEWL = 11.75
            };

            // Serializes the DTO to bytes and reads it straight back, with no stream or file in
            // between.
            var back = ByteSerializer.Deserialize<MeasurementTMHexDto>(ByteSerializer.Serialize(dto));

            Assert.Equal("r", back.Remark);
            Assert.Equal(new[] { "a", "b" }, back.Tags);
            Assert.Equal("S", back.Session.Study.Name);
            Assert.Equal(4, back.Session.T);
            Assert.Equal(11.75, back.MO_AvgTEWL);
            var t = Assert.Single(back.MO_C_Takes);
            Assert.Equal(2, t.Index);
            Assert.Equal(45.5, t.Ambient_rH);
            Assert.Equal(TimeSpan.FromSeconds(20), t.MeasurementDuration);
            Assert.Equal(12.5, t.TEWLRobust);
            var s = Assert.Single(t.Samples);
            Assert.Equal(3, s.Index);
            Assert.Equal(31.5, s.TSkin);
            // Cell [1,2] holds the last value, 6, which shows that both the shape and the order of
            // the 2-D array survive.
            Assert.Equal(6, s.T_Raw[1, 2]);
            // 1 min 30.25 s is 90.25 s; TETL 3.25 + TLTEWL 0.5 is 3.75.
            Assert.Equal(90.25, s.ElapsedTime_s, 9);
            Assert.Equal(3.75, s.TLTotal);
        }
    }
}
