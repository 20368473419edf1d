using System;
using System.Drawing;
using System.Windows.Forms;

namespace BoardViewer.Forms
{
    partial class ParamsBox
    {
        private System.ComponentModel.IContainer components;

        //Form Components

        private TabControl tabControlParams;
        private TabPage tabPageAssociations;
        private TabPage tabPageView;
        private Label labelAssociations;
        private Button buttonOk;
        private Button buttonCancel;
        private ListView listViewFileAssociation;
        private Button buttonUnassociateAll;
        private Button buttonAssociateAll;
        private CheckBox checkBoxShowContour;
        private CheckBox checkBoxShowPins;
        private CheckBox checkBoxShowNails;
        private CheckBox checkBoxShowHoles;
        private CheckBox checkBoxHighlightSelectedNet;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tabControlParams = new TabControl();
            this.tabPageAssociations = new TabPage();
            this.buttonUnassociateAll = new Button();
            this.buttonAssociateAll = new Button();
            this.listViewFileAssociation = new ListView();
            this.labelAssociations = new Label();
            this.tabPageView = new TabPage();
            this.checkBoxShowContour = new CheckBox();
            this.checkBoxShowPins = new CheckBox();
            this.checkBoxShowNails = new CheckBox();
            this.checkBoxShowHoles = new CheckBox();
            this.checkBoxHighlightSelectedNet = new CheckBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.tabControlParams.SuspendLayout();
            this.tabPageAssociations.SuspendLayout();
            this.tabPageView.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControlParams
            // 
            this.tabControlParams.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tabControlParams.Controls.Add(this.tabPageView);
            this.tabControlParams.Controls.Add(this.tabPageAssociations);
            this.tabControlParams.Location = new Point(0, 12);
            this.tabControlParams.Name = "tabControlParams";
            this.tabControlParams.SelectedIndex = 0;
            this.tabControlParams.Size = new Size(532, 265);
            this.tabControlParams.TabIndex = 0;
            // 
            // tabPageAssociations
            // 
            this.tabPageAssociations.Controls.Add(this.buttonUnassociateAll);
            this.tabPageAssociations.Controls.Add(this.buttonAssociateAll);
            this.tabPageAssociations.Controls.Add(this.listViewFileAssociation);
            this.tabPageAssociations.Controls.Add(this.labelAssociations);
            this.tabPageAssociations.Location = new Point(4, 22);
            this.tabPageAssociations.Name = "tabPageAssociations";
            this.tabPageAssociations.Padding = new Padding(3);
            this.tabPageAssociations.Size = new Size(524, 239);
            this.tabPageAssociations.TabIndex = 0;
            this.tabPageAssociations.Text = "Ассоциации";
            this.tabPageAssociations.UseVisualStyleBackColor = true;
            // 
            // buttonUnassociateAll
            // 
            this.buttonUnassociateAll.AutoSize = true;
            this.buttonUnassociateAll.Location = new Point(297, 192);
            this.buttonUnassociateAll.Name = "buttonUnassociateAll";
            this.buttonUnassociateAll.Size = new Size(113, 23);
            this.buttonUnassociateAll.TabIndex = 3;
            this.buttonUnassociateAll.Text = "Снять все отметки";
            this.buttonUnassociateAll.TextAlign = ContentAlignment.MiddleRight;
            this.buttonUnassociateAll.UseVisualStyleBackColor = true;
            this.buttonUnassociateAll.Click += new EventHandler (this.buttonUnassociateAll_Click);
            // 
            // buttonAssociateAll
            // 
            this.buttonAssociateAll.AutoSize = true;
            this.buttonAssociateAll.Location = new Point(129, 192);
            this.buttonAssociateAll.Name = "buttonAssociateAll";
            this.buttonAssociateAll.Size = new Size(104, 23);
            this.buttonAssociateAll.TabIndex = 2;
            this.buttonAssociateAll.Text = "Выбрать все";
            this.buttonAssociateAll.UseVisualStyleBackColor = true;
            this.buttonAssociateAll.Click += new EventHandler (this.buttonAssociateAll_Click);
            // 
            // listViewFileAssociation
            // 
            this.listViewFileAssociation.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.listViewFileAssociation.BorderStyle = BorderStyle.None;
            this.listViewFileAssociation.CheckBoxes = true;
            this.listViewFileAssociation.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.listViewFileAssociation.HeaderStyle = ColumnHeaderStyle.None;
            this.listViewFileAssociation.Location = new Point(52, 65);
            this.listViewFileAssociation.Name = "listViewFileAssociation";
            this.listViewFileAssociation.Size = new Size(421, 102);
            this.listViewFileAssociation.TabIndex = 1;
            this.listViewFileAssociation.UseCompatibleStateImageBehavior = false;
            this.listViewFileAssociation.View = View.List;
            // 
            // labelAssociations
            // 
            this.labelAssociations.AutoSize = true;
            this.labelAssociations.Location = new Point(49, 18);
            this.labelAssociations.Name = "labelAssociations";
            this.labelAssociations.Size = new Size(424, 13);
            this.labelAssociations.TabIndex = 0;
            this.labelAssociations.Text = "Назначить BoardViewer программой по умолчанию для следующих типов файлов :";
            // 
            // tabPageView
            // 
            this.tabPageView.Controls.Add(this.checkBoxShowContour);
            this.tabPageView.Controls.Add(this.checkBoxShowPins);
            this.tabPageView.Controls.Add(this.checkBoxShowNails);
            this.tabPageView.Controls.Add(this.checkBoxShowHoles);
            this.tabPageView.Controls.Add(this.checkBoxHighlightSelectedNet);
            this.tabPageView.Location = new Point(4, 22);
            this.tabPageView.Name = "tabPageView";
            this.tabPageView.Padding = new Padding(3);
            this.tabPageView.Size = new Size(524, 239);
            this.tabPageView.TabIndex = 1;
            this.tabPageView.Text = "Вид";
            this.tabPageView.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowContour
            // 
            this.checkBoxShowContour.AutoSize = true;
            this.checkBoxShowContour.Location = new Point(52, 18);
            this.checkBoxShowContour.Name = "checkBoxShowContour";
            this.checkBoxShowContour.TabIndex = 0;
            this.checkBoxShowContour.Text = "Контур";
            this.checkBoxShowContour.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowPins
            // 
            this.checkBoxShowPins.AutoSize = true;
            this.checkBoxShowPins.Location = new Point(52, 48);
            this.checkBoxShowPins.Name = "checkBoxShowPins";
            this.checkBoxShowPins.TabIndex = 1;
            this.checkBoxShowPins.Text = "Пины";
            this.checkBoxShowPins.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowNails
            // 
            this.checkBoxShowNails.AutoSize = true;
            this.checkBoxShowNails.Location = new Point(52, 78);
            this.checkBoxShowNails.Name = "checkBoxShowNails";
            this.checkBoxShowNails.TabIndex = 2;
            this.checkBoxShowNails.Text = "Гвозди";
            this.checkBoxShowNails.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowHoles
            // 
            this.checkBoxShowHoles.AutoSize = true;
            this.checkBoxShowHoles.Location = new Point(52, 108);
            this.checkBoxShowHoles.Name = "checkBoxShowHoles";
            this.checkBoxShowHoles.TabIndex = 3;
            this.checkBoxShowHoles.Text = "Отверстия другой стороны";
            this.checkBoxShowHoles.UseVisualStyleBackColor = true;
            // 
            // checkBoxHighlightSelectedNet
            // 
            this.checkBoxHighlightSelectedNet.AutoSize = true;
            this.checkBoxHighlightSelectedNet.Location = new Point(52, 138);
            this.checkBoxHighlightSelectedNet.Name = "checkBoxHighlightSelectedNet";
            this.checkBoxHighlightSelectedNet.TabIndex = 4;
            this.checkBoxHighlightSelectedNet.Text = "Подсвечивать выбранную цепь";
            this.checkBoxHighlightSelectedNet.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(372, 279);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(453, 279);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.RightToLeft = RightToLeft.No;
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ParamsBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(532, 309);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.tabControlParams);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParamsBox";
            this.Padding = new Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Параметры";
            this.tabControlParams.ResumeLayout(false);
            this.tabPageAssociations.ResumeLayout(false);
            this.tabPageAssociations.PerformLayout();
            this.tabPageView.ResumeLayout(false);
            this.tabPageView.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
