/*
 * Loads a board's parts, pins, nets and outline from a file into a data set, draws one side of the
 * board with Direct2D, and keeps the selected pin, part and net in step across the canvas, two
 * combo boxes and two data grids. The caller constructs it with a path and checks DataReady. It
 * then assigns the public control fields and calls InitControls and SetCanvas, after which the
 * drawer calls back into Draw to render. A canvas click is mapped back through the inverted view
 * matrix to board coordinates to pick a pin or part, while picking in a combo box or grid sets the
 * selection fields and refreshes the other controls. The _comboboxEventPrevented and
 * _dataGridEventPrevented flags stop programmatic updates of those controls from re-entering their
 * own change handlers, and updates made from worker threads go through Invoke.
 */
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Color = SharpDX.Color;
using Panel = System.Windows.Forms.Panel;

namespace BoardViewer
{
    /// <summary>
    /// Holds one opened board. Its public control fields must be assigned before InitControls,
    /// because InitControls binds data sources and attaches handlers to them.
    /// </summary>
    public class Boardview
    {
        /// <summary>
        /// Boardview drawer engine.
        /// </summary>
        public Drawer2D Drawer;

        /// <summary>
        /// Ready bool variable. Is true when the Data variable is ready to use.
        /// </summary>
        public bool DataReady;

        /// <summary>
        /// Ready bool variable. Is true when the Drawer variable is ready to use.
        /// </summary>
        public bool DrawerReady;

        /// <summary>
        /// Used to store part nets.
        /// </summary>
        public ComboBox NetsCombobox;

        /// <summary>
        /// Used to store board parts.
        /// </summary>
        public ComboBox PartsCombobox;

        /// <summary>
        /// Used to show top side of the board.
        /// </summary>
        public ToolStripButton ButtonSelectTopSide;

        /// <summary>
        /// Used to show bottom side of the board.
        /// </summary>
        public ToolStripButton ButtonSelectBottomSide;

        /// <summary>
        /// Grid listing the selected part's pins, with columns for side marker, pin label and net
        /// name. Choosing a row selects that pin and its net.
        /// </summary>
        public DataGridView BoardDataGridPart;
        /// <summary>
        /// Grid listing the selected net's pins, with columns for side marker, part name, pin label
        /// and part description. Choosing a row selects that pin and its part.
        /// </summary>
        public DataGridView BoardDataGridNet;

        /// <summary>
        /// Filled with the selected part's name by UpdateBoardDataGridPart. The part grid's
        /// selection handler reads it back to look up the part by name.
        /// </summary>
        public Label labelPartName;
        public Label labelPartInfo;
        /// <summary>
        /// Filled with the selected net's name by UpdateBoardDataGridNet. The net grid's selection
        /// handler reads it back to look up the net by name.
        /// </summary>
        public Label labelNetName;


        /// <summary>
        /// This type declares the sides of the board.
        /// </summary>
        public enum side
        {
            Top,
            Bottom
        }

        /// <summary>
        /// Bounding box of the board in board units, as returned by Data.GetBoardviewDimensions.
        /// </summary>
        public struct Dimensions
        {
            public int Width;
            public int Height;

            public int MinX;
            public int MaxX;
            public int MinY;
            public int MaxY;

            public bool IsEmpty()
            {
                // A default struct has all zeros, so an unset cache counts as empty. A board whose
                // width or height really is zero is recomputed on every access.
                return Width == 0 || Height == 0;
            }
        }

        /// <summary>
        /// Stays null when parsing fails, in which case DataReady stays false.
        /// </summary>
        private BoardDataSet Data;

        /// <summary>
        /// Defaults to Top, the first enum member, so ChangeSide(side.Top) on a fresh instance
        /// returns without doing anything.
        /// </summary>
        private side Side;

        /// <summary>
        /// Computes the dimensions on first use and caches them in _dimensions.
        /// </summary>
        private Dimensions Sizes
        {
            get
            {
                if (_dimensions.IsEmpty()) _dimensions = Data.GetBoardviewDimensions(false);
                return _dimensions;
            }
        }

        private Dimensions _dimensions;
        /// <summary>
        /// Position of the last left-button press. CanvasMouseClick compares it with the release
        /// position to tell a click from a drag.
        /// </summary>
        private int _mouseLeftButtonDownX;
        private int _mouseLeftButtonDownY;

        /// <summary>
        /// Set while the code itself changes a combo box selection, so the SelectedIndexChanged
        /// handlers ignore that change.
        /// </summary>
        private bool _comboboxEventPrevented;
        /// <summary>
        /// Set while the code rebuilds or clears a grid, or while a grid handler is running, so the
        /// SelectionChanged handlers ignore the resulting events.
        /// </summary>
        private bool _dataGridEventPrevented;

        /// <summary>
        /// Never meant to be null once the constructor succeeds: "nothing selected" is shown by a
        /// new row that was never added to its table, whose RowState is Detached. Every check below
        /// tests RowState rather than null.
        /// </summary>
        private BoardDataSet.PinsRow _selectedPin;
        private BoardDataSet.PartsRow _selectedPart;
        private BoardDataSet.NetsRow _selectedNet;

        private string _name;

        /// <summary>
        /// Parses the file, stores the data and sets up empty selections. On either parser error it
        /// shows the message and returns early, leaving DataReady false and the selection fields
        /// null.
        /// </summary>
        public Boardview(string filePath)
        {
            var parser = new FileParser(filePath);
            // The name is set before the error checks, so GetName still returns it for a board
            // that failed to load.
            _name = parser.BoardviewFile != null ? parser.BoardviewFile.Name : parser.BoardviewDir?.Name;

            if (parser.Error != null)
            {
                MessageBox.Show(parser.Error);
                return;
            }

            Data = parser.GetData();

            if (parser.Error != null)
            {
                MessageBox.Show(parser.Error);
                return;
            }
            DataReady = true;

            // Detached placeholder rows, so that the selection fields mean "nothing selected" from
            // the start.
            _selectedPin = Data.Pins.NewPinsRow();
            _selectedPart = Data.Parts.NewPartsRow();
            _selectedNet = Data.Nets.NewNetsRow();
        }

        /// <summary>
        /// Creates the drawer on the given control and routes its rendering to Draw. DrawerReady
        /// gates Draw and the view methods, so nothing is drawn or transformed before this call.
        /// </summary>
        public void SetCanvas(Control canvas)
        {
            // Create 2D boardview drawer.
            Drawer = new Drawer2D(canvas);
            Drawer.DrawMethod = Draw;

            DrawerReady = true;

            // Set event action on mouse click
            canvas.MouseClick += CanvasMouseClick;
            // MouseDown only records the press position. MouseClick reads it afterwards to decide
            // whether the press was a click.
            canvas.MouseDown += CanvasMouseDown;
        }

        /// <summary>
        /// Is triggered when the left button clicked.
        /// </summary>
        private void CanvasMouseDown(object sender, MouseEventArgs e)
        {
            // Only left presses are recorded, matching the left-button test in CanvasMouseClick.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            _mouseLeftButtonDownX = e.X;
            _mouseLeftButtonDownY = e.Y;
        }

        /// <summary>
        /// Is triggered when the button clicked.
        /// </summary>
        private void CanvasMouseClick(object sender, MouseEventArgs e)
        {
            // A release 3 or more pixels from the press on either axis counts as a drag and
            // selects nothing. For example, a press at (100,100) selects on release at (102,101)
            // but not at (103,100).
            const int clickAreaRadius = 3;

            // A middle click fits the whole board in view without changing the selection.
            if (e.Button == MouseButtons.Middle)
            {
                ShowBestView();
                return;
            }

            if (e.Button != MouseButtons.Left ||
                Math.Abs(_mouseLeftButtonDownX - e.X) >= clickAreaRadius ||
                Math.Abs(_mouseLeftButtonDownY - e.Y) >= clickAreaRadius)
            {
                return;
            }


            // Uses the current cursor position converted to canvas client coordinates, not e.X and
            // e.Y.
            var cursorPositionOnBoard = Drawer.Canvas.PointToClient(Cursor.Position);

            var point = new SharpDX.Vector2(cursorPositionOnBoard.X, cursorPositionOnBoard.Y);

            // TransformMatrix maps board coordinates to the screen, so its inverse maps the
            // clicked screen point back onto the board.
            var invertedTransformMatrix = Drawer.TransformMatrix;
            invertedTransformMatrix.Invert();

            var pointOnBoard = SharpDX.Matrix3x2.TransformPoint(invertedTransformMatrix, point);

            // Pins are tried first, limited to the side on view. A Detached result means no pin
            // was hit.
            _selectedPin = Data.GetPinByCoord(pointOnBoard.X, pointOnBoard.Y, Side == side.Top);

            // With no pin hit, the part under the cursor is tried. If there is none either, the
            // net is cleared. If a part is hit, the previous net stays selected and the pin
            // becomes the Detached result.
            if (_selectedPin.RowState == DataRowState.Detached)
            {
                _selectedPart = Data.GetPartByCoord(pointOnBoard.X, pointOnBoard.Y, Side == side.Top);

                if (_selectedPart.RowState == DataRowState.Detached)
                {
                    _selectedNet = Data.Nets.NewNetsRow();
                }
            }
            else
            {
                // The pin's net is found through the Nets_Pins relation. A pin with no net leaves
                // the previously selected net in place.
                var pinNet = (BoardDataSet.NetsRow)_selectedPin.GetParentRow(Data.Relations["Nets_Pins"]);

                if (pinNet != null)
                {
                    _selectedNet = pinNet;
                }

                _selectedPart = (BoardDataSet.PartsRow)_selectedPin.GetParentRow(Data.Relations["Parts_Pins"]);

                // A pin with no parent part gets a Detached placeholder, keeping the never-null
                // rule for _selectedPart.
                if (_selectedPart == null)
                {
                    _selectedPart = Data.Parts.NewPartsRow();
                }
            }

            // Grids and combo boxes are refreshed on a separate thread, so their update methods
            // take the Invoke branches. The canvas is redrawn right away on this thread.
            new Thread(UpdateControls).Start();
            Update();
        }

        /// <summary>
        /// Is triggered when the combobox changed value.
        /// </summary>
        private void ComboBoxParts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores changes made by ResetCombobox and UpdateCombobox.
            if (_comboboxEventPrevented) return;
            // An index of -1 means the box was cleared, so there is no row to select.
            if (PartsCombobox.SelectedIndex == -1) return;

            // The items are DataRowViews from the sorted DataView bound in InitControls, so the
            // underlying row is the selected part.
            _selectedPart = (BoardDataSet.PartsRow)((DataRowView)PartsCombobox.SelectedItem).Row;

            UpdateBoardDataGridPart();
            // Centers the view on the part. When the part has no Path, ShowSelectedPart returns
            // without moving or redrawing.
            ShowSelectedPart();
        }

        /// <summary>
        /// Is triggered when the combobox changed value.
        /// </summary>
        private void ComboBoxNets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_comboboxEventPrevented) return;
            if (NetsCombobox.SelectedIndex == -1) return;

            _selectedNet = (BoardDataSet.NetsRow)((DataRowView)NetsCombobox.SelectedItem).Row;

            // Keeps the selected pin only if it belongs to the newly chosen net. A pin with no
            // net, or one on another net, is replaced by a Detached placeholder.
            if (_selectedPin.RowState != DataRowState.Detached && (_selectedPin.IsNull("NetId") || _selectedPin.NetId != _selectedNet.Id))
            {
                _selectedPin = Data.Pins.NewPinsRow();
            }

            UpdateBoardDataGridNet();
            // Redraws so the new net's pins are highlighted, without moving the view.
            Update();
        }

        /// <summary>
        /// Turns the clicked part-grid row back into a pin row by matching the part and the pin
        /// label, then centers the view on that pin.
        /// </summary>
        private void dataGridViewSelectedPart_SelectionChanged(object sender, EventArgs e)
        {
            if (_dataGridEventPrevented || BoardDataGridPart.SelectedRows.Count == 0) return;
            // Held during the lookup so any SelectionChanged raised meanwhile is ignored. It is
            // released before the grid and combo box updates, which set the flag themselves.
            _dataGridEventPrevented = true;

            var selectedRow = BoardDataGridPart.SelectedRows[0];

            // The part comes from the name label rather than the row. The net comes from the row's
            // NetName column (cell 2), and the pin label from PinName (cell 1).
            _selectedPart = Data.GetPartByName(labelPartName.Text);
            _selectedNet = Data.GetNetByName((string)selectedRow.Cells[2].Value);

            var selectedPinName = (string)selectedRow.Cells[1].Value;

            // A part without an Id gives int.MinValue. That never equals the -1 used for pins
            // without a PartId, so the search then finds no pin.
            var selectedPartId = _selectedPart.IsNull("Id") ? int.MinValue : _selectedPart.Id;

            // Stays as a Detached placeholder if no pin matches.
            var selectedPin = Data.Pins.NewPinsRow();

            foreach (BoardDataSet.PinsRow pin in Data.Pins.Rows)
            {
                var currentName = pin.IsNull("Name") ? string.Empty : pin.Name;
                var currentPartId = pin.IsNull("PartId") ? -1 : pin.PartId;
                var currentNum = pin.IsNull("Num") ? string.Empty : pin.Num;

                if (currentPartId != selectedPartId)
                    continue;

                // The grid shows Num when present, otherwise Name, so either field may match the
                // cell text.
                if (currentName != selectedPinName && currentNum != selectedPinName)
                    continue;

                // The first matching pin in table order wins.
                selectedPin = pin;
                break;
            }

            _selectedPin = selectedPin;

            _dataGridEventPrevented = false;

            // Switches the view to the pin's side without redrawing, because ShowSelectedPoint
            // redraws next.
            ChangeSide(selectedPin.OnTop ? side.Top : side.Bottom);

            ShowSelectedPoint(selectedPin.X, selectedPin.Y);

            // Combo boxes are updated on a separate thread. The net grid is rebuilt here because
            // the net may have changed, while the part grid keeps the row the user picked.
            new Thread(UpdateComboboxes).Start();
            UpdateBoardDataGridNet();
        }

        /// <summary>
        /// Turns the clicked net-grid row back into a pin row by matching part, net and pin label,
        /// then centers the view on that pin.
        /// </summary>
        private void dataGridViewSelectedNet_SelectionChanged(object sender, EventArgs e)
        {
            if (_dataGridEventPrevented || BoardDataGridNet.SelectedRows.Count == 0) return;
            _dataGridEventPrevented = true;

            var selectedRow = BoardDataGridNet.SelectedRows[0];

            // Columns are PinSide, PartName, PinName and PartInfo, so cell 1 is the part name and
            // cell 2 the pin label. The net comes from the name label.
            _selectedPart = Data.GetPartByName((string)selectedRow.Cells[1].Value);
            _selectedNet = Data.GetNetByName(labelNetName.Text);

            var selectedPinName = (string)selectedRow.Cells[2].Value;

            // -1 for a missing part or net Id matches pins whose PartId or NetId is null, since
            // the loop maps null ids to -1 too.
            var partIdFind = _selectedPart.RowState == DataRowState.Detached ? -1 : _selectedPart.Id;
            var netIdFind = _selectedNet.IsNull("Id") ? -1 : _selectedNet.Id;

            var selectedPin = Data.Pins.NewPinsRow();

            foreach (BoardDataSet.PinsRow pin in Data.Pins.Rows)
            {
                var currentName = pin.IsNull("Name") ? string.Empty : pin.Name;
                var currentPartId = pin.IsNull("PartId") ? -1 : pin.PartId;
                var currentNetId = pin.IsNull("NetId") ? -1 : pin.NetId;
                var currentNum = pin.IsNull("Num") ? string.Empty : pin.Num;

                // Both part and net must match, because a part may have several pins with the same
                // label on different nets.
                if (currentPartId != partIdFind || currentNetId != netIdFind)
                    continue;

                if (currentName != selectedPinName && currentNum != selectedPinName)
                    continue;
                selectedPin = pin;
                break;
            }

            _selectedPin = selectedPin;

            _dataGridEventPrevented = false;

            ChangeSide(selectedPin.OnTop ? side.Top : side.Bottom);

            ShowSelectedPoint(selectedPin.X, selectedPin.Y);

            new Thread(UpdateComboboxes).Start();
            // Only the part grid is rebuilt, because the net stays the one the list was built
            // from.
            UpdateBoardDataGridPart();
        }

        /// <summary>
        /// Binds the combo boxes to views of the net and part tables sorted by name, clears their
        /// selection, then attaches all four change handlers. It needs Data loaded and the control
        /// fields assigned. Each binding goes through Invoke when called from a thread other than
        /// the control's.
        /// </summary>
        public void InitControls()
        {
            var netsViewSource = new DataView(Data.Nets) { Sort = "Name ASC" };
            if (NetsCombobox.InvokeRequired)
            {
                NetsCombobox.Invoke((Action<object>)(i => { NetsCombobox.DataSource = i; }), netsViewSource);
                // Nets use Name as their value member while parts use Id. Both display Name, which
                // UpdateCombobox searches with FindStringExact.
                NetsCombobox.Invoke((Action<string>)(i => { NetsCombobox.ValueMember = i; }), "Name");
                NetsCombobox.Invoke((Action<string>)(i => { NetsCombobox.DisplayMember = i; }), "Name");
            }
            else
            {
                NetsCombobox.DataSource = netsViewSource;
                NetsCombobox.ValueMember = "Name";
                NetsCombobox.DisplayMember = "Name";
            }

            var partsViewSource = new DataView(Data.Parts) { Sort = "Name ASC" };
            if (PartsCombobox.InvokeRequired)
            {
                PartsCombobox.Invoke((Action<object>)(i => { PartsCombobox.DataSource = i; }), partsViewSource);
                PartsCombobox.Invoke((Action<string>)(i => { PartsCombobox.ValueMember = i; }), "Id");
                PartsCombobox.Invoke((Action<string>)(i => { PartsCombobox.DisplayMember = i; }), "Name");
            }
            else
            {
                PartsCombobox.DataSource = partsViewSource;
                PartsCombobox.ValueMember = "Id";
                PartsCombobox.DisplayMember = "Name";
            }

            // Clears whatever item the binding selected. This runs before the handlers are
            // attached below, so the clearing triggers no selection.
            ResetComboboxes();

            PartsCombobox.SelectedIndexChanged += ComboBoxParts_SelectedIndexChanged;
            NetsCombobox.SelectedIndexChanged += ComboBoxNets_SelectedIndexChanged;

            BoardDataGridPart.SelectionChanged += dataGridViewSelectedPart_SelectionChanged;
            BoardDataGridNet.SelectionChanged += dataGridViewSelectedNet_SelectionChanged;
        }

        /// <summary>
        /// Runs on the worker thread started by CanvasMouseClick, so both callees reach the
        /// controls through Invoke.
        /// </summary>
        private void UpdateControls()
        {
            UpdateDataGrids();
            UpdateComboboxes();
        }

        /// <summary>
        /// Rebuilds the part grid from the selected part's pins sorted by Num, sets the part
        /// labels, and reselects the row of the selected pin.
        /// </summary>
        private void UpdateBoardDataGridPart()
        {
            _dataGridEventPrevented = true;
            // create table for the data grid
            var tableForDataGrid = new DataTable();
            tableForDataGrid.Columns.Add("PinSide", typeof(string));
            tableForDataGrid.Columns.Add("PinName", typeof(string));
            tableForDataGrid.Columns.Add("NetName", typeof(string));

            // With no part selected nothing is rebuilt, and the grid and labels keep their old
            // content. UpdateDataGrids calls ResetDataGrid for that case instead.
            if (_selectedPart.RowState != DataRowState.Detached)
            {
                var pinView = new DataView(Data.Pins)
                {
                    RowFilter = "PartId = " + _selectedPart.Id,
                    Sort = "Num ASC"
                };

                // Rows are added in the view's sorted order, so the counter gives the grid row
                // index. For example, a selected pin that is third in Num order gives index 2.
                int selectedRowIndex = -1;
                int rowCount = 0;
                foreach (var pin in pinView)
                {
                    var currentRow = (BoardDataSet.PinsRow)((DataRowView)pin).Row;
                    var netRow = currentRow.GetParentRow("Nets_Pins");

                    if (currentRow.Equals(_selectedPin))
                    {
                        selectedRowIndex = rowCount;
                    }

                    // Label is Num first, then Name, then empty. The net grid uses the opposite
                    // order, and the grid handlers accept either field.
                    var pinName = string.Empty;
                    if (!currentRow.IsNull("Num"))
                    {
                        pinName = currentRow.Num;
                    }
                    else if (!currentRow.IsNull("Name"))
                    {
                        pinName = currentRow.Name;
                    }
                    // The first marker is used for pins on the top side and the second for all
                    // others.
                    var pinSide = currentRow.OnTop ? "В" : "Н";
                    var connectedNet = netRow == null || netRow.IsNull("Name") ? string.Empty : (string)netRow["Name"];

                    tableForDataGrid.Rows.Add(pinSide, pinName, connectedNet);
                    rowCount++;
                }

                // Only the grid is tested for InvokeRequired. The labels live on the same form
                // thread and are invoked the same way.
                if (BoardDataGridPart.InvokeRequired)
                {
                    labelPartName.Invoke((Action<string>)(s => { labelPartName.Text = s; }), _selectedPart.Name);
                    labelPartInfo.Invoke((Action<string>)(s => { labelPartInfo.Text = s; }), _selectedPart.IsNull("Description") ? string.Empty : _selectedPart.Description);

                    BoardDataGridPart.Invoke((Action<object>)(o => { BoardDataGridPart.DataSource = o; }), tableForDataGrid);
                    // Selection is cleared after binding and only the selected pin's row is
                    // reselected, so a new table shows no other row as chosen.
                    BoardDataGridPart.Invoke(new Action(BoardDataGridPart.ClearSelection));

                    if (selectedRowIndex != -1)
                    {
                        BoardDataGridPart.Invoke((Action<int>)(idx => { BoardDataGridPart.Rows[idx].Selected = true; }), selectedRowIndex);
                    }
                }
                else
                {
                    labelPartName.Text = _selectedPart.Name;
                    labelPartInfo.Text = _selectedPart.IsNull("Description") ? string.Empty : _selectedPart.Description;

                    BoardDataGridPart.DataSource = tableForDataGrid;
                    BoardDataGridPart.ClearSelection();

                    if (selectedRowIndex != -1)
                    {
                        BoardDataGridPart.Rows[selectedRowIndex].Selected = true;
                    }
                }
            }
            _dataGridEventPrevented = false;
        }

        /// <summary>
        /// Rebuilds the net grid from the selected net's pins sorted by PartId, sets the net label,
        /// and reselects the row of the selected pin.
        /// </summary>
        private void UpdateBoardDataGridNet()
        {
            _dataGridEventPrevented = true;
            // create table for the data grid
            var tableForDataGrid = new DataTable();
            tableForDataGrid.Columns.Add("PinSide", typeof(string));
            tableForDataGrid.Columns.Add("PartName", typeof(string));
            tableForDataGrid.Columns.Add("PinName", typeof(string));
            tableForDataGrid.Columns.Add("PartInfo", typeof(string));
            
            // With no net selected the grid and label are left as they were. UpdateDataGrids
            // clears them in that case.
            if (_selectedNet.RowState != DataRowState.Detached)
            {
                var pinView = new DataView(Data.Pins)
                {
                    RowFilter = "NetId = " + _selectedNet.Id,
                    Sort = "PartId ASC"
                };

                int selectedRowIndex = -1;
                int rowCount = 0;

                foreach (var pin in pinView)
                {
                    var currentRow = (BoardDataSet.PinsRow)((DataRowView)pin).Row;
                    // A pin without a part gives a null parent, shown as an empty part name and
                    // description.
                    var partRow = currentRow.GetParentRow("Parts_Pins");

                    if (currentRow.Equals(_selectedPin))
                    {
                        selectedRowIndex = rowCount;
                    }
                    var partName = partRow == null || partRow.IsNull("Name") ? string.Empty : (string)partRow["Name"];
                    var partInfo = partRow == null || partRow.IsNull("Description") ? string.Empty : (string)partRow["Description"];
                    // The pin label: Name when present, otherwise Num, otherwise empty.
                    var pinName = currentRow.IsNull("Name") ? (currentRow.IsNull("Num") ? string.Empty : currentRow.Num) : currentRow.Name;
                    // Same side marker as the part grid: the first string for top pins, the second
                    // for others.
                    var pinSide = currentRow.OnTop ? "В" : "Н";

                    tableForDataGrid.Rows.Add(pinSide, partName, pinName, partInfo);

                    rowCount++;
                }

                if (BoardDataGridNet.InvokeRequired)
                {
                    labelNetName.Invoke((Action<string>)(s => { labelNetName.Text = s; }), _selectedNet.Name);

                    BoardDataGridNet.Invoke((Action<object>)(o => { BoardDataGridNet.DataSource = o; }), tableForDataGrid);
                    BoardDataGridNet.Invoke(new Action(BoardDataGridNet.ClearSelection));

                    if (selectedRowIndex != -1)
                    {
                        BoardDataGridNet.Invoke((Action<int>)(idx => { BoardDataGridNet.Rows[idx].Selected = true; }), selectedRowIndex);
                    }
                }
                else
                {
                    labelNetName.Text = _selectedNet.Name;

                    BoardDataGridNet.DataSource = tableForDataGrid;
                    BoardDataGridNet.ClearSelection();

                    if (selectedRowIndex != -1)
                    {
                        BoardDataGridNet.Rows[selectedRowIndex].Selected = true;
                    }
                }
            }
            _dataGridEventPrevented = false;
        }

        /// <summary>
        /// Rebuilds each grid whose selection is set and empties the other, so a grid never lists a
        /// part or net that is no longer selected.
        /// </summary>
        private void UpdateDataGrids()
        {
            if (_selectedNet.RowState != DataRowState.Detached)
            {
                UpdateBoardDataGridNet();
            }
            else
            {
                ResetDataGrid(BoardDataGridNet);
            }

            if (_selectedPart.RowState != DataRowState.Detached)
            {
                UpdateBoardDataGridPart();
            }
            else
            {
                ResetDataGrid(BoardDataGridPart);
            }
        }

        /// <summary>
        /// Empties one grid and its labels, holding the grid flag so clearing raises no selection
        /// handling. The part grid clears both part labels, and any other grid clears the net
        /// label.
        /// </summary>
        private void ResetDataGrid(DataGridView dataGrid)
        {
            _dataGridEventPrevented = true;

            if (dataGrid.InvokeRequired)
            {
                if (dataGrid.DataSource != null)
                {
                    // A bound grid always holds the DataTable assigned by the update methods.
                    // Clearing the table removes its rows but keeps its columns.
                    var dataSource = (DataTable)dataGrid.DataSource;
                    dataGrid.Invoke(new Action(dataSource.Clear));
                }
                else
                {
                    // An unbound grid has its rows removed directly.
                    dataGrid.Invoke(new Action(dataGrid.Rows.Clear));
                }

                dataGrid.Invoke(new Action(dataGrid.Refresh));

                if (dataGrid.Equals(BoardDataGridPart))
                {
                    labelPartName.Invoke((Action<string>)(s => { labelPartName.Text = s; }), string.Empty);
                    labelPartInfo.Invoke((Action<string>)(s => { labelPartInfo.Text = s; }), string.Empty);
                }
                else
                {
                    labelNetName.Invoke((Action<string>)(s => { labelNetName.Text = s; }), string.Empty);
                }
            }
            else
            {
                if (dataGrid.DataSource != null)
                {
                    var dataSource = (DataTable)dataGrid.DataSource;
                    dataSource.Clear();
                }
                else
                {
                    dataGrid.Rows.Clear();
                }

                dataGrid.Refresh();

                if (dataGrid.Equals(BoardDataGridPart))
                {
                    labelPartName.Text = string.Empty;
                    labelPartInfo.Text = string.Empty;
                }
                else
                {
                    labelNetName.Text = string.Empty;
                }
            }
            _dataGridEventPrevented = false;
        }

        private void ResetDataGrids()
        {
            ResetDataGrid(BoardDataGridPart);
            ResetDataGrid(BoardDataGridNet);
        }

        /// <summary>
        /// Deselects the box and restores its normal back color, with the combo box flag held so
        /// the handlers ignore the change.
        /// </summary>
        private void ResetCombobox(ComboBox combobox)
        {
            _comboboxEventPrevented = true;
            if (combobox.InvokeRequired)
            {
                combobox.Invoke((Action<int>)(i => { combobox.SelectedIndex = i; }), -1);
                combobox.Invoke((Action<int>)(i => { combobox.SelectedIndex = i; }), -1);
                combobox.Invoke((Action<System.Drawing.Color>)(i => { combobox.BackColor = i; }), Config.ComboboxBackColor);
            }
            else
            {
                combobox.SelectedIndex = -1;
                combobox.SelectedIndex = -1;
                combobox.BackColor = Config.ComboboxBackColor;
            }
            _comboboxEventPrevented = false;
        }

        private void ResetComboboxes()
        {
            ResetCombobox(NetsCombobox);
            ResetCombobox(PartsCombobox);
        }

        /// <summary>
        /// Selects the item whose text exactly equals the selected part's or net's name and marks
        /// the box with the highlight color. FindStringExact returns -1 when no item matches, which
        /// leaves the box with no selection.
        /// </summary>
        private void UpdateCombobox(ComboBox combobox)
        {
            _comboboxEventPrevented = true;
            if (combobox.InvokeRequired)
            {
                // The box itself decides the source: the parts box uses the part's name, and any
                // other box the net's.
                combobox.Invoke((Action<int>)(i => { combobox.SelectedIndex = i; }), combobox.FindStringExact(combobox.Equals(PartsCombobox) ? _selectedPart.Name : _selectedNet.Name));
                combobox.Invoke((Action<System.Drawing.Color>)(i => { combobox.BackColor = i; }), Config.ComboboxHighlightedColor);
            }
            else
            {
                combobox.SelectedIndex = combobox.FindStringExact(combobox.Equals(PartsCombobox) ? _selectedPart.Name : _selectedNet.Name);
                combobox.BackColor = Config.ComboboxHighlightedColor;
            }
            _comboboxEventPrevented = false;
        }
        
        /// <summary>
        /// Each box shows its selection when one is set and is reset otherwise. This runs on worker
        /// threads from the click and grid handlers.
        /// </summary>
        private void UpdateComboboxes()
        {
            if (_selectedNet.RowState != DataRowState.Detached)
            {
                UpdateCombobox(NetsCombobox);
            }
            else
            {
                ResetCombobox(NetsCombobox);
            }

            if (_selectedPart.RowState != DataRowState.Detached)
            {
                UpdateCombobox(PartsCombobox);
            }
            else
            {
                ResetCombobox(PartsCombobox);
            }
        }

        /// <summary>
        /// Returns a name of the file that was opened.
        /// </summary>
        /// <returns>The file's name, or the folder's for a board in a folder.</returns>
        public string GetName()
        {
            // May be null when the parser found neither a file nor a folder.
            return _name;
        }

        /// <summary>
        /// Display <see cref="side"/>  on the screen.
        /// </summary>
        /// <param name="sd"><see cref="side"/> of the board to display.</param>
        public void ChangeSide(side sd, bool needUpdate = false)
        {
            // Does nothing before SetCanvas, or when the requested side is already shown.
            if (!DrawerReady) return;
            if (sd == Side) return;

            Side = sd;

            if (Side == side.Top)
            {
                // Sets Side first, then clicks the matching toolbar button, so whatever the form
                // attached to that button runs.
                ButtonSelectTopSide.PerformClick();
            }
            else
            {
                ButtonSelectBottomSide.PerformClick();
            }

            // Redraws only on request. Callers that reposition the view afterwards redraw there
            // instead.
            if (needUpdate)
                Update();
        }

        /// <summary>
        /// Rotate the boardview on a specified angle.
        /// </summary>
        /// <param name="angle">Rotation angle.</param>
        public void Rotate(float angle)
        {
            // Only the drawer's rotation changes. The view is rebuilt from Drawer.Angle by
            // ShowSelectedPoint and ShowBestView.
            if (!DrawerReady) return;

            Drawer.RotateCanvas(angle);
        }

        /// <summary>
        /// Zoom in the boardview.
        /// </summary>
        /// <param name="delta"></param>
        public void Zoom(float delta)
        {
            if (!DrawerReady) return;

            // Zooms about the canvas center. The half sizes use integer division before becoming
            // floats.
            Drawer.ZoomCenterVector = new SharpDX.Vector2(Drawer.Canvas.Width / 2, Drawer.Canvas.Height / 2);

            Drawer.ZoomCanvas(delta);
        }

        public void Update()
        {
            // Safe to call before SetCanvas or during drawing, when it simply returns.
            if (!DrawerReady) return;

            Drawer.Draw();
        }

        public void ShowSelectedPart()
        {
            // A part without an outline cannot be located, so the method returns without changing
            // side or view.
            if (_selectedPart.IsNull("Path")) return;

            // Switches side by clicking the toolbar button directly rather than through
            // ChangeSide.
            if (_selectedPart.OnTop)
            {
                ButtonSelectTopSide.PerformClick();
            }
            else
            {
                ButtonSelectBottomSide.PerformClick();
            }

            // The outline is stored as a PointF array. Its bounding-box center is used as the
            // part's position.
            var partPath = (PointF[])_selectedPart.Path;

            var minX = float.MaxValue;
            var minY = float.MaxValue;
            var maxX = float.MinValue;
            var maxY = float.MinValue;

            foreach (var pin in partPath)
            {
                minX = Math.Min(minX, pin.X);
                maxX = Math.Max(maxX, pin.X);
                minY = Math.Min(minY, pin.Y);
                maxY = Math.Max(maxY, pin.Y);
            }

            // Center of the bounding box. For example, x from 10 to 30 and y from 5 to 15 gives
            // (20, 10).
            ShowSelectedPoint(((maxX - minX) / 2f) + minX, ((maxY - minY) / 2f) + minY);
        }

        /// <summary>
        /// Rebuilds the view so that the board point (x, y) sits at the canvas center, keeping the
        /// current scale and angle, then redraws.
        /// </summary>
        public void ShowSelectedPoint(float x, float y)
        {
            var canvasCenterPoint = new SharpDX.Vector2(Drawer.Canvas.Width / 2, Drawer.Canvas.Height / 2);
            // Shift that moves the point onto the canvas center. For example, on an 800x600
            // canvas, the point (100, 50) gives a shift of (300, 250).
            var transfX = canvasCenterPoint.X - x;
            var transfY = canvasCenterPoint.Y - y;

            var translationMatrix = SharpDX.Matrix3x2.Translation(transfX, transfY);
            var scalingMatrix = SharpDX.Matrix3x2.Scaling(Drawer.Scale, Drawer.Scale, canvasCenterPoint);
            // Drawer.Angle is in degrees, while Matrix3x2.Rotation takes radians.
            var rad = (float)(Math.PI / 180 * Drawer.Angle);
            var rotationMatrix = SharpDX.Matrix3x2.Rotation(rad, canvasCenterPoint);

            // Multiplied left to right, which translates first and then scales and rotates about
            // the canvas center, so the centered point stays in the middle.
            Drawer.TransformMatrix = translationMatrix * scalingMatrix * rotationMatrix;
            Update();
        }

        /// <summary>
        /// Fits the whole board into the canvas, centered, at the current rotation.
        /// </summary>
        public void ShowBestView()
        {
            if (!DrawerReady) return;

            const float border = 0;
            var width = Sizes.Width + border;
            var height = Sizes.Height + border;

            var canvasCenterPoint = new SharpDX.Vector2(Drawer.Canvas.Width / 2, Drawer.Canvas.Height / 2);
            // Center of the board's bounding box in board units. The steps below mirror
            // ShowSelectedPoint but with a computed scale.
            var totalCenterPoint = new SharpDX.Vector2((width / 2f) + Sizes.MinX, (height / 2f) + Sizes.MinY);
            var transfX = canvasCenterPoint.X - totalCenterPoint.X;
            var transfY = canvasCenterPoint.Y - totalCenterPoint.Y;

            var translationMatrix = SharpDX.Matrix3x2.Translation(transfX, transfY);

            // At 90 or 270 degrees the board's width runs up the screen, so the canvas height is
            // compared with the board width. For an 800x600 canvas and a 400x200 board, 0 degrees
            // gives min(600/200, 800/400) = 2, while 90 degrees gives min(600/400, 800/200) = 1.5.
            if (Drawer.Angle % 180 != 0)
            {
                Drawer.Scale = Math.Min(Drawer.Canvas.Height / width, Drawer.Canvas.Width / height);
            }
            else
            {
                Drawer.Scale = Math.Min(Drawer.Canvas.Height / height, Drawer.Canvas.Width / width);
            }

            var scalingMatrix = SharpDX.Matrix3x2.Scaling(Drawer.Scale, Drawer.Scale, canvasCenterPoint);

            var rad = (float)(Math.PI / 180 * Drawer.Angle);
            var rotationMatrix = SharpDX.Matrix3x2.Rotation(rad, canvasCenterPoint);

            Drawer.TransformMatrix = translationMatrix * scalingMatrix * rotationMatrix;
            Update();
        }

        /// <summary>
        /// Drawer callback that clears the target and draws the outline, then the pins and nails,
        /// then the part outlines. Parts come last because the pin pass collects
        /// highlightedPartIds, which the part pass uses for coloring.
        /// </summary>
        private void Draw(SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            if (!DrawerReady) return;

            // Sum used to mirror x about the board's vertical center line with x' = totalWidth -
            // x. For example, with MinX 10 and Width 100, totalWidth is 120, so 10 maps to 110 and
            // 110 maps to 10.
            var totalWidth = (Sizes.MinX * 2) + Sizes.Width;

            renderTarget.BeginDraw();

            // Cleared during drawing so that a nested Draw, Update or view call returns at once.
            // It is set again after EndDraw.
            DrawerReady = false;

            renderTarget.Clear(Color.Black);

            // used to draw thin shapes
            float scale = Drawer.Scale == 0 ? 1 : Drawer.Scale;

            var highlightedPartIds = new List<int>();

            // -1 stands for no selection and is compared against part and net ids below.
            var selectedNetId = -1;
            var selectedPartId = -1;

            if (_selectedPart.RowState != DataRowState.Detached)
            {
                selectedPartId = _selectedPart.Id;
            }
            if (_selectedNet.RowState != DataRowState.Detached)
            {
                selectedNetId = _selectedNet.Id;
            }

            #region draw contour

            if (Config.ShowContour)
            {
                var pathGeometry = new SharpDX.Direct2D1.PathGeometry(renderTarget.Factory);
                var sink = pathGeometry.Open();

                bool shapeOpened = false;
                // An outline needs at least two points. Otherwise only the geometry and sink are
                // disposed.
                if (Data.Contour.Rows.Count > 1)
                {
                    foreach (BoardDataSet.ContourRow point in Data.Contour.Rows)
                    {
                        var x = point.X;
                        var y = point.Y;

                        // The outline is mirrored when the top side is shown.
                        if (Side == side.Top)
                        {
                            x = totalWidth - x;
                        }

                        if (!shapeOpened)
                        {
                            sink.BeginFigure(new SharpDX.Vector2(x, y), SharpDX.Direct2D1.FigureBegin.Hollow);
                            shapeOpened = true;
                        }
                        else
                        {
                            sink.AddLine(new SharpDX.Vector2(x, y));
                        }
                    }
                    // The figure is left open, so the last outline point is not joined back to the
                    // first.
                    sink.EndFigure(SharpDX.Direct2D1.FigureEnd.Open);
                    sink.Close();

                    var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.BoardviewContourColor);
                    // The stroke is in board units and scaled by the transform, so a width of
                    // 1/scale keeps the line about one pixel wide at any zoom.
                    renderTarget.DrawGeometry(pathGeometry, brush, 1 / scale);
                    brush.Dispose();
                }

                pathGeometry.Dispose();
                sink.Dispose();
            }

            #endregion

            #region draw pins and nails

            if (Config.ShowPins || Config.ShowNails)
            {
                foreach (BoardDataSet.PinsRow pin in Data.Pins.Rows)
                {
                    var x = pin.X;
                    var y = pin.Y;

                    var currentSide = pin.OnTop ? side.Top : side.Bottom;
                    // A pin with no part gets 0, which the nail test below treats as not belonging
                    // to a part.
                    var partId = pin.IsPartIdNull() ? 0 : pin.PartId;
                    var bothSide = pin.BothSide;
                    var isNail = pin.IsNail;

                    // Pins on the hidden side are skipped, except through-hole pins when holes are
                    // shown.
                    if (currentSide != Side && !(bothSide && Config.ShowHoles)) continue;

                    // With nails hidden, a nail belonging to a part is drawn as an ordinary pin,
                    // while a free nail is skipped.
                    if (Config.ShowNails == false)
                    {
                        if (isNail)
                        {
                            if (partId > 0)
                            {
                                isNail = false;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }

                    // With pins hidden, only remaining nails are drawn. A part's nail that was
                    // turned into a pin above is therefore skipped when both are hidden.
                    if (Config.ShowPins == false)
                    {
                        if (isNail == false) continue;
                    }

                    // mirror holes for the back side
                    if (bothSide && currentSide != Side)
                    {
                        // Through-hole pins from the other side are mirrored to match the side on
                        // view.
                        x = totalWidth - x;
                    }

                    // Net highlighting depends on Config.HighlightSelectedNet. Pins with a null
                    // NetId are never highlighted.
                    var isPinHighlighted = Config.HighlightSelectedNet && !pin.IsNull("NetId") && pin.NetId == selectedNetId;
                    var isPinSelected = pin.Equals(_selectedPin);
                    var pinRadius = isNail ? Config.NailRadius : Config.PinRadius;
                    // Selection takes precedence over net highlighting. Plain pins and nails get
                    // only an outline, with no fill.
                    if (isNail)
                    {
                        if (isPinSelected)
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.SelectedNailContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();

                            brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.SelectedNailFillColor);
                            renderTarget.FillEllipse(ellipse, brush);
                            brush.Dispose();
                        }
                        else if (isPinHighlighted)
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.HighlightedNailContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();

                            brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.HighlightedNailFillColor);
                            renderTarget.FillEllipse(ellipse, brush);
                            brush.Dispose();
                        }
                        else
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.NailContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();
                        }
                    }
                    else
                    {
                        if (isPinSelected)
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.SelectedPinContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();

                            brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.SelectedPinFillColor);
                            renderTarget.FillEllipse(ellipse, brush);
                            brush.Dispose();
                        }
                        else if (isPinHighlighted)
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.HighlightedPinContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();

                            brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.HighlightedPinFillColor);
                            renderTarget.FillEllipse(ellipse, brush);
                            brush.Dispose();

                            // Only highlighted ordinary pins register their part, so only those
                            // parts get the highlight color. An id may be added more than once,
                            // which Contains ignores.
                            highlightedPartIds.Add(partId);
                        }
                        else
                        {
                            var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, Config.PinContourColor);
                            var ellipse = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(x, y), pinRadius, pinRadius);
                            renderTarget.DrawEllipse(ellipse, brush, 1 / scale);
                            brush.Dispose();
                        }
                    }
                }
            }

            #endregion

            // Only parts on the side on view with a stored outline are drawn. Their points are
            // used as stored, without mirroring.
            foreach (BoardDataSet.PartsRow part in Data.Parts.Rows)
            {
                var currentSide = part.OnTop ? side.Top : side.Bottom;

                if (currentSide != Side) continue;
                if (part.IsNull("Path")) continue;

                // At most one part can match the selected id. An unselected part is highlighted if
                // one of its pins lies on the selected net.
                var isSelected = part.Id == selectedPartId;
                var isHighlighted = highlightedPartIds.Contains(part.Id);

                var pathGeometry = new SharpDX.Direct2D1.PathGeometry(renderTarget.Factory);
                var sink = pathGeometry.Open();

                // read points from parts path
                var points = (PointF[])part.Path;

                // The first point starts the figure, so a Path must hold at least one point.
                sink.BeginFigure(new SharpDX.Vector2(points[0].X, points[0].Y), SharpDX.Direct2D1.FigureBegin.Hollow);

                for (var i = 1; i < points.Length; i++)
                {
                    sink.AddLine(new SharpDX.Vector2(points[i].X, points[i].Y));
                }

                // Part outlines are closed, joining the last point back to the first.
                sink.EndFigure(SharpDX.Direct2D1.FigureEnd.Closed);
                sink.Close();

                SharpDX.Color color;

                // Selected beats highlighted, and highlighted beats the normal color.
                if (isSelected)
                {
                    color = Config.SelectedPartContourColor;
                }
                else
                {
                    color = isHighlighted ? Config.HighlightedPartContourColor : Config.PartContourColor;
                }

                var brush = new SharpDX.Direct2D1.SolidColorBrush(renderTarget, color);

                renderTarget.DrawGeometry(pathGeometry, brush, 1 / scale);

                brush.Dispose();

                pathGeometry.Dispose();
                sink.Dispose();
            }

            // Ends the frame before reopening DrawerReady, so calls made while drawing stay
            // blocked until the frame is finished.
            renderTarget.EndDraw();
            DrawerReady = true;
        }

        /// <summary>
        /// Dispose the methods in the the boardview
        /// </summary>
        public void Dispose()
        {
            if (DataReady)
            {
                Data.Clear();
                Data.Dispose();
            }

            // The drawer is released only when SetCanvas has run and no frame is in progress.
            if (DrawerReady)
            {
                // Invalidates the canvas before the handlers and drawer are released.
                Drawer.Canvas.Invalidate();
                Drawer.Canvas.MouseClick -= CanvasMouseClick;
                Drawer.Canvas.MouseDown -= CanvasMouseDown;
                Drawer.Dispose();
            }

            if (PartsCombobox != null || NetsCombobox != null)
            {
                PartsCombobox.SelectedIndexChanged -= ComboBoxParts_SelectedIndexChanged;
                NetsCombobox.SelectedIndexChanged -= ComboBoxNets_SelectedIndexChanged;
            }

            if (BoardDataGridPart != null || BoardDataGridNet != null)
            {
                BoardDataGridPart.SelectionChanged -= dataGridViewSelectedPart_SelectionChanged;
                BoardDataGridNet.SelectionChanged -= dataGridViewSelectedNet_SelectionChanged;

                // Runs after the grid handlers are detached, so clearing the grids triggers
                // nothing here.
                ResetDataGrids();
            }


            GC.SuppressFinalize(this);
        }
    }    
}
