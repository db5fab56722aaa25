using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for one of Package's settings objects: a labelled text box for each setting,
    /// filled from the settings object and written back to it on Save.
    /// </summary>
    public abstract class SettingsPageNode : ConfigurationNodeBase
    {
        class Setting
        {
            internal TextBox Box;
            internal Func<string> Read;
            internal Action<string> Write;
        }

        readonly List<Setting> settings = new List<Setting>();
        readonly GroupBox groupBox;
        int top = 20;

        protected SettingsPageNode(string displayText)
            : base(displayText, null)
        {
            groupBox = new GroupBox();
            groupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox.Location = new System.Drawing.Point(3, 3);
            groupBox.Size = new System.Drawing.Size(520, 30);
            groupBox.TabStop = false;
            groupBox.Text = displayText;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(groupBox);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Size = new System.Drawing.Size(526, 356);
        }

        /// <summary>
        /// False when Package has no settings object for this page; the page is then disabled.
        /// </summary>
        protected abstract bool HasSettings { get; }

        /// <summary>
        /// Writes Package's settings to their file.
        /// </summary>
        protected abstract void SaveSettings();

        /// <summary>
        /// Adds a row; the text box is named "txt" + name.
        /// </summary>
        protected void AddSetting(string name, string label, Func<string> read, Action<string> write, int lines = 1)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Location = new System.Drawing.Point(12, top + 3);
            lbl.Text = label;

            TextBox box = new TextBox();
            box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            box.Location = new System.Drawing.Point(190, top);
            box.Name = "txt" + name;
            box.Multiline = lines > 1;
            box.ScrollBars = lines > 1 ? ScrollBars.Both : ScrollBars.None;
            box.WordWrap = false;
            box.Size = new System.Drawing.Size(318, lines > 1 ? 13 * lines + 8 : 21);
            box.TabIndex = settings.Count;
            box.TextChanged += new EventHandler(this.OnTextChanged);

            groupBox.Controls.Add(lbl);
            groupBox.Controls.Add(box);
            top += box.Height + 8;
            groupBox.Height = top + 4;

            settings.Add(new Setting { Box = box, Read = read, Write = write });
        }

        public override void Initialize()
        {
            base.Initialize();

            if (!HasSettings)
            {
                Enabled = false;
                return;
            }

            foreach (Setting setting in settings)
                setting.Box.Text = setting.Read() ?? String.Empty;
        }

        public override void Save()
        {
            base.Save();

            if (!HasSettings)
                return;

            // The values go into Package's settings first, because the save writes from there.
            foreach (Setting setting in settings)
                setting.Write(setting.Box.Text);
            SaveSettings();

            Reset();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (!HasSettings)
                return;

            bool dirty = false;
            foreach (Setting setting in settings)
                dirty |= setting.Box.Text != (setting.Read() ?? String.Empty);
            IsDirty = dirty;
        }
    }
}
