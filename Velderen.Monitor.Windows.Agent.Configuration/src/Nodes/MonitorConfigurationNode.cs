/*
 * Edit page for the three monitor settings held by Package. Initialize copies the stored values
 * into three text boxes, or disables the page when no configuration was loaded. Every edit
 * recomputes IsDirty against those stored values. Save copies the boxes back, has Package write
 * the file, then calls Reset.
 */
using System;
using Velderen.Configuration;
using System.Windows.Forms;

namespace Velderen.Monitor.Windows.Agent.Configuration.Nodes
{
    public class MonitorConfigurationNode : ConfigurationNodeBase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.Label lblDirectoryAddress;
        private System.Windows.Forms.TextBox txtRemotingURI;
        private System.Windows.Forms.TextBox txtNodeName;
        private System.Windows.Forms.TextBox txtDirectoryAddress;
        private System.Windows.Forms.Label lblRemotingURI;
        private System.Windows.Forms.Label lblNodeName;
        private System.ComponentModel.IContainer components = null;

        public MonitorConfigurationNode()
            : base("Monitor Agent Configuration", null)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

        }

        public override void Initialize()
        {
            base.Initialize();

            // With no configuration there is nothing to show, so the page is disabled and its
            // boxes keep their empty text.
            if (!Package.HasMonitorConfiguration)
            {
                Enabled = false;
                return;
            }

            // Each assignment raises TextChanged, so OnTextChanged recomputes IsDirty as the boxes
            // fill.
            txtDirectoryAddress.Text = Package.MonitorConfiguration.DirectoryUrl;
            txtNodeName.Text = Package.MonitorConfiguration.NodeName;
            txtRemotingURI.Text = Package.MonitorConfiguration.RemotingUrl;
        }

        public override void Save()
        {
            base.Save();

            if (!Package.HasMonitorConfiguration)
                return;

            // Values go into the shared MonitorConfiguration before SaveMonitorConfiguration,
            // which writes that object into the document and saves it.
            Package.MonitorConfiguration.DirectoryUrl = txtDirectoryAddress.Text;
            Package.MonitorConfiguration.NodeName = txtNodeName.Text;
            Package.MonitorConfiguration.RemotingUrl = txtRemotingURI.Text;
            Package.SaveMonitorConfiguration();

            Reset();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (!Package.HasMonitorConfiguration)
                return;

            // Dirty means at least one box differs from its stored value, so typing a value back
            // to what is stored clears the flag.
            IsDirty = (txtDirectoryAddress.Text != Package.MonitorConfiguration.DirectoryUrl)
                   || (txtNodeName.Text != Package.MonitorConfiguration.NodeName)
                   || (txtRemotingURI.Text != Package.MonitorConfiguration.RemotingUrl);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #region Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDirectoryAddress = new System.Windows.Forms.Label();
            this.lblNodeName = new System.Windows.Forms.Label();
            this.lblRemotingURI = new System.Windows.Forms.Label();
            this.txtDirectoryAddress = new System.Windows.Forms.TextBox();
            this.txtNodeName = new System.Windows.Forms.TextBox();
            this.txtRemotingURI = new System.Windows.Forms.TextBox();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Controls.Add(this.txtRemotingURI);
            groupBox1.Controls.Add(this.txtNodeName);
            groupBox1.Controls.Add(this.txtDirectoryAddress);
            groupBox1.Controls.Add(this.lblRemotingURI);
            groupBox1.Controls.Add(this.lblNodeName);
            groupBox1.Controls.Add(this.lblDirectoryAddress);
            groupBox1.Location = new System.Drawing.Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(520, 111);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Monitor Agent Configuration";
            // 
            // lblDirectoryAddress
            // 
            this.lblDirectoryAddress.AutoSize = true;
            this.lblDirectoryAddress.Location = new System.Drawing.Point(27, 23);
            this.lblDirectoryAddress.Name = "lblDirectoryAddress";
            this.lblDirectoryAddress.Size = new System.Drawing.Size(96, 13);
            this.lblDirectoryAddress.TabIndex = 0;
            this.lblDirectoryAddress.Text = "Directory address:";
            // 
            // lblNodeName
            // 
            this.lblNodeName.AutoSize = true;
            this.lblNodeName.Location = new System.Drawing.Point(58, 50);
            this.lblNodeName.Name = "lblNodeName";
            this.lblNodeName.Size = new System.Drawing.Size(65, 13);
            this.lblNodeName.TabIndex = 1;
            this.lblNodeName.Text = "Node name:";
            // 
            // lblRemotingURI
            // 
            this.lblRemotingURI.AutoSize = true;
            this.lblRemotingURI.Location = new System.Drawing.Point(46, 79);
            this.lblRemotingURI.Name = "lblRemotingURI";
            this.lblRemotingURI.Size = new System.Drawing.Size(77, 13);
            this.lblRemotingURI.TabIndex = 2;
            this.lblRemotingURI.Text = "Remoting URI:";
            // 
            // txtDirectoryAddress
            // 
            this.txtDirectoryAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDirectoryAddress.Location = new System.Drawing.Point(149, 20);
            this.txtDirectoryAddress.Name = "txtDirectoryAddress";
            this.txtDirectoryAddress.Size = new System.Drawing.Size(338, 21);
            this.txtDirectoryAddress.TabIndex = 3;
            this.txtDirectoryAddress.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // txtNodeName
            // 
            this.txtNodeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNodeName.Location = new System.Drawing.Point(149, 50);
            this.txtNodeName.Name = "txtNodeName";
            this.txtNodeName.Size = new System.Drawing.Size(338, 21);
            this.txtNodeName.TabIndex = 4;
            this.txtNodeName.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // txtRemotingURI
            // 
            this.txtRemotingURI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRemotingURI.Location = new System.Drawing.Point(149, 79);
            this.txtRemotingURI.Name = "txtRemotingURI";
            this.txtRemotingURI.Size = new System.Drawing.Size(338, 21);
            this.txtRemotingURI.TabIndex = 5;
            this.txtRemotingURI.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // MonitorConfigurationNode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "MonitorConfigurationNode";
            this.Size = new System.Drawing.Size(526, 356);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
