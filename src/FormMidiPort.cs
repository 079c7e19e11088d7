/*
 * Lets the user pick MIDI in and out devices from the lists reported by the parent's midi object,
 * and stores each chosen index and name in set1. On Load, InitMidi fills both combo boxes and
 * reselects the entries whose names match the saved port names. Changing a selection writes set1
 * at once, so Cancel does not undo it. OK and Re-Open both reopen the ports from the stored
 * indices, output first and then input; only OK closes the dialog.
 */
namespace RC808Edit
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FormMidiPort : Form
    {
        private Button buttonCancel;
        private Button buttonOK;
        private Button buttonReOpen;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private IContainer components = null;
        private Label label1;
        private Label label2;
        private Form1 parent;

        public FormMidiPort()
        {
            this.InitializeComponent();
        }

        public FormMidiPort(Form1 frm)
        {
            this.parent = frm;
            this.InitializeComponent();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.OpenMidiOut();
            this.OpenMidiIn();
        }

        /// <summary>
        /// Works like OK but has no DialogResult, so the dialog stays open for another try.
        /// </summary>
        private void buttonReOpen_Click(object sender, EventArgs e)
        {
            this.OpenMidiOut();
            this.OpenMidiIn();
        }

        /// <summary>
        /// comboBox1 is the In list. Its index equals the midi device number because InitMidi adds
        /// the names in device order.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.parent.set1.iMidiInDevice = this.comboBox1.SelectedIndex;
            this.parent.set1.sMidiInPortName = this.parent.midi.GetInDeviceName(this.parent.set1.iMidiInDevice);
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.parent.set1.iMidiOutDevice = this.comboBox2.SelectedIndex;
            this.parent.set1.sMidiOutPortName = this.parent.midi.GetOutDeviceName(this.parent.set1.iMidiOutDevice);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FormMidiPort_Load(object sender, EventArgs e)
        {
            this.InitMidi();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(FormMidiPort));
            this.comboBox1 = new ComboBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.buttonReOpen = new Button();
            this.label1 = new Label();
            this.comboBox2 = new ComboBox();
            this.label2 = new Label();
            base.SuspendLayout();
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(47, 98);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(414, 20);
            this.comboBox1.TabIndex = 0;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(41, 195);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 24);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(380, 195);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 24);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonReOpen.Location = new Point(41, 144);
            this.buttonReOpen.Name = "buttonReOpen";
            this.buttonReOpen.Size = new Size(99, 24);
            this.buttonReOpen.TabIndex = 3;
            this.buttonReOpen.Text = "Re-Open";
            this.buttonReOpen.UseVisualStyleBackColor = true;
            this.buttonReOpen.Click += new EventHandler(this.buttonReOpen_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(49, 78);
            this.label1.Name = "label1";
            this.label1.Size = new Size(102, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "Select MIDI In Port";
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new Point(47, 38);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(414, 20);
            this.comboBox2.TabIndex = 5;
            this.comboBox2.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(49, 19);
            this.label2.Name = "label2";
            this.label2.Size = new Size(111, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "Select MIDI Out Port";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(501, 242);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.comboBox2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.buttonReOpen);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.comboBox1);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "FormMidiPort";
            this.Text = "Midi Port";
            base.Load += new EventHandler(this.FormMidiPort_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Matches on saved names rather than saved indices: a name found at position i replaces
        /// the stored index with i. With duplicate names the last match wins. With no match the box
        /// stays unselected and the stored index is left unchanged.
        /// </summary>
        private void InitMidi()
        {
            int numDevs = this.parent.midi.GetInNumDevs();
            int foundIndex = -1;
            for (int i = 0; i < numDevs; i++)
            {
                string inDeviceName = this.parent.midi.GetInDeviceName(i);
                this.comboBox1.Items.Add(inDeviceName);
                if (inDeviceName == this.parent.set1.sMidiInPortName)
                {
                    foundIndex = i;
                    this.parent.set1.iMidiInDevice = i;
                }
            }
            if (foundIndex >= 0)
            {
                // Setting SelectedIndex also raises comboBox1_SelectedIndexChanged, which writes
                // the same index and name again.
                this.comboBox1.SelectedIndex = foundIndex;
                this.parent.set1.sMidiInPortName = this.parent.midi.GetInDeviceName(foundIndex);
            }
            numDevs = this.parent.midi.GetOutNumDevs();
            foundIndex = -1;
            for (int j = 0; j < numDevs; j++)
            {
                string outDeviceName = this.parent.midi.GetOutDeviceName(j);
                this.comboBox2.Items.Add(outDeviceName);
                if (outDeviceName == this.parent.set1.sMidiOutPortName)
                {
                    foundIndex = j;
                    this.parent.set1.iMidiOutDevice = j;
                }
            }
            if (foundIndex >= 0)
            {
                this.comboBox2.SelectedIndex = foundIndex;
                this.parent.set1.sMidiOutPortName = this.parent.midi.GetOutDeviceName(foundIndex);
            }
        }

        /// <summary>
        /// Closes any open input port first, then opens the stored device. An index below 0 leaves
        /// input closed, and a failed open only shows a warning.
        /// </summary>
        private void OpenMidiIn()
        {
            if (this.parent.midi.bInPortOpen)
            {
                this.parent.midi.CloseInPort();
            }
            if (this.parent.set1.iMidiInDevice >= 0)
            {
                bool opened = this.parent.midi.OpenInPort(this.parent.set1.iMidiInDevice);
                if (!opened)
                {
                    this.parent.WARN_MESSAGE("Failed to open MIDI in port");
                }
            }
        }

        private void OpenMidiOut()
        {
            if (this.parent.midi.bOutPortOpen)
            {
                this.parent.midi.CloseOutPort();
            }
            if (this.parent.set1.iMidiOutDevice >= 0)
            {
                bool opened = this.parent.midi.OpenOutPort(this.parent.set1.iMidiOutDevice);
                if (!opened)
                {
                    this.parent.WARN_MESSAGE("Failed to open MIDI out port");
                }
            }
        }
    }
}
