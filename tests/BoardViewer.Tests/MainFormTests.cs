using System.Data;
using System.Linq;
using System.Windows.Forms;
using BoardViewer.Forms;
using Xunit;

namespace BoardViewer.Tests
{
    [Collection("Forms")]
    public class MainFormTests
    {
        internal static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        private static string[] Names(ComboBox picker) => picker.Items.Cast<DataRowView>().Select(row => (string)row["Name"]).ToArray();

        private static MainForm Open(string sample = "toptest.brd")
        {
            var form = new MainForm();
            form.Show();
            form.OpenBoard(FileParserTests.Sample(sample));
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void PickersHoldTheBoardsPartsAndNets()
        {
            using (var form = Open())
            {
                Assert.Equal(new[] { "C1", "R1", "U1" }, Names(Find<ComboBox>(form, "comboBoxParts")));
                Assert.Equal(new[] { "GND", "SIG", "VCC" }, Names(Find<ComboBox>(form, "comboBoxNets")));
                Assert.Equal("BoardViewer - toptest.brd", form.Text);
            }
        }

        [Fact]
        public void ChoosingAPartFillsThePartGridWithItsPins()
        {
            using (var form = Open())
            {
                var parts = Find<ComboBox>(form, "comboBoxParts");
                parts.SelectedIndex = parts.FindStringExact("U1");

                var grid = (DataTable)Find<DataGridView>(form, "dataGridViewPart").DataSource;
                Assert.Equal(new[] { "1 VCC", "2 GND", "3 SIG" }, grid.Rows.Cast<DataRow>().Select(row => row["PinName"] + " " + row["NetName"]));
                Assert.Equal("U1", Find<Label>(form, "labelPartName").Text);
            }
        }

        [Fact]
        public void ChoosingANetFillsTheNetGridAndDrawingLeavesTheBoardReady()
        {
            using (var form = Open())
            {
                var nets = Find<ComboBox>(form, "comboBoxNets");
                nets.SelectedIndex = nets.FindStringExact("VCC");

                var grid = (DataTable)Find<DataGridView>(form, "dataGridViewNet").DataSource;
                Assert.Equal(new[] { "R1 2", "C1 1", "U1 1" }, grid.Rows.Cast<DataRow>().Select(row => row["PartName"] + " " + row["PinName"]));
                Assert.Equal("VCC", Find<Label>(form, "labelNetName").Text);

                form.boardview.Update();
                Assert.True(form.boardview.DrawerReady);
            }
        }

        [Fact]
        public void ABoardWithNothingToDrawStillOpensAndDraws()
        {
            using (var form = Open("allegro.brd"))
            {
                Assert.Equal(new[] { "GND", "SIG", "VCC" }, Names(Find<ComboBox>(form, "comboBoxNets")));
                form.boardview.Update();
                Assert.True(form.boardview.DrawerReady);
            }
        }
    }
}
