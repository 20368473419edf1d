/*
 * Holds at most one open Boardview and routes the toolbar to it. OpenBoard builds the new
 * Boardview first. Only when it has data does the form dispose the old one, give the new one the
 * form's combo boxes, grids, labels and side buttons, set its canvas, initialise its controls,
 * show the top side and fit the whole board. Each view handler does nothing while no board is
 * open, though the side buttons still change their checked state.
 */
using System;
using System.Windows.Forms;

using BoardViewer;

namespace BoardViewer.Forms
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Zoom in multiplies by 1.4 and zoom out by 1 / 1.4, about 0.714, so one click of each
        /// cancels out.
        /// </summary>
        private const float zoomStep = 1.4f;

        internal Boardview boardview;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A board that cannot be read has already shown its message, and the window keeps the
        /// board it had.
        /// </summary>
        public void OpenBoard(string path)
        {
            var newBoardview = new Boardview(path);
            if (!newBoardview.DataReady)
                return;

            if (boardview != null)
                boardview.Dispose();
            boardview = newBoardview;

            boardview.PartsCombobox = comboBoxParts;
            boardview.NetsCombobox = comboBoxNets;
            boardview.ButtonSelectTopSide = buttonSelectTopSide;
            boardview.ButtonSelectBottomSide = buttonSelectBottomSide;
            boardview.BoardDataGridPart = dataGridViewPart;
            boardview.BoardDataGridNet = dataGridViewNet;
            boardview.labelPartName = labelPartName;
            boardview.labelPartInfo = labelPartInfo;
            boardview.labelNetName = labelNetName;

            boardview.SetCanvas(canvas);
            boardview.InitControls();
            // ShowSide also checks the Top button and unchecks Bottom, so the toolbar matches the
            // new board.
            ShowSide(Boardview.side.Top);
            boardview.ShowBestView();

            Text = "BoardViewer - " + boardview.GetName();
        }

        private void ShowSide(Boardview.side side)
        {
            buttonSelectTopSide.Checked = side == Boardview.side.Top;
            buttonSelectBottomSide.Checked = side == Boardview.side.Bottom;

            if (boardview != null)
                boardview.ChangeSide(side, true);
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                OpenBoard(openFileDialog.FileName);
        }

        private void buttonSelectTopSide_Click(object sender, EventArgs e)
        {
            ShowSide(Boardview.side.Top);
        }

        private void buttonSelectBottomSide_Click(object sender, EventArgs e)
        {
            ShowSide(Boardview.side.Bottom);
        }

        private void buttonRotate_Click(object sender, EventArgs e)
        {
            // Each click asks for the current angle plus 90; no wrapping to 360 is done here.
            if (boardview != null)
                boardview.Rotate(boardview.Drawer.Angle + 90);
        }

        private void buttonZoomIn_Click(object sender, EventArgs e)
        {
            if (boardview != null)
                boardview.Zoom(zoomStep);
        }

        private void buttonZoomOut_Click(object sender, EventArgs e)
        {
            if (boardview != null)
                boardview.Zoom(1 / zoomStep);
        }

        private void buttonBestView_Click(object sender, EventArgs e)
        {
            if (boardview != null)
                boardview.ShowBestView();
        }

        private void buttonParams_Click(object sender, EventArgs e)
        {
            using (var paramsBox = new ParamsBox())
            {
                if (paramsBox.ShowDialog(this) != DialogResult.OK)
                    return;

                // Settings are saved only on OK, even with no board open; an open board then gets
                // Update.
                paramsBox.SaveParams();
                if (boardview != null)
                    boardview.Update();
            }
        }
    }
}
