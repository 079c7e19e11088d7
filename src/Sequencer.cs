using System.Collections.Generic;

namespace RC808Edit
{
    /// <summary>
    /// The drum sequence, its notes kept per MIDI note number
    /// </summary>
    public class Sequencer
    {
        public List<DrumNote>[] drumNotes = new List<DrumNote>[128];

        public Sequencer()
        {
            for (int i = 0; i < drumNotes.Length; i++)
                drumNotes[i] = new List<DrumNote>();
        }

        /// <summary>
        /// Returns an independent copy, note by note, so a saved copy stays as it was.
        /// </summary>
        public Sequencer Clone()
        {
            Sequencer ret = new Sequencer();
            for (int i = 0; i < drumNotes.Length; i++)
            {
                foreach (DrumNote dn in drumNotes[i])
                    ret.drumNotes[i].Add(dn.Copy());
            }
            return ret;
        }
    }
}
