/*
 * Lets the user edit the metronome settings held in the parent form's set1 object. The Load
 * handler copies set1 into the controls and the OK handler copies them back. Cancel runs no code,
 * so set1 changes only on OK. A radio pair picks either the console beep or numbered sounds, and
 * EnableSoundSel greys out the Hi/Lo number inputs while Beep is chosen. Load and every handler
 * read parent, so the form must be created through the Form1 constructor.
 */
namespace RC808Edit
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FormMetronome : Form
    {
        private Button buttonCancel;
        private Button buttonHiSound;
        private Button buttonLoSound;
        private Button buttonOK;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private IContainer components = null;
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private Label label3;
        private NumericUpDown numericUpDown1;
        private NumericUpDown numericUpDown2;
        private NumericUpDown numericUpDown3;
        /// <summary>
        /// This is the owner whose set1 settings and SoundOn method the dialog uses; the
        /// parameterless constructor leaves it null.
        /// </summary>
        private Form1 parent;
        private RadioButton radioButton1;
        private RadioButton radioButton2;

        public FormMetronome()
        {
            this.InitializeComponent();
        }

        public FormMetronome(Form1 frm)
        {
            this.parent = frm;
            this.InitializeComponent();
        }

        /// <summary>
        /// Previews the high click. In Beep mode it plays a 1000 Hz, 100 ms console beep. Otherwise
        /// it calls SoundOn with the chosen number made zero-based, so a displayed 1 is sent as 0.
        /// </summary>
        private void buttonHiSound_Click(object sender, EventArgs e)
        {
            if (this.radioButton1.Checked)
            {
                Console.Beep(1000, 100);
            }
            else
            {
                int hiSound = ((int) this.numericUpDown1.Value) - 1;
                this.parent.SoundOn(0, hiSound, 100);
            }
        }

        /// <summary>
        /// Does the same preview for the low click, using a 500 Hz beep or the Lo number.
        /// </summary>
        private void buttonLoSound_Click(object sender, EventArgs e)
        {
            if (this.radioButton1.Checked)
            {
                Console.Beep(500, 100);
            }
            else
            {
                int loSound = ((int) this.numericUpDown2.Value) - 1;
                this.parent.SoundOn(0, loSound, 100);
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.radioButton1.Checked)
            {
                this.parent.set1.bMetronomeBeep = true;
            }
            else
            {
                this.parent.set1.bMetronomeBeep = false;
            }
            // iMetronomeKind is rebuilt from zero as a bit mask: 1 means sound while recording and
            // 2 means sound while playing. Both boxes checked stores 3, and neither stores 0.
            this.parent.set1.iMetronomeKind = 0;
            if (this.checkBox1.Checked)
            {
                this.parent.set1.iMetronomeKind |= 1;
            }
            if (this.checkBox2.Checked)
            {
                this.parent.set1.iMetronomeKind |= 2;
            }
            // Hi and Lo are stored zero-based, one below the 1..127 shown; the hidden pre-count
            // control is saved unchanged.
            this.parent.set1.iMetronomeHiSound = ((int) this.numericUpDown1.Value) - 1;
            this.parent.set1.iMetronomeLoSound = ((int) this.numericUpDown2.Value) - 1;
            this.parent.set1.iMetronomePreCount = (int) this.numericUpDown3.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FormMetronome_Load(object sender, EventArgs e)
        {
            if (this.parent.set1.bMetronomeBeep)
            {
                this.radioButton1.Checked = true;
                this.radioButton2.Checked = false;
                this.EnableSoundSel(false);
            }
            else
            {
                this.radioButton1.Checked = false;
                this.radioButton2.Checked = true;
                this.EnableSoundSel(true);
            }
            if ((this.parent.set1.iMetronomeKind & 1) != 0)
            {
                this.checkBox1.Checked = true;
            }
            if ((this.parent.set1.iMetronomeKind & 2) != 0)
            {
                this.checkBox2.Checked = true;
            }
            // One is added back for display, so a stored 35 shows as 36. A stored sound outside
            // 0..126, or a pre-count outside 1..8, makes the NumericUpDown assignment throw
            // ArgumentOutOfRangeException.
            this.numericUpDown1.Value = this.parent.set1.iMetronomeHiSound + 1;
            this.numericUpDown2.Value = this.parent.set1.iMetronomeLoSound + 1;
            this.numericUpDown3.Value = this.parent.set1.iMetronomePreCount;
        }

        private void EnableSoundSel(bool ena)
        {
            this.label1.Enabled = ena;
            this.label2.Enabled = ena;
            this.numericUpDown1.Enabled = ena;
            this.numericUpDown2.Enabled = ena;
        }

        /// <summary>
        /// Beep starts checked, and the pre-count input and its label are created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(FormMetronome));
            this.checkBox1 = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.numericUpDown2 = new NumericUpDown();
            this.numericUpDown1 = new NumericUpDown();
            this.label2 = new Label();
            this.label1 = new Label();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.numericUpDown3 = new NumericUpDown();
            this.checkBox2 = new CheckBox();
            this.label3 = new Label();
            this.buttonHiSound = new Button();
            this.buttonLoSound = new Button();
            this.groupBox1.SuspendLayout();
            this.numericUpDown2.BeginInit();
            this.numericUpDown1.BeginInit();
            this.numericUpDown3.BeginInit();
            base.SuspendLayout();
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(31, 19);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(195, 16);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Metronome sound while recording";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.groupBox1.Controls.Add(this.numericUpDown2);
            this.groupBox1.Controls.Add(this.numericUpDown1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Location = new Point(31, 70);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(247, 95);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sound Source";
            this.numericUpDown2.Location = new Point(170, 49);
            this.numericUpDown2.Maximum = new decimal(new int[] { 127, 0, 0, 0 });
            this.numericUpDown2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new Size(51, 19);
            this.numericUpDown2.TabIndex = 5;
            this.numericUpDown2.TextAlign = HorizontalAlignment.Center;
            this.numericUpDown2.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.Location = new Point(170, 25);
            this.numericUpDown1.Maximum = new decimal(new int[] { 127, 0, 0, 0 });
            this.numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new Size(51, 19);
            this.numericUpDown1.TabIndex = 4;
            this.numericUpDown1.TextAlign = HorizontalAlignment.Center;
            this.numericUpDown1.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.label2.AutoSize = true;
            this.label2.Location = new Point(135, 51);
            this.label2.Name = "label2";
            this.label2.Size = new Size(17, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "Lo";
            this.label1.AutoSize = true;
            this.label1.Location = new Point(135, 27);
            this.label1.Name = "label1";
            this.label1.Size = new Size(16, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "Hi";
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new Point(16, 49);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new Size(95, 16);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Sim808 Sound";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new EventHandler(this.radioButton2_CheckedChanged);
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new Point(16, 27);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(49, 16);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Beep";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new EventHandler(this.radioButton1_CheckedChanged);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(31, 181);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(80, 24);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(285, 181);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(80, 24);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.numericUpDown3.Location = new Point(311, 121);
            this.numericUpDown3.Maximum = new decimal(new int[] { 8, 0, 0, 0 });
            this.numericUpDown3.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new Size(51, 19);
            this.numericUpDown3.TabIndex = 6;
            this.numericUpDown3.TextAlign = HorizontalAlignment.Center;
            this.numericUpDown3.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown3.Visible = false;
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(31, 41);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(184, 16);
            this.checkBox2.TabIndex = 7;
            this.checkBox2.Text = "Metronome sound while playing";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(309, 95);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "Pre-count";
            this.label3.Visible = false;
            this.buttonHiSound.Location = new Point(285, 19);
            this.buttonHiSound.Name = "buttonHiSound";
            this.buttonHiSound.Size = new Size(80, 24);
            this.buttonHiSound.TabIndex = 9;
            this.buttonHiSound.Text = "Hi Sound";
            this.buttonHiSound.UseVisualStyleBackColor = true;
            this.buttonHiSound.Click += new EventHandler(this.buttonHiSound_Click);
            this.buttonLoSound.Location = new Point(285, 49);
            this.buttonLoSound.Name = "buttonLoSound";
            this.buttonLoSound.Size = new Size(80, 24);
            this.buttonLoSound.TabIndex = 10;
            this.buttonLoSound.Text = "Lo Sound";
            this.buttonLoSound.UseVisualStyleBackColor = true;
            this.buttonLoSound.Click += new EventHandler(this.buttonLoSound_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(392, 220);
            base.Controls.Add(this.buttonLoSound);
            base.Controls.Add(this.buttonHiSound);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.checkBox2);
            base.Controls.Add(this.numericUpDown3);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.groupBox1);
            base.Controls.Add(this.checkBox1);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "FormMetronome";
            this.Text = "Metronome Setting";
            base.Load += new EventHandler(this.FormMetronome_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.numericUpDown2.EndInit();
            this.numericUpDown1.EndInit();
            this.numericUpDown3.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Both radio handlers fire when the choice flips, and each derives the same state: sound
        /// numbers are disabled while Beep is checked.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            bool ena = true;
            if (this.radioButton1.Checked)
            {
                ena = false;
            }
            this.EnableSoundSel(ena);
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            bool ena = false;
            if (this.radioButton2.Checked)
            {
                ena = true;
            }
            this.EnableSoundSel(ena);
        }
    }
}
