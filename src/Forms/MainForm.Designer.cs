using System;
using System.Drawing;
using System.Windows.Forms;

namespace BoardViewer.Forms
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components;

        //Form Components

        private ToolStrip toolStrip;
        private ToolStripButton buttonOpen;
        private ToolStripButton buttonSelectTopSide;
        private ToolStripButton buttonSelectBottomSide;
        private ToolStripButton buttonRotate;
        private ToolStripButton buttonZoomIn;
        private ToolStripButton buttonZoomOut;
        private ToolStripButton buttonBestView;
        private ToolStripButton buttonParams;
        private Panel canvas;
        private TableLayoutPanel tableLayoutPanelSide;
        private ComboBox comboBoxParts;
        private Label labelPartName;
        private Label labelPartInfo;
        private DataGridView dataGridViewPart;
        private ComboBox comboBoxNets;
        private Label labelNetName;
        private DataGridView dataGridViewNet;
        private OpenFileDialog openFileDialog;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStrip = new ToolStrip();
            this.buttonOpen = new ToolStripButton();
            this.buttonSelectTopSide = new ToolStripButton();
            this.buttonSelectBottomSide = new ToolStripButton();
            this.buttonRotate = new ToolStripButton();
            this.buttonZoomIn = new ToolStripButton();
            this.buttonZoomOut = new ToolStripButton();
            this.buttonBestView = new ToolStripButton();
            this.buttonParams = new ToolStripButton();
            this.canvas = new Panel();
            this.tableLayoutPanelSide = new TableLayoutPanel();
            this.comboBoxParts = new ComboBox();
            this.labelPartName = new Label();
            this.labelPartInfo = new Label();
            this.dataGridViewPart = new DataGridView();
            this.comboBoxNets = new ComboBox();
            this.labelNetName = new Label();
            this.dataGridViewNet = new DataGridView();
            this.openFileDialog = new OpenFileDialog();
            this.toolStrip.SuspendLayout();
            this.tableLayoutPanelSide.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewNet)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.buttonOpen,
            new ToolStripSeparator(),
            this.buttonSelectTopSide,
            this.buttonSelectBottomSide,
            new ToolStripSeparator(),
            this.buttonRotate,
            this.buttonZoomIn,
            this.buttonZoomOut,
            this.buttonBestView,
            new ToolStripSeparator(),
            this.buttonParams});
            this.toolStrip.Location = new Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new Size(1024, 25);
            this.toolStrip.TabIndex = 0;
            // 
            // buttonOpen
            // 
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Text = "Открыть";
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            // 
            // buttonSelectTopSide
            // 
            this.buttonSelectTopSide.Name = "buttonSelectTopSide";
            this.buttonSelectTopSide.Text = "Верх";
            this.buttonSelectTopSide.Click += new EventHandler(this.buttonSelectTopSide_Click);
            // 
            // buttonSelectBottomSide
            // 
            this.buttonSelectBottomSide.Name = "buttonSelectBottomSide";
            this.buttonSelectBottomSide.Text = "Низ";
            this.buttonSelectBottomSide.Click += new EventHandler(this.buttonSelectBottomSide_Click);
            // 
            // buttonRotate
            // 
            this.buttonRotate.Name = "buttonRotate";
            this.buttonRotate.Text = "Повернуть";
            this.buttonRotate.Click += new EventHandler(this.buttonRotate_Click);
            // 
            // buttonZoomIn
            // 
            this.buttonZoomIn.Name = "buttonZoomIn";
            this.buttonZoomIn.Text = "Увеличить";
            this.buttonZoomIn.Click += new EventHandler(this.buttonZoomIn_Click);
            // 
            // buttonZoomOut
            // 
            this.buttonZoomOut.Name = "buttonZoomOut";
            this.buttonZoomOut.Text = "Уменьшить";
            this.buttonZoomOut.Click += new EventHandler(this.buttonZoomOut_Click);
            // 
            // buttonBestView
            // 
            this.buttonBestView.Name = "buttonBestView";
            this.buttonBestView.Text = "Вся плата";
            this.buttonBestView.Click += new EventHandler(this.buttonBestView_Click);
            // 
            // buttonParams
            // 
            this.buttonParams.Name = "buttonParams";
            this.buttonParams.Text = "Параметры";
            this.buttonParams.Click += new EventHandler(this.buttonParams_Click);
            // 
            // canvas
            // 
            this.canvas.BackColor = Color.Black;
            this.canvas.Dock = DockStyle.Fill;
            this.canvas.Name = "canvas";
            this.canvas.TabIndex = 1;
            // 
            // tableLayoutPanelSide
            // 
            this.tableLayoutPanelSide.ColumnCount = 1;
            this.tableLayoutPanelSide.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelSide.Controls.Add(this.comboBoxParts, 0, 0);
            this.tableLayoutPanelSide.Controls.Add(this.labelPartName, 0, 1);
            this.tableLayoutPanelSide.Controls.Add(this.labelPartInfo, 0, 2);
            this.tableLayoutPanelSide.Controls.Add(this.dataGridViewPart, 0, 3);
            this.tableLayoutPanelSide.Controls.Add(this.comboBoxNets, 0, 4);
            this.tableLayoutPanelSide.Controls.Add(this.labelNetName, 0, 5);
            this.tableLayoutPanelSide.Controls.Add(this.dataGridViewNet, 0, 6);
            this.tableLayoutPanelSide.Dock = DockStyle.Right;
            this.tableLayoutPanelSide.Name = "tableLayoutPanelSide";
            this.tableLayoutPanelSide.RowCount = 7;
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelSide.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelSide.Size = new Size(320, 675);
            this.tableLayoutPanelSide.TabIndex = 2;
            // 
            // comboBoxParts
            // 
            this.comboBoxParts.Dock = DockStyle.Fill;
            this.comboBoxParts.Name = "comboBoxParts";
            this.comboBoxParts.TabIndex = 0;
            // 
            // labelPartName
            // 
            this.labelPartName.AutoSize = true;
            this.labelPartName.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            this.labelPartName.Name = "labelPartName";
            this.labelPartName.TabIndex = 1;
            // 
            // labelPartInfo
            // 
            this.labelPartInfo.AutoSize = true;
            this.labelPartInfo.Name = "labelPartInfo";
            this.labelPartInfo.TabIndex = 2;
            // 
            // dataGridViewPart
            // 
            this.dataGridViewPart.AllowUserToAddRows = false;
            this.dataGridViewPart.AllowUserToDeleteRows = false;
            this.dataGridViewPart.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewPart.Dock = DockStyle.Fill;
            this.dataGridViewPart.MultiSelect = false;
            this.dataGridViewPart.Name = "dataGridViewPart";
            this.dataGridViewPart.ReadOnly = true;
            this.dataGridViewPart.RowHeadersVisible = false;
            this.dataGridViewPart.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewPart.TabIndex = 3;
            // 
            // comboBoxNets
            // 
            this.comboBoxNets.Dock = DockStyle.Fill;
            this.comboBoxNets.Name = "comboBoxNets";
            this.comboBoxNets.TabIndex = 4;
            // 
            // labelNetName
            // 
            this.labelNetName.AutoSize = true;
            this.labelNetName.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            this.labelNetName.Name = "labelNetName";
            this.labelNetName.TabIndex = 5;
            // 
            // dataGridViewNet
            // 
            this.dataGridViewNet.AllowUserToAddRows = false;
            this.dataGridViewNet.AllowUserToDeleteRows = false;
            this.dataGridViewNet.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewNet.Dock = DockStyle.Fill;
            this.dataGridViewNet.MultiSelect = false;
            this.dataGridViewNet.Name = "dataGridViewNet";
            this.dataGridViewNet.ReadOnly = true;
            this.dataGridViewNet.RowHeadersVisible = false;
            this.dataGridViewNet.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewNet.TabIndex = 6;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Платы|*.brd;*.bdv;*.bv;*.asc;*.bom;*.cst;*.lst;*.cad;*.fz;*.f2b";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1024, 700);
            this.Controls.Add(this.canvas);
            this.Controls.Add(this.tableLayoutPanelSide);
            this.Controls.Add(this.toolStrip);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BoardViewer";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.tableLayoutPanelSide.ResumeLayout(false);
            this.tableLayoutPanelSide.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewNet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
