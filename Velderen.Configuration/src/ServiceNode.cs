using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velderen.Configuration
{
    /// <summary>
    /// Page showing the state of a Windows service, with buttons to start and stop it. The page is
    /// working (the Configurator is locked) while it waits for the service to change state.
    /// </summary>
    public class ServiceNode : ConfigurationNodeBase
    {
        /// <summary>
        /// WaitForStatus gives up after this and throws, and ChangeStatus reports that in a message
        /// box.
        /// </summary>
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        private readonly string serviceName;
        private Label lblServiceName;
        private Label lblStatus;
        private Button btnStart;
        private Button btnStop;

        public ServiceNode(string displayText, string serviceName)
            : base(displayText, null)
        {
            this.serviceName = serviceName;
            InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();
            UpdateStatus();
        }

        /// <summary>
        /// A service that can't be queried (not installed, no service manager) shows the reason
        /// and leaves both buttons disabled.
        /// </summary>
        private void UpdateStatus()
        {
            // Both buttons are disabled first, so any failure below leaves them off.
            btnStart.Enabled = btnStop.Enabled = false;
            try
            {
                using (ServiceController controller = new ServiceController(serviceName))
                {
                    ServiceControllerStatus status = controller.Status;
                    lblStatus.Text = status.ToString();
                    // Start is offered only from Stopped, and Stop only from Running when the
                    // service accepts stop. Pending states enable neither button.
                    btnStart.Enabled = status == ServiceControllerStatus.Stopped;
                    btnStop.Enabled = status == ServiceControllerStatus.Running && controller.CanStop;
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Unknown: " + ex.Message;
            }
        }

        /// <summary>
        /// Runs as a click handler with nothing awaiting it, so every exception must be caught here
        /// or it would surface on the UI thread.
        /// </summary>
        private async void ChangeStatus(bool start)
        {
            IsWorking = true;
            try
            {
                // The start or stop and the wait run on a pool thread so the UI stays responsive
                // for up to 30 seconds.
                await Task.Run(() =>
                {
                    using (ServiceController controller = new ServiceController(serviceName))
                    {
                        if (start)
                            controller.Start();
                        else
                            controller.Stop();
                        controller.WaitForStatus(start ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped,
                            StatusTimeout);
                    }
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // After the await this runs on the UI thread again, so the controls can be
                // updated. The status is read again whether the change succeeded or not.
                IsWorking = false;
                UpdateStatus();
            }
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            ChangeStatus(true);
        }

        private void OnStopClick(object sender, EventArgs e)
        {
            ChangeStatus(false);
        }

        private void InitializeComponent()
        {
            GroupBox groupBox = new GroupBox();
            Label lblServiceNameCaption = new Label();
            Label lblStatusCaption = new Label();
            this.lblServiceName = new Label();
            this.lblStatus = new Label();
            this.btnStart = new Button();
            this.btnStop = new Button();
            groupBox.SuspendLayout();
            this.SuspendLayout();

            groupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox.Controls.Add(lblServiceNameCaption);
            groupBox.Controls.Add(this.lblServiceName);
            groupBox.Controls.Add(lblStatusCaption);
            groupBox.Controls.Add(this.lblStatus);
            groupBox.Controls.Add(this.btnStart);
            groupBox.Controls.Add(this.btnStop);
            groupBox.Location = new System.Drawing.Point(3, 3);
            groupBox.Size = new System.Drawing.Size(520, 111);
            groupBox.TabStop = false;
            groupBox.Text = DisplayText;

            lblServiceNameCaption.AutoSize = true;
            lblServiceNameCaption.Location = new System.Drawing.Point(27, 23);
            lblServiceNameCaption.Text = "Service name:";

            this.lblServiceName.AutoSize = true;
            this.lblServiceName.Location = new System.Drawing.Point(149, 23);
            this.lblServiceName.Text = serviceName;

            lblStatusCaption.AutoSize = true;
            lblStatusCaption.Location = new System.Drawing.Point(27, 50);
            lblStatusCaption.Text = "Status:";

            this.lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.Location = new System.Drawing.Point(149, 50);
            this.lblStatus.Size = new System.Drawing.Size(338, 13);

            this.btnStart.Location = new System.Drawing.Point(149, 76);
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "S&tart";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.OnStartClick);

            this.btnStop.Location = new System.Drawing.Point(230, 76);
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "St&op";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.OnStopClick);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(groupBox);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Size = new System.Drawing.Size(526, 356);
            groupBox.ResumeLayout(false);
            groupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
