/*
 * Works the settings dialog from the main window: it ticks file associations and view switches,
 * presses OK or Cancel, then reads back the current user's registry keys and Config. WithParams
 * opens the modal dialog with the toolbar button and handles it from a timer, and Press clicks the
 * dialog's buttons. A freshly built ParamsBox shows what was saved. These tests change the real
 * registry and the static Config of the user who runs them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BoardViewer.Forms;
using Microsoft.Win32;
using Xunit;

namespace BoardViewer.Tests
{
    [Collection("Forms")]
    public class ParamsBoxTests
    {
        /// <summary>
        /// Presses Параметры in the main window, then works the dialog that it opens. A failure
        /// aborts the dialog and comes out here, so that the modal loop never waits for a user.
        /// </summary>
        private static void WithParams(MainForm form, Action<ParamsBox> work)
        {
            Exception failure = null;
            // A Windows Forms timer ticks on the UI thread, and the modal dialog's own message
            // loop keeps delivering those ticks while PerformClick waits.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var paramsBox = Application.OpenForms.OfType<ParamsBox>().FirstOrDefault();
                if (paramsBox == null) return;
                // The timer is stopped before the work starts, so the work runs only once.
                timer.Stop();
                try
                {
                    work(paramsBox);
                }
                catch (Exception exception)
                {
                    failure = exception;
                    // Setting DialogResult closes the modal dialog, so PerformClick returns and
                    // the failure is rethrown below.
                    paramsBox.DialogResult = DialogResult.Abort;
                }
            };
            timer.Start();
            MainFormTests.Find<ToolStrip>(form, "toolStrip").Items["buttonParams"].PerformClick();
            timer.Dispose();
            if (failure != null)
                throw failure;
        }

        /// <summary>
        /// Shows the button's tab first, as a user would: a hidden button does not click.
        /// </summary>
        private static void Press(ParamsBox box, params string[] buttons)
        {
            foreach (var name in buttons)
            {
                var button = MainFormTests.Find<Button>(box, name);
                // The tab is switched only for a button placed directly on a tab page.
                if (button.Parent is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
                button.PerformClick();
            }
        }

        /// <summary>
        /// A new dialog loads its ticks from what is stored, so this reads the saved state, not the
        /// dialog that was just closed.
        /// </summary>
        private static bool[] Ticks() => MainFormTests.Find<ListView>(new ParamsBox(), "listViewFileAssociation").Items.Cast<ListViewItem>().Select(item => item.Checked).ToArray();

        private static string UserChoice(string ext) =>
            (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + ext + "\\UserChoice")?.GetValue("ProgId");

        private static string ClassProgId(string ext) => (string)Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + ext)?.GetValue("");

        [Fact]
        public void OkWritesTheTickedAssociationsAndCancelChangesNothing()
        {
            // The user gave .fz to another program: that choice is not this program's to undo.
            Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\.fz\\UserChoice").SetValue("ProgId", "OtherViewer");
            Registry.CurrentUser.CreateSubKey("Software\\Classes\\.fz").SetValue("", "OtherViewer");
            using (var form = new MainForm())
            {
                form.Show();
                // Unassociating all and pressing OK clears every tick, yet .fz keeps the other
                // program in both places.
                WithParams(form, box => Press(box, "buttonUnassociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.False);
                Assert.Equal("OtherViewer", UserChoice(".fz"));
                Assert.Equal("OtherViewer", ClassProgId(".fz"));

                WithParams(form, box => Press(box, "buttonAssociateAll", "buttonCancel"));
                Assert.All(Ticks(), Assert.False);
                // Cancel writes nothing. This check assumes .brd had no user choice before the
                // test.
                Assert.Null(UserChoice(".brd"));

                WithParams(form, box => Press(box, "buttonAssociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.True);
                // OK writes Config.ProgId as both the user's choice and the class key for every
                // extension in Config.ProgExtensions.
                Assert.All(Config.ProgExtensions, ext => Assert.Equal(Config.ProgId, UserChoice(ext)));
                Assert.All(Config.ProgExtensions, ext => Assert.Equal(Config.ProgId, ClassProgId(ext)));

                WithParams(form, box => Press(box, "buttonUnassociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.False);
                // Unassociating now removes both entries, including those this program wrote.
                Assert.All(Config.ProgExtensions, ext => Assert.Null(UserChoice(ext)));
                Assert.All(Config.ProgExtensions, ext => Assert.Null(ClassProgId(ext)));
            }
        }

        private static readonly string[] ViewSwitches = { "checkBoxShowContour", "checkBoxShowPins", "checkBoxShowNails", "checkBoxShowHoles", "checkBoxHighlightSelectedNet" };

        private static bool[] ViewConfig() => new[] { Config.ShowContour, Config.ShowPins, Config.ShowNails, Config.ShowHoles, Config.HighlightSelectedNet };

        [Fact]
        public void OkWritesTheViewTicksToConfigAndCancelLeavesIt()
        {
            using (var form = new MainForm())
            {
                form.Show();
                try
                {
                    WithParams(form, box => { Array.ForEach(ViewSwitches, name => MainFormTests.Find<CheckBox>(box, name).Checked = false); Press(box, "buttonCancel"); });
                    // This assumes every view switch starts on; after unticking all five, Cancel
                    // must leave all five on.
                    Assert.All(ViewConfig(), Assert.True);

                    WithParams(form, box => { MainFormTests.Find<CheckBox>(box, "checkBoxShowPins").Checked = false; MainFormTests.Find<CheckBox>(box, "checkBoxHighlightSelectedNet").Checked = false; Press(box, "buttonOk"); });
                    // The unticked switches are the second and fifth, and ViewSwitches lists the
                    // boxes in ViewConfig's order, so a new dialog must show exactly the saved
                    // values.
                    Assert.Equal(new[] { true, false, true, true, false }, ViewConfig());
                    Assert.Equal(ViewConfig(), ViewSwitches.Select(name => MainFormTests.Find<CheckBox>(new ParamsBox(), name).Checked));
                }
                finally
                {
                    // Config is static and outlives the form, so all five switches are put back on
                    // for later tests.
                    Config.ShowContour = Config.ShowPins = Config.ShowNails = Config.ShowHoles = Config.HighlightSelectedNet = true;
                }
            }
        }
    }
}
