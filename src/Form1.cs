/*
 * Records and plays a drum sequence over MIDI in a Windows Forms window. A 10 ms timer reads a
 * stopwatch and steps a clock position of 24 clocks a beat, sounding the metronome and every
 * stored note whose measure and clock match. MIDI input arrives on another thread and is passed to
 * the UI thread through BeginInvoke; while Rec is ON, it is added to the sequence at the current
 * position. Switching Rec ON saves the sequence for Undo. Load reads the settings from an XML file
 * and opens the saved ports, and closing shuts the ports and writes the settings back.
 */
namespace RC808Edit
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public class Form1 : Form
    {
        /// <summary>
        /// Replaced as a whole in Form1_Load when a settings file exists, and serialized back in
        /// Form1_FormClosed.
        /// </summary>
        public Settings set1 = new Settings();
        public MIDI midi;
        /// <summary>
        /// Read by the timer for playback and appended to by RecordNote; Undo brings back an
        /// earlier state through backup.
        /// </summary>
        public Sequencer seq = new Sequencer();
        private Backup backup;
        private BitmapButton buttonPlay;
        private BitmapButton buttonRec;
        private IContainer components = null;
        private ListBox listBox1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem settingToolStripMenuItem;
        private ToolStripMenuItem midiPortToolStripMenuItem;
        private ToolStripMenuItem metronomeToolStripMenuItem;
        private Timer timer1;
        /// <summary>
        /// The position is derived from this elapsed time rather than from counting timer ticks, so
        /// late or missed ticks are caught up.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        private int iClockCount;            // Clocks handled since the position started
        private int iMeasure;               // Song position
        /// <summary>
        /// Clock inside the current measure, from 0 up to clocks-per-measure minus one.
        /// </summary>
        private int iClock;
        /// <summary>
        /// Sits under the user's application-data folder; the folder is created on close if it is
        /// missing.
        /// </summary>
        private string sSettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RC808Edit", "Settings.xml");

        public Form1()
        {
            // MIDI and Backup get this form before the controls exist; incoming messages come back
            // through DoMidiIn.
            this.midi = new MIDI(this);
            this.backup = new Backup(this);
            this.InitializeComponent();
        }

        public void WARN_MESSAGE(string msg)
        {
            MessageBox.Show(msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Sends a note-on, group 0 on the first group's channel and group 1 on the second's.
        /// </summary>
        public void SoundOn(int group, int note, int velocity)
        {
            // Any group other than 0 uses the second channel; channel 9, for example, gives status
            // 0x99.
            int ch = (group == 0) ? this.set1.iGroup1Ch : this.set1.iGroup2Ch;
            // The channel is ORed into the low nibble of 0x90, so it must lie between 0 and 15.
            this.midi.SendShortMsg(new byte[] { (byte) (0x90 | ch), (byte) note, (byte) velocity });
        }

        /// <summary>
        /// Called on the MIDI driver's thread, so the message is handled on the UI thread.
        /// </summary>
        public void DoMidiIn(int data)
        {
            // BeginInvoke queues the call and returns without waiting; it throws
            // InvalidOperationException while the window handle does not exist yet.
            this.BeginInvoke(new Action<int>(this.RecordNote), data);
        }

        /// <summary>
        /// While recording, a note-on with a velocity is added at the current position.
        /// </summary>
        private void RecordNote(int data)
        {
            // data packs the status in the low byte, the note in the next byte and the velocity in
            // the third, so 0x643C99 is status 0x99, note 0x3C, velocity 0x64.
            int velocity = (data >> 16) & 0x7F;
            // Note-ons on any channel are kept; a note-on with velocity 0 acts as a note-off and
            // is skipped, as are note-offs and every other message.
            if (!this.buttonRec.bON || (data & 0xF0) != 0x90 || velocity == 0)
            {
                return;
            }
            // Brings iMeasure and iClock up to the stopwatch time, so the note lands when it
            // arrived rather than at the last tick; this can also sound notes that are due.
            this.timer1_Tick(this, EventArgs.Empty);
            // The mask keeps the note in 0 to 127, inside the 128 lists.
            this.seq.drumNotes[(data >> 8) & 0x7F].Add(new DrumNote(this.iMeasure, this.iClock, velocity, 0, 0));
            this.ShowSequence();
        }

        /// <summary>
        /// Play and Rec toggle; the position runs while either is ON.
        /// </summary>
        private void buttonPlayRec_Click(object sender, EventArgs e)
        {
            BitmapButton btn = (BitmapButton) sender;
            btn.bON = !btn.bON;
            // Invalidate repaints the button to show its new state.
            btn.Invalidate();
            // Only switching ON saves, so a take started while Play is already running still gets
            // its own undo step.
            if (btn == this.buttonRec && btn.bON)
            {
                // One undo step for each take.
                this.backup.Save(this.seq);
            }
            // The position runs while either button is ON and stops only when both are OFF.
            if (!this.buttonPlay.bON && !this.buttonRec.bON)
            {
                this.timer1.Stop();
            }
            else if (!this.timer1.Enabled)
            {
                // Starting from a full stop resets the position to measure 0, clock 0; pressing
                // the second button while the first is running keeps the position going.
                this.iClockCount = 0;
                this.stopwatch.Restart();
                this.timer1.Start();
                // Handles clock 0 at once instead of waiting 10 ms for the first tick.
                this.timer1_Tick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles every clock passed since the last tick: 24 clocks a beat, at the base tempo.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Uses integer division, so a setting of 40 gives 4 beats and 96 clocks a measure.
            int clocksPerMeas = 24 * (this.set1.iTimeSignature / 10);
            // Clocks due so far: at 120 bpm after 0.5 s, 0.5 / 60 * 120 * 24 = 24.
            double elapsed = this.stopwatch.Elapsed.TotalMinutes * this.set1.fBaseTempo * 24;
            // Each clock from iClockCount up to elapsed is handled once, so a slow tick catches
            // up; with 24 due and 20 already handled, clocks 20 to 24 run in this call.
            while (this.iClockCount <= elapsed)
            {
                this.iMeasure = this.iClockCount / clocksPerMeas;
                this.iClock = this.iClockCount % clocksPerMeas;
                this.iClockCount++;
                // The first clock of each beat sounds the metronome, Hi when that beat opens the
                // measure.
                if (this.iClock % 24 == 0)
                {
                    this.Metronome(this.iClock == 0);
                }
                // Every note is scanned at every clock, and all notes sound on group 0's channel.
                for (int n = 0; n < this.seq.drumNotes.Length; n++)
                {
                    foreach (DrumNote dn in this.seq.drumNotes[n])
                    {
                        if (dn.iMeasure == this.iMeasure && dn.iClock == this.iClock)
                        {
                            this.SoundOn(0, n, dn.iVelocity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit 1 of the kind sounds while recording, bit 2 while playing; Hi on a measure's first beat.
        /// </summary>
        private void Metronome(bool bFirstBeat)
        {
            // Rec wins when both buttons are ON; kind 3 sounds in both states and kind 0 in
            // neither.
            int bit = this.buttonRec.bON ? 1 : 2;
            if ((this.set1.iMetronomeKind & bit) == 0)
            {
                return;
            }
            if (this.set1.bMetronomeBeep)
            {
                // Sounds on the PC speaker for 100 ms, at 1000 Hz on the first beat and 500 Hz on
                // the others, blocking the UI thread meanwhile; nothing goes out over MIDI.
                Console.Beep(bFirstBeat ? 1000 : 500, 100);
            }
            else
            {
                // Otherwise the note number set for Hi or Lo is sent at velocity 100.
                this.SoundOn(0, bFirstBeat ? this.set1.iMetronomeHiSound : this.set1.iMetronomeLoSound, 100);
            }
        }

        /// <summary>
        /// Lists the notes of the sequence, a line each, sorted by position.
        /// </summary>
        private void ShowSequence()
        {
            // The list is rebuilt from scratch each time; its Sorted flag orders the lines, and
            // the zero-padded measure and clock make that text order follow position.
            this.listBox1.Items.Clear();
            for (int n = 0; n < this.seq.drumNotes.Length; n++)
            {
                foreach (DrumNote dn in this.seq.drumNotes[n])
                {
                    this.listBox1.Items.Add(string.Format("{0:D4}:{1:D2}  Note {2,3}  Velocity {3,3}", dn.iMeasure, dn.iClock, n, dn.iVelocity));
                }
            }
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only a successful restore refreshes the list; with no saved step, nothing changes.
            if (this.backup.Restore())
            {
                this.ShowSequence();
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void midiPortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A modal dialog, disposed after it closes.
            using (FormMidiPort dlg = new FormMidiPort(this))
            {
                dlg.ShowDialog(this);
            }
        }

        private void metronomeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FormMetronome dlg = new FormMetronome(this))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Reads the saved settings, when there are any, and opens the saved ports.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Without a file, the defaults from new Settings stay.
            if (File.Exists(this.sSettingsFile))
            {
                using (FileStream fs = new FileStream(this.sSettingsFile, FileMode.Open))
                {
                    this.set1 = (Settings) new XmlSerializer(typeof(Settings)).Deserialize(fs);
                }
            }
            // A negative device number means no port was chosen; a failed open only warns, and the
            // form still starts.
            if (this.set1.iMidiOutDevice >= 0 && !this.midi.OpenOutPort(this.set1.iMidiOutDevice))
            {
                this.WARN_MESSAGE("Failed to open MIDI out port");
            }
            if (this.set1.iMidiInDevice >= 0 && !this.midi.OpenInPort(this.set1.iMidiInDevice))
            {
                this.WARN_MESSAGE("Failed to open MIDI in port");
            }
        }

        /// <summary>
        /// Closes the ports and saves the settings.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the timer first, so no tick sends to a closed port.
            this.timer1.Stop();
            this.midi.CloseInPort();
            this.midi.CloseOutPort();
            // Needed on the first run, when the folder does not exist yet; FileMode.Create
            // overwrites any older file.
            Directory.CreateDirectory(Path.GetDirectoryName(this.sSettingsFile));
            using (FileStream fs = new FileStream(this.sSettingsFile, FileMode.Create))
            {
                new XmlSerializer(typeof(Settings)).Serialize(fs, this.set1);
            }
        }

        /// <summary>
        /// The container owns timer1, so disposing it stops and frees the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.undoToolStripMenuItem = new ToolStripMenuItem();
            this.settingToolStripMenuItem = new ToolStripMenuItem();
            this.midiPortToolStripMenuItem = new ToolStripMenuItem();
            this.metronomeToolStripMenuItem = new ToolStripMenuItem();
            this.listBox1 = new ListBox();
            this.timer1 = new Timer(this.components);
            this.menuStrip1.SuspendLayout();
            base.SuspendLayout();
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.fileToolStripMenuItem, this.editToolStripMenuItem, this.settingToolStripMenuItem });
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(496, 24);
            this.menuStrip1.TabIndex = 0;
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.exitToolStripMenuItem });
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "File";
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.undoToolStripMenuItem });
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Text = "Edit";
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Text = "Undo";
            this.undoToolStripMenuItem.Click += new EventHandler(this.undoToolStripMenuItem_Click);
            this.settingToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.midiPortToolStripMenuItem, this.metronomeToolStripMenuItem });
            this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
            this.settingToolStripMenuItem.Text = "Setting";
            this.midiPortToolStripMenuItem.Name = "midiPortToolStripMenuItem";
            this.midiPortToolStripMenuItem.Text = "MIDI Port...";
            this.midiPortToolStripMenuItem.Click += new EventHandler(this.midiPortToolStripMenuItem_Click);
            this.metronomeToolStripMenuItem.Name = "metronomeToolStripMenuItem";
            this.metronomeToolStripMenuItem.Text = "Metronome...";
            this.metronomeToolStripMenuItem.Click += new EventHandler(this.metronomeToolStripMenuItem_Click);
            this.buttonPlay = new BitmapButton(this, "play_on", "play", true);
            this.buttonPlay.Location = new Point(12, 36);
            this.buttonPlay.Name = "buttonPlay";
            this.buttonPlay.Size = new Size(32, 32);
            this.buttonPlay.TabIndex = 1;
            this.buttonPlay.Click += new EventHandler(this.buttonPlayRec_Click);
            this.buttonRec = new BitmapButton(this, "rec_on", "rec", true);
            this.buttonRec.Location = new Point(52, 36);
            this.buttonRec.Name = "buttonRec";
            this.buttonRec.Size = new Size(32, 32);
            this.buttonRec.TabIndex = 2;
            this.buttonRec.Click += new EventHandler(this.buttonPlayRec_Click);
            this.listBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBox1.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.listBox1.Location = new Point(12, 76);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(472, 304);
            this.listBox1.Sorted = true;
            this.listBox1.TabIndex = 3;
            this.timer1.Interval = 10;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(496, 392);
            base.Controls.Add(this.listBox1);
            base.Controls.Add(this.menuStrip1);
            base.MainMenuStrip = this.menuStrip1;
            base.Name = "Form1";
            this.Text = "RC808Edit";
            base.Load += new EventHandler(this.Form1_Load);
            base.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
