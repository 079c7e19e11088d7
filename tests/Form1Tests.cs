/*
 * Drives Form1 through its buttons, menus and dialogs with xUnit, checking the MIDI it sends, the
 * sequence it holds and the settings that survive a restart. Each test gets its own temporary
 * folder, named through environment variables, for the settings file and for the text files that
 * MIDI output is written to and input is read from. Sent reads the output as one hex message per
 * line. Pump runs the message loop so that timer ticks and BeginInvoke calls happen on the test
 * thread, and parallel runs are off because environment variables are process-wide.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RC808Edit.Tests
{
    /// <summary>
    /// Runs Form1 as Main makes it, with the winmm stand-in's files
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh random folder.
        /// </summary>
        private string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Form1Tests()
        {
            // Each test has its own settings folder and MIDI files.
            Directory.CreateDirectory(dir);
            // On Unix, .NET takes ApplicationData from XDG_CONFIG_HOME, so the settings file lands
            // in this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("WINMM_OUT", Path.Combine(dir, "out.txt"));
            Environment.SetEnvironmentVariable("WINMM_IN", Path.Combine(dir, "in.txt"));
        }

        /// <summary>
        /// Show creates the window handle and raises Load, which reads the settings and opens the
        /// saved ports.
        /// </summary>
        private static Form1 Start()
        {
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        /// <summary>
        /// Without this loop, neither timer ticks nor queued MIDI input would be handled; the short
        /// sleep keeps it from spinning.
        /// </summary>
        private static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Searches child controls recursively and takes the first match by name.
        /// </summary>
        private static void Click(Control parent, string name)
        {
            ((Button) parent.Controls.Find(name, true)[0]).PerformClick();
        }

        // Switches a button ON for 300 ms.
        private static void Run(Form1 form, string name)
        {
            Click(form, name);
            Pump(300);
            Click(form, name);
        }

        private string[] Sent()
        {
            string path = Path.Combine(dir, "out.txt");
            // A missing file counts as nothing sent, since tests delete it between runs.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void HiSoundPreviewGoesOutOfThePortChosenInTheDialog()
        {
            Form1 form = Start();
            using (FormMidiPort port = new FormMidiPort(form))
            {
                port.Show();
                ((ComboBox) port.Controls["comboBox2"]).SelectedIndex = 0;
                Click(port, "buttonOK");
            }
            using (FormMetronome metronome = new FormMetronome(form))
            {
                metronome.Show();
                ((RadioButton) metronome.Controls.Find("radioButton2", true)[0]).Checked = true;
                Click(metronome, "buttonHiSound");
            }
            form.Close();
            // The only message expected is note 0x4B at velocity 100 with status 0x99.
            Assert.Equal(new[] { "99 4B 64" }, Sent());
        }

        [Fact]
        public void TakeFromMidiInIsRecordedAndUndone()
        {
            Form1 form = Start();
            // A note present before the take, which Undo must keep.
            form.seq.drumNotes[36].Add(new DrumNote(0, 0, 90, 0, 0));
            form.midi.OpenInPort(0);
            Click(form, "buttonRec");
            Pump(200);
            // Note-on of note 38 at velocity 80, arriving about 200 ms into the take.
            File.AppendAllText(Path.Combine(dir, "in.txt"), "99 26 50\n");
            Pump(200);
            // Only the last line is recorded: 0x89 is a note-off, FE is dropped, and velocity 0
            // counts as a note-off.
            File.AppendAllText(Path.Combine(dir, "in.txt"), "89 2A 40\nFE\n99 2A 00\n99 2A 7F\n");
            Pump(200);
            Click(form, "buttonRec");
            DrumNote first = form.seq.drumNotes[0x26].Single();
            DrumNote second = form.seq.drumNotes[0x2A].Single();
            Assert.Equal(new[] { 80, 127 }, new[] { first.iVelocity, second.iVelocity });
            // 48 clocks a second at 120 bpm: both lie inside the take, in measure 0.
            Assert.InRange(first.iClock, 1, second.iClock - 1);
            Assert.Equal(0, second.iMeasure);
            ListBox list = (ListBox) form.Controls["listBox1"];
            // The earlier note plus the two recorded ones.
            Assert.Equal(3, list.Items.Count);

            ((ToolStripMenuItem) form.MainMenuStrip.Items["editToolStripMenuItem"]).DropDownItems["undoToolStripMenuItem"].PerformClick();
            // Undo returns the state saved when Rec switched ON, which holds only the earlier
            // note.
            Assert.Empty(form.seq.drumNotes[0x26]);
            Assert.Single(form.seq.drumNotes[36]);
            Assert.Single(list.Items);
            form.Close();
        }

        [Fact]
        public void PlaySoundsTheNotesOfTheSequence()
        {
            Form1 form = Start();
            form.midi.OpenOutPort(0);
            form.seq.drumNotes[38].Add(new DrumNote(0, 6, 80, 0, 0));
            Run(form, "buttonPlay");
            form.Close();
            // Note 38 at clock 6 of measure 0 with velocity 80 appears as 99 26 50.
            Assert.Equal(new[] { "99 26 50" }, Sent());
        }

        [Fact]
        public void MetronomeSoundsByKindBitWithHiOnTheFirstBeat()
        {
            Form1 form = Start();
            form.midi.OpenOutPort(0);
            // 1200 bpm makes 480 clocks a second, so 300 ms covers about 144 clocks, or six beats.
            form.set1.fBaseTempo = 1200;
            form.set1.bMetronomeBeep = false;
            form.set1.iMetronomeKind = 2;
            Run(form, "buttonRec");
            // Kind 2 lacks bit 1, so the metronome stays silent while recording.
            Assert.Empty(Sent());
            Run(form, "buttonPlay");
            // Hi first, then three Lo, then Hi again at the next measure.
            Assert.Equal(new[] { "99 4B 64", "99 38 64", "99 38 64", "99 38 64", "99 4B 64" }, Sent().Take(5));

            File.Delete(Path.Combine(dir, "out.txt"));
            form.set1.iMetronomeKind = 1;
            Run(form, "buttonPlay");
            Assert.Empty(Sent());
            Run(form, "buttonRec");
            // Kind 1 sounds only while recording.
            Assert.Equal("99 4B 64", Sent().First());

            File.Delete(Path.Combine(dir, "out.txt"));
            form.set1.bMetronomeBeep = true;
            // With beep on, the metronome uses the speaker and sends nothing.
            Run(form, "buttonRec");
            form.Close();
            Assert.Empty(Sent());
        }

        [Fact]
        public void BackupKeepsTheNewestTenAndRestoresNewestFirst()
        {
            Form1 form = new Form1();
            Backup backup = new Backup(form);
            // Nothing has been saved yet, so Restore fails.
            Assert.False(backup.Restore());
            for (int i = 0; i < 11; i++)
            {
                form.seq.drumNotes[0].Add(new DrumNote());
                backup.Save(form.seq);
            }
            form.seq.drumNotes[0].Clear();
            List<int> counts = new List<int>();
            while (backup.Restore())
            {
                counts.Add(form.seq.drumNotes[0].Count);
            }
            // Eleven saves of 1 to 11 notes: the oldest is dropped, and restores come newest
            // first, ending at 2.
            Assert.Equal(new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 }, counts);
        }

        [Fact]
        public void MidiDropsActiveSensingClockInAndProgramChangeOut()
        {
            // Without a window yet, a message passed on fails in BeginInvoke.
            Form1 form = new Form1();
            // FE and F8 are dropped before BeginInvoke, so they don't throw.
            form.midi.OnMessage(0, 0x3C3, 0, 0xFE, 0);
            form.midi.OnMessage(0, 0x3C3, 0, 0xF8, 0);
            // 0x643C99 is a note-on and is passed on; with no window handle, BeginInvoke throws.
            Assert.Throws<InvalidOperationException>(() => form.midi.OnMessage(0, 0x3C3, 0, 0x643C99, 0));

            form.midi.OpenOutPort(0);
            form.midi.SendShortMsg(new byte[] { 0xC9, 5 });
            form.midi.SendShortMsg(new byte[] { 0x99, 0x24, 0x64 });
            form.midi.CloseOutPort();
            // The program change is not written; only the note-on is.
            Assert.Equal(new[] { "99 24 64" }, Sent());
        }

        [Fact]
        public void SettingsWrittenOnCloseAreReadAtTheNextStart()
        {
            Form1 form = Start();
            form.set1.fBaseTempo = 96.5;
            form.set1.iMetronomeKind = 3;
            form.set1.iMidiOutDevice = 0;
            form.set1.sMidiOutPortName = "Stand-in MIDI Out";
            form.Close();

            // The second form reads the file the first one wrote on close.
            form = Start();
            Assert.Equal(96.5, form.set1.fBaseTempo);
            Assert.Equal(3, form.set1.iMetronomeKind);
            Assert.Equal(0, form.set1.iMidiOutDevice);
            Assert.Equal("Stand-in MIDI Out", form.set1.sMidiOutPortName);
            // Load opened out device 0, as the saved settings asked.
            Assert.True(form.midi.bOutPortOpen);
            form.Close();
        }
    }
}
