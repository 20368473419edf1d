/*
 * Shows display flags and file associations in one dialog and writes them back only when a caller
 * invokes SaveParams; the OK and Cancel buttons just set DialogResult. The constructor copies the
 * flags from Config into the checkboxes and lists each extension in Config.ProgExtensions, ticking
 * those already associated. SaveParams stores the checkboxes in Config, then registers or
 * unregisters every listed extension under HKEY_CURRENT_USER. An association lives in two places:
 * the default value of Software\Classes\<ext> and the ProgId in FileExts\<ext>\UserChoice, both
 * compared against Config.ProgId.
 */
using System;
using System.Windows.Forms;

using BoardViewer;

namespace BoardViewer.Forms
{
    internal partial class ParamsBox : Form
    {
        /// <summary>
        /// Shell32 import used after each association write so that the shell learns of the change.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Shell32.dll", EntryPoint = "SHChangeNotify", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public ParamsBox()
        {
            InitializeComponent();

            this.Text = "Параметры";

            //View

            checkBoxShowContour.Checked = Config.ShowContour;
            checkBoxShowPins.Checked = Config.ShowPins;
            checkBoxShowNails.Checked = Config.ShowNails;
            checkBoxShowHoles.Checked = Config.ShowHoles;
            checkBoxHighlightSelectedNet.Checked = Config.HighlightSelectedNet;

            //File Associations

            foreach (string ext in Config.ProgExtensions)
            {
                ListViewItem li = listViewFileAssociation.Items.Add(ext);

                // Each box starts from the current registry state, so it shows the real
                // association rather than a stored preference.
                if (IsExtensionAssociated(ext))
                    li.Checked = true;
            }
        }

        /// <summary>
        /// Every listed extension is processed on every save: checked ones are written and
        /// unchecked ones removed, even if the user never changed them.
        /// </summary>
        public void SaveParams()
        {
            Config.ShowContour = checkBoxShowContour.Checked;
            Config.ShowPins = checkBoxShowPins.Checked;
            Config.ShowNails = checkBoxShowNails.Checked;
            Config.ShowHoles = checkBoxShowHoles.Checked;
            Config.HighlightSelectedNet = checkBoxHighlightSelectedNet.Checked;

            ProcessExtensions();
        }

        //File Type Associations

        private void ProcessExtensions()
        {
            foreach (ListViewItem li in listViewFileAssociation.Items)
            {
                if (li.Checked)
                    AssociateExtension(li.Text);
                else
                    UnassociateExtension(li.Text);
            }
        }

        /// <summary>
        /// A missing leading dot is added, so "brd" and ".brd" reach the same keys.
        /// </summary>
        private void AssociateExtension(string ext)
        {
            if (!ext.StartsWith("."))
                ext = "." + ext;

            using Microsoft.Win32.RegistryKey classesKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + ext);
            using Microsoft.Win32.RegistryKey extKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + ext);

            classesKey.SetValue(string.Empty, Config.ProgId);
            // The old UserChoice is removed before recreating it so that no stale values carry
            // over; false avoids an exception when it does not exist.
            extKey.DeleteSubKey("UserChoice", false);
            using Microsoft.Win32.RegistryKey userChoiceKey = extKey.CreateSubKey("UserChoice");
            userChoiceKey.SetValue("ProgId", Config.ProgId);

            userChoiceKey.Close();
            classesKey.Close();
            extKey.Close();

            // Called once per associated extension, with the event id and flags as shown and no
            // item pointers.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        private void UnassociateExtension(string ext)
        {
            if (!ext.StartsWith("."))
                ext = "." + ext;

            using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + ext, true);

            // With no FileExts key there is nothing to remove, and a choice that names another
            // program is not this program's to remove.
            if (key != null)
            {
                if (IsExtensionAssociated(ext))
                    key.DeleteSubKey("UserChoice", false);
                key.Close();
            }

            // The class default is cleared only where it still names this program.
            using Microsoft.Win32.RegistryKey classesKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + ext, true);
            if (classesKey != null)
            {
                // The fallback string.Empty makes a missing default value compare as empty rather
                // than throwing on null.
                if (classesKey.GetValue(string.Empty, string.Empty).ToString() == Config.ProgId)
                    classesKey.DeleteValue(string.Empty, false);
                classesKey.Close();
            }
        }

        /// <summary>
        /// Only the UserChoice ProgId is checked, so a Classes default alone does not count as
        /// associated.
        /// </summary>
        private static bool IsExtensionAssociated(string ext)
        {
            if (!ext.StartsWith("."))
                ext = "." + ext;

            using (Microsoft.Win32.RegistryKey userChoiceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + ext + "\\UserChoice", false))
            {
                // A missing UserChoice key yields false instead of an error.
                return userChoiceKey != null && userChoiceKey.GetValue("ProgId", string.Empty).ToString() == Config.ProgId;
            }
        }

        /// <summary>
        /// Only the checkboxes change; the registry is untouched until SaveParams runs.
        /// </summary>
        private void buttonAssociateAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in listViewFileAssociation.Items)
                li.Checked = true;
        }

        private void buttonUnassociateAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in listViewFileAssociation.Items)
                li.Checked = false;
        }
    }
}
