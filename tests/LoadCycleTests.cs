/*
 * Round-trips load cycles through DataServiceXML: one test saves a LoadCycle to a temporary folder
 * and reads it back, the other writes a ListaLoadCycles file with XmlSerializer and reads it
 * through LoadLoadCycles. Each test works in its own folder, named with a fresh Guid, and deletes
 * it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sdmt.Model;
using Xunit;

namespace Sdmt.Tests
{
    public class LoadCycleTests
    {
        [Fact]
        public void TheLoadCycleFile_KeepsTheCyclesAndTheirTimes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sdmt-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var cycles = new LoadCycle { ZLC = 6.4, U0 = 12.5, TimeStart = new DateTime(2026, 3, 2, 8, 15, 0), DeltaA = 15 };
            cycles.LoadCycleList.Add(new LoadCycleItem { A = 320, TA = 0.5, B = 710, TB = 1.2, C = 330, TC = 2.0 });
            cycles.LoadCycleList.Add(new LoadCycleItem { A = 310, TA = 4.0, B = 690, TB = 4.6 });
            var data = new DataServiceXML();

            // A null or empty message from SaveLoadCycle counts as a successful save.
            Assert.True(string.IsNullOrEmpty(data.SaveLoadCycle(cycles, folder)));
            // The cycle is looked up in the folder by the same ZLC value, 6.4, that it was saved
            // with.
            LoadCycle read = data.LoadLoadCycle(folder, 6.4);

            Assert.Equal(6.4, read.ZLC);
            Assert.Equal(15, read.DeltaA);
            // DeltaB was never set, so it must come back as null rather than zero.
            Assert.Null(read.DeltaB);
            Assert.Equal(cycles.TimeStart, read.TimeStart);
            // SelectMany flattens each item to A, B, C; the second item has no C, giving 320, 710,
            // 330, 310, 690, null.
            Assert.Equal(new int?[] { 320, 710, 330, 310, 690, null }, read.LoadCycleList.SelectMany(x => new[] { x.A, x.B, x.C }));
            Assert.Equal(new double?[] { 0.5, 1.2, 2.0, 4.0, 4.6, null }, read.LoadCycleList.SelectMany(x => new[] { x.TA, x.TB, x.TC }));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheSingleLoadCyclesFile_KeepsEachCyclesEndTime()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sdmt-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var cycles = new ListaLoadCycles();
            cycles.LoadCycles.Add(new LoadCycle { ZLC = 3.2, TimeStart = new DateTime(2026, 3, 2, 8, 15, 0), EndTime = new DateTime(2026, 3, 2, 8, 21, 30) });
            using (var writer = new StreamWriter(Path.Combine(folder, "LOADCYCLES.dat")))
            {
                new XmlSerializer(typeof(ListaLoadCycles)).Serialize(writer, cycles);
            }

            ListaLoadCycles read = new DataServiceXML().LoadLoadCycles(folder);

            Assert.Equal(cycles.LoadCycles[0].EndTime, read.LoadCycles.Single().EndTime);
            Directory.Delete(folder, true);
        }
    }
}
