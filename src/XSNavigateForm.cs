/*
 * Provides a small dialog that steps the active view through the reference attachments of the
 * active model, one per station. ShowForm keeps a single form in a static field, creating it only
 * when none is alive, then attaches it to MicroStation and shows it. When shown, the form sets its
 * versioned title, loads the attachments and subscribes to model changes; on close it detaches,
 * disposes and unsubscribes. RefreshXSPortList fills the combo box and a parallel list of origins
 * in the same order. Every navigation button only changes the selected index, and the
 * selection-changed handler does the zooming.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;

namespace ORD.Utilities
{
    public class XSNavigateForm : Adapter
    {
        #region - Module Level Declarations -

        /// <summary>
        /// The one dialog instance; it is cleared on close so the next key-in builds a fresh form.
        /// </summary>
        private static XSNavigateForm mainDialog;
        private AddIn _AddIn;
        /// <summary>
        /// Entry i holds the origin for combo item i, so the two lists must always be rebuilt
        /// together.
        /// </summary>
        private List<XSPort> m_xsPortList = new List<XSPort>();

        public XSNavigateForm() : base()
        {
            InitializeComponent();
        }

        internal XSNavigateForm(AddIn addIn)
        {
            _AddIn = addIn;

            InitializeComponent();
        }


        internal static void ShowForm(AddIn addIn)
        {
            // A closed form is disposed and cannot be shown again, so a new one is created in that
            // case.
            if (mainDialog == null || mainDialog.IsDisposed)
            {
                mainDialog = new XSNavigateForm();
            }

            mainDialog.AttachAsTopLevelForm(addIn, false);

            XSNavigateAddIn.ActiveForm = mainDialog;

            mainDialog.Show();
        }

        #endregion

        #region - Mainform Events -

        private void XSNavigateForm_Shown(object sender, EventArgs e)
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Each part is padded to two digits, so version 1.2.3 gives the title suffix
            // "01.02.03".
            string strAssemblyVersion = ver.Major.ToString("00") + "." + ver.Minor.ToString("00") + "." + ver.Build.ToString("00");
            this.Text = "Navigate Cross Sections - v" + strAssemblyVersion;

            RefreshXSPortList();

            // Subscribed here and removed in FormClosed, so reloads happen only while the dialog
            // is open.
            XSNavigateAddIn.Addin.ModelChangedEvent += ModelChangedHandler;
        }

        private void XSNavigateForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaching before disposing releases the MicroStation attachment; nulling the field
            // lets ShowForm create a new form next time.
            if (mainDialog != null)
            {
                mainDialog.DetachFromMicroStation();
                mainDialog.Dispose(true);
                mainDialog = null;
            }
            XSNavigateAddIn.Addin.ModelChangedEvent -= ModelChangedHandler;
        }

        #endregion

        #region - Subroutines and Functions -

        private void ModelChangedHandler(AddIn sender, AddIn.ModelChangedEventArgs eventArgs)
        {
            // Only a switch of the active model rebuilds the list; other model changes are
            // ignored.
            if (eventArgs.Change == AddIn.ModelChangedEventArgs.ChangeType.Active)
            {
                RefreshXSPortList();
            }
        }

        private void RefreshXSPortList()
        {
            m_xsPortList.Clear();
            this.cboStation.Items.Clear();

            // Each attachment adds its description to the combo box and its master-file origin to
            // m_xsPortList, keeping both in the same order.
            DgnAttachmentCollection attachments = XSNavigateAddIn.ActiveDgnModel().GetDgnAttachments();
            foreach (DgnAttachment attachment in attachments)
            {
                this.cboStation.Items.Add(attachment.AttachDescription);
                var attOrigin = new DPoint3d();
                attachment.GetMasterOrigin(ref attOrigin);
                m_xsPortList.Add(new XSPort(attOrigin, attachment.AttachDescription));
            }
            if (cboStation.Items.Count > 0)
            {
                // Selecting the first station fires SelectedIndexChanged, so the view jumps to it
                // as soon as the list loads. An empty model leaves no selection.
                cboStation.SelectedIndex = 0;
            }
        }

        #endregion

        #region - Controls Events -

        private void cboStation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Lookup is by index, not text, so attachments that share a description each keep
            // their own origin; with nothing selected (index -1) there is nothing to zoom to.
            XSPort xsPort = cboStation.SelectedIndex >= 0 ? m_xsPortList[cboStation.SelectedIndex] : null;
            if (xsPort != null)
            {
                var viewport = Session.GetActiveViewport();
                if (viewport != null)
                {
                    // Uses the attachment's origin as the zoom point with a factor of 1.0, then
                    // updates all views.
                    viewport.Zoom(xsPort.Origin, 1.0, true);
                    Session.Instance.Keyin("Update View Extended All");
                }
            }
        }

        private void btnFirstSection_Click(object sender, EventArgs e)
        {
            // Skips the assignment when the first station is already selected, so no redundant
            // zoom is raised.
            if (cboStation.Items.Count > 0 && cboStation.SelectedIndex != 0)
            {
                cboStation.SelectedIndex = 0;
            }
        }

        private void btnPreviousSection_Click(object sender, EventArgs e)
        {
            if (cboStation.Items.Count > 0 && cboStation.SelectedIndex > 0)
            {
                // Guarded by the > 0 check; without it, stepping back from -1 (no selection) or 0
                // would raise an out-of-range error.
                cboStation.SelectedIndex -= 1;
            }
        }

        private void btnNextSection_Click(object sender, EventArgs e)
        {
            // With three items, index 2 equals Count - 1, so nothing happens; from no selection
            // (-1) the step lands on index 0.
            if (cboStation.Items.Count > 0 && cboStation.SelectedIndex != (cboStation.Items.Count - 1))
            {
                cboStation.SelectedIndex += 1;
            }
        }

        private void btnLastSection_Click(object sender, EventArgs e)
        {
            // Jumps straight to index Count - 1 unless it is already selected.
            if (cboStation.Items.Count > 0 && cboStation.SelectedIndex != (cboStation.Items.Count - 1))
            {
                cboStation.SelectedIndex = cboStation.Items.Count - 1;
            }
        }

        #endregion

        #region - Dispose Event -
        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base adapter cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region - Windows Form Designer generated code -

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox cboStation;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnNextSection;
        private System.Windows.Forms.Button btnPreviousSection;
        private System.Windows.Forms.Button btnFirstSection;
        private System.Windows.Forms.Button btnLastSection;

        /// <summary>
        /// Lays out the combo box and the four buttons; the title ends in "v" here and gets its
        /// number in XSNavigateForm_Shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnNextSection = new System.Windows.Forms.Button();
            this.btnPreviousSection = new System.Windows.Forms.Button();
            this.btnFirstSection = new System.Windows.Forms.Button();
            this.btnLastSection = new System.Windows.Forms.Button();
            this.cboStation = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnNextSection
            // 
            this.btnNextSection.Image = global::ORD.Utilities.Properties.Resources.MoveRt16;
            this.btnNextSection.Location = new System.Drawing.Point(117, 39);
            this.btnNextSection.Name = "btnNextSection";
            this.btnNextSection.Size = new System.Drawing.Size(34, 24);
            this.btnNextSection.TabIndex = 3;
            this.toolTip1.SetToolTip(this.btnNextSection, "Next Section");
            this.btnNextSection.UseVisualStyleBackColor = true;
            this.btnNextSection.Click += new System.EventHandler(this.btnNextSection_Click);
            // 
            // btnPreviousSection
            // 
            this.btnPreviousSection.Image = global::ORD.Utilities.Properties.Resources.MoveLt16;
            this.btnPreviousSection.Location = new System.Drawing.Point(77, 39);
            this.btnPreviousSection.Name = "btnPreviousSection";
            this.btnPreviousSection.Size = new System.Drawing.Size(34, 24);
            this.btnPreviousSection.TabIndex = 2;
            this.toolTip1.SetToolTip(this.btnPreviousSection, "Previous Section");
            this.btnPreviousSection.UseVisualStyleBackColor = true;
            this.btnPreviousSection.Click += new System.EventHandler(this.btnPreviousSection_Click);
            // 
            // btnFirstSection
            // 
            this.btnFirstSection.Image = global::ORD.Utilities.Properties.Resources.MoveBegin_16;
            this.btnFirstSection.Location = new System.Drawing.Point(37, 39);
            this.btnFirstSection.Name = "btnFirstSection";
            this.btnFirstSection.Size = new System.Drawing.Size(34, 24);
            this.btnFirstSection.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnFirstSection, "First Section");
            this.btnFirstSection.UseVisualStyleBackColor = true;
            this.btnFirstSection.Click += new System.EventHandler(this.btnFirstSection_Click);
            // 
            // btnLastSection
            // 
            this.btnLastSection.Image = global::ORD.Utilities.Properties.Resources.MoveEnd_16;
            this.btnLastSection.Location = new System.Drawing.Point(157, 39);
            this.btnLastSection.Name = "btnLastSection";
            this.btnLastSection.Size = new System.Drawing.Size(34, 24);
            this.btnLastSection.TabIndex = 4;
            this.toolTip1.SetToolTip(this.btnLastSection, "Last Section");
            this.btnLastSection.UseVisualStyleBackColor = true;
            this.btnLastSection.Click += new System.EventHandler(this.btnLastSection_Click);
            // 
            // cboStation
            // 
            this.cboStation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cboStation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboStation.FormattingEnabled = true;
            this.cboStation.Location = new System.Drawing.Point(77, 12);
            this.cboStation.MaxDropDownItems = 15;
            this.cboStation.Name = "cboStation";
            this.cboStation.Size = new System.Drawing.Size(117, 21);
            this.cboStation.TabIndex = 0;
            this.cboStation.SelectedIndexChanged += new System.EventHandler(this.cboStation_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(1, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 17);
            this.label1.TabIndex = 10;
            this.label1.Text = "Station:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // XSNavigateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(231, 73);
            this.Controls.Add(this.btnLastSection);
            this.Controls.Add(this.btnFirstSection);
            this.Controls.Add(this.btnPreviousSection);
            this.Controls.Add(this.btnNextSection);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboStation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "XSNavigateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Navigate Cross Sections - v";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.XSNavigateForm_FormClosed);
            this.Shown += new System.EventHandler(this.XSNavigateForm_Shown);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
