/*
 * Reads the sample boards in the test output's data folder with FileParser and checks that every
 * format yields the same parts, nets and pins. Formats that carry test points must also yield the
 * two nails, and a reader that gives no data must keep its reason in Error. Read and Sample are
 * shared with the form tests, which open the same samples.
 */
using System;
using System.IO;
using System.Linq;
using BoardViewer;
using Xunit;

namespace BoardViewer.Tests
{
    public class FileParserTests
    {
        internal static string Sample(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        internal static BoardDataSet Read(string name)
        {
            var parser = new FileParser(Sample(name));
            var data = parser.GetData();
            // A parse that succeeds must leave Error null; any message there fails the test even
            // when data came back.
            Assert.Null(parser.Error);
            return data;
        }

        // Every sample describes the same board: part, net and side of each pin, then net and
        // side of each nail.
        private static readonly string[] BoardPins = { "C1 SIG top", "C1 VCC top", "R1 GND top", "R1 VCC top", "U1 GND bottom", "U1 SIG bottom", "U1 VCC bottom" };
        private static readonly string[] BoardNails = { "GND bottom", "SIG top" };

        /// <summary>
        /// A pin with no net has no parent row, and casting null gives null, so its net name reads
        /// as null.
        /// </summary>
        private static string NetName(BoardDataSet.PinsRow pin) =>
            ((BoardDataSet.NetsRow)pin.GetParentRow("Nets_Pins"))?.Name;

        private static string Side(bool onTop) => onTop ? "top" : "bottom";

        [Theory]
        [InlineData("toptest.brd", true)]
        [InlineData("testlink.brd", true)]
        [InlineData("honhan.bdv", true)]
        [InlineData("tsict", true)]
        [InlineData("tsict/parts.asc", true)]
        [InlineData("board.bv", true)]
        [InlineData("castw.cst", false)]
        [InlineData("board.cad", false)]
        [InlineData("gencad.cad", false)]
        [InlineData("board.fz", false)]
        public void ReaderGivesTheBoardsPartsPinsAndNets(string sample, bool hasNails)
        {
            var data = Read(sample);

            // Nets and parts are compared after sorting, so the order in which a reader adds them
            // does not matter. Pins are sorted ordinally to match BoardPins as written.
            Assert.Equal(new[] { "GND", "SIG", "VCC" }, data.Nets.Rows.Cast<BoardDataSet.NetsRow>().Select(n => n.Name).OrderBy(n => n));
            Assert.Equal(new[] { "C1 top", "R1 top", "U1 bottom" }, data.Parts.Rows.Cast<BoardDataSet.PartsRow>().Select(p => p.Name + " " + Side(p.OnTop)).OrderBy(p => p));

            var pins = data.Pins.Rows.Cast<BoardDataSet.PinsRow>();
            Assert.Equal(BoardPins, pins.Where(p => !p.IsNail)
                .Select(p => ((BoardDataSet.PartsRow)p.GetParentRow("Parts_Pins")).Name + " " + NetName(p) + " " + Side(p.OnTop)).OrderBy(p => p, StringComparer.Ordinal));
            // Formats passed false must give no nails at all.
            Assert.Equal(hasNails ? BoardNails : new string[0], pins.Where(p => p.IsNail).Select(p => NetName(p) + " " + Side(p.OnTop)).OrderBy(p => p));
        }

        [Fact]
        public void AllegroReaderGivesOnlyTheNetNames()
        {
            var data = Read("allegro.brd");

            // Unlike the other tests, this list is not sorted, so the nets must come in exactly
            // this order.
            Assert.Equal(new[] { "GND", "VCC", "SIG" }, data.Nets.Rows.Cast<BoardDataSet.NetsRow>().Select(n => n.Name));
            Assert.Equal(0, data.Parts.Count);
            Assert.Equal(0, data.Pins.Rows.Count);
        }

        [Fact]
        public void ToptestGivesEveryPinOfTheLastPartToIt()
        {
            var data = Read("toptest.brd");
            var u1 = data.Parts.FindByName("U1");

            // IsPartIdNull is checked first because reading a null column of a typed DataSet row
            // throws. The pins must also come in number order.
            Assert.Equal(new[] { "1", "2", "3" }, data.Pins.Rows.Cast<BoardDataSet.PinsRow>().Where(p => !p.IsPartIdNull() && p.PartId == u1.Id).Select(p => p.Num));
        }

        [Theory]
        [InlineData("board.cad", "board.cad", "comp U1 0 0 0 0 0 2 0")]
        [InlineData("castw.cst", "castw.lst", "J1")]
        public void ReadersTakeARepeatedPartLineAndAShortListingLine(string sample, string edited, string line)
        {
            // The sample and its companion file are copied to a fresh folder, so the appended line
            // never touches the shared samples. For board.cad both names are the same file, which
            // is copied over itself.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (var file in new[] { sample, edited })
                File.Copy(Sample(file), Path.Combine(folder, file), true);
            File.AppendAllText(Path.Combine(folder, edited), line + "\n");

            var data = Read(Path.Combine(folder, sample));

            // The extra line must neither add a part nor change a description.
            Assert.Equal(new[] { "C1 CAP_1UF", "R1 RES_10K", "U1 MCU" }, data.Parts.Rows.Cast<BoardDataSet.PartsRow>().Select(p => p.Name + " " + p.Description).OrderBy(p => p));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadersKeepTheReasonTheyCannotOpenAPath()
        {
            var emptyFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // A missing file, a file in no known format and a folder without format.asc must each
            // give null data and their own message.
            var cases = new[]
            {
                (Sample("missing.brd"), "Файл или папка не существует"),
                (Sample("unknown.brd"), "Формат файла не распознан."),
                (emptyFolder, "Не найден необходимый файл \"format.asc\"."),
            };

            foreach (var (path, message) in cases)
            {
                var parser = new FileParser(path);
                Assert.Null(parser.GetData());
                Assert.Equal(message, parser.Error);
            }
            Directory.Delete(emptyFolder);
        }
    }
}
