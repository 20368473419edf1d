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
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Presses Параметры in the main window, then works the dialog that it opens.
        /// </summary>
        private static void WithParams(MainForm form, Action<ParamsBox> work)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var paramsBox = Application.OpenForms.OfType<ParamsBox>().FirstOrDefault();
                if (paramsBox == null) return;
                timer.Stop();
                work(paramsBox);
            };
            timer.Start();
            Find<ToolStrip>(form, "toolStrip").Items["buttonParams"].PerformClick();
            timer.Dispose();
        }

        /// <summary>
        /// Shows the button's tab first, as a user would: a hidden button does not click.
        /// </summary>
        private static void Press(ParamsBox box, params string[] buttons)
        {
            foreach (var name in buttons)
            {
                var button = Find<Button>(box, name);
                if (button.Parent is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
                button.PerformClick();
            }
        }

        private static bool[] Ticks() => Find<ListView>(new ParamsBox(), "listViewFileAssociation").Items.Cast<ListViewItem>().Select(item => item.Checked).ToArray();

        private static string UserChoice(string ext) =>
            (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + ext + "\\UserChoice")?.GetValue("ProgId");

        [Fact]
        public void OkWritesTheTickedAssociationsAndCancelChangesNothing()
        {
            using (var form = new MainForm())
            {
                form.Show();
                WithParams(form, box => Press(box, "buttonUnassociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.False);

                WithParams(form, box => Press(box, "buttonAssociateAll", "buttonCancel"));
                Assert.All(Ticks(), Assert.False);
                Assert.Null(UserChoice(".brd"));

                WithParams(form, box => Press(box, "buttonAssociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.True);
                Assert.All(Config.ProgExtensions, ext => Assert.Equal(Config.ProgId, UserChoice(ext)));
                Assert.Equal(Config.ProgId, Registry.CurrentUser.OpenSubKey("Software\\Classes\\.brd").GetValue(""));

                WithParams(form, box => Press(box, "buttonUnassociateAll", "buttonOk"));
                Assert.All(Ticks(), Assert.False);
                Assert.All(Config.ProgExtensions, ext => Assert.Null(UserChoice(ext)));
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
                    WithParams(form, box => { Array.ForEach(ViewSwitches, name => Find<CheckBox>(box, name).Checked = false); Press(box, "buttonCancel"); });
                    Assert.All(ViewConfig(), Assert.True);

                    WithParams(form, box => { Find<CheckBox>(box, "checkBoxShowPins").Checked = false; Find<CheckBox>(box, "checkBoxHighlightSelectedNet").Checked = false; Press(box, "buttonOk"); });
                    Assert.Equal(new[] { true, false, true, true, false }, ViewConfig());
                    Assert.Equal(ViewConfig(), ViewSwitches.Select(name => Find<CheckBox>(new ParamsBox(), name).Checked));
                }
                finally
                {
                    Config.ShowContour = Config.ShowPins = Config.ShowNails = Config.ShowHoles = Config.HighlightSelectedNet = true;
                }
            }
        }
    }
}
