/*
 * Drives MainForm as a user would: it opens a sample board, picks parts and nets in the combo
 * boxes, clicks a pin on the drawn canvas, then checks the labels, grids and title and that the
 * board view drew. Controls are found by name anywhere in the form, so renaming one breaks these
 * tests. The Forms collection stops xUnit from running these tests alongside the ParamsBox tests,
 * which change the shared Config.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BoardViewer.Forms;
using Xunit;

namespace BoardViewer.Tests
{
    [Collection("Forms")]
    public class MainFormTests
    {
        /// <summary>
        /// The search goes into nested containers too. Single throws when no control, or more than
        /// one, has the name.
        /// </summary>
        internal static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Each picker item is a DataRowView, and its Name column is read.
        /// </summary>
        private static string[] Names(ComboBox picker) => picker.Items.Cast<DataRowView>().Select(row => (string)row["Name"]).ToArray();

        private static MainForm Open(string sample = "toptest.brd")
        {
            var form = new MainForm();
            // The board is loaded into a form that is already shown, and the messages this raises
            // are then pumped before any check.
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
                // Setting SelectedIndex raises the same selection change that a user's choice
                // does, and that is what fills the part grid.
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
                // The rows must come in exactly this order, not sorted by part name.
                Assert.Equal(new[] { "R1 2", "C1 1", "U1 1" }, grid.Rows.Cast<DataRow>().Select(row => row["PartName"] + " " + row["PinName"]));
                Assert.Equal("VCC", Find<Label>(form, "labelNetName").Text);

                form.boardview.Update();
                Assert.True(form.boardview.DrawerReady);
            }
        }

        /// <summary>
        /// Clicks the canvas where the board point is drawn, as the mouse does: the cursor goes
        /// there, then the button goes down and comes up.
        /// </summary>
        private static void Click(MainForm form, int x, int y)
        {
            var canvas = Find<Panel>(form, "canvas");
            // The board point is mapped through the drawer's current transform to canvas pixels
            // and rounded to the nearest pixel.
            var point = SharpDX.Matrix3x2.TransformPoint(form.boardview.Drawer.TransformMatrix, new SharpDX.Vector2(x, y));
            var at = new Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
            // The real cursor is moved as well, for code that reads Cursor.Position instead of the
            // event's point.
            Cursor.Position = canvas.PointToScreen(at);
            var args = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
            foreach (var handler in new[] { "OnMouseDown", "OnMouseClick" })
                typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(canvas, new object[] { args });
        }

        [Fact]
        public void ClickingAPinSelectsItsPartAndNetFromAnotherThread()
        {
            // As under a debugger: a control touched off the thread that made it throws.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var form = Open())
                {
                    // The pin's coordinates come from a fresh parse of the file, not from the
                    // form's own data.
                    var data = FileParserTests.Read("toptest.brd");
                    var pin = data.Pins.Rows.Cast<BoardDataSet.PinsRow>().Single(p => !p.IsPartIdNull() && p.PartId == data.Parts.FindByName("R1").Id && p.Num == "2");
                    Click(form, pin.X, pin.Y);

                    var netLabel = Find<Label>(form, "labelNetName");
                    // Messages are pumped in 10 ms steps for up to 5 seconds, because the click's
                    // result reaches the labels only through the form's message loop. The last
                    // DoEvents lets any messages still queued run before the grids are read.
                    for (var waited = 0; netLabel.Text != "VCC" && waited < 5000; waited += 10)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    Application.DoEvents();

                    Assert.Equal("VCC", netLabel.Text);
                    Assert.Equal("R1", Find<Label>(form, "labelPartName").Text);
                    // In the part grid, cells 1 and 2 are the pin and the net; in the net grid,
                    // they are the part and the pin.
                    Assert.Equal(new[] { "2 VCC" }, Find<DataGridView>(form, "dataGridViewPart").SelectedRows.Cast<DataGridViewRow>().Select(row => row.Cells[1].Value + " " + row.Cells[2].Value));
                    Assert.Equal(new[] { "R1 2" }, Find<DataGridView>(form, "dataGridViewNet").SelectedRows.Cast<DataGridViewRow>().Select(row => row.Cells[1].Value + " " + row.Cells[2].Value));
                }
            }
            finally
            {
                // The flag is static, so it is set back for the tests that follow.
                Control.CheckForIllegalCrossThreadCalls = false;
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
