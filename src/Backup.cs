/*
 * Keeps a bounded undo stack of cloned Sequencer snapshots for a Form1. Save pushes a clone,
 * dropping the oldest once MAX_SAVE are held, and Restore pops the newest back into the form's
 * seq.
 */
using System;
using System.Windows.Forms;

namespace RC808Edit
{
    public class Backup
    {
        private const int MAX_SAVE = 10;
        private Form1 parent = null;
        
        public Sequencer[] seq = null;
        
        public Backup()
        {
        }

        public Backup(Form1 frm)
        {
            parent = frm;
        }

        public void Clear()
        {
            seq = null;
        }

        public bool Restore()
        {
            if (seq != null)
            {
                parent.seq = seq[seq.Length - 1];
                // Taking the last snapshot resets seq to null, so the next Restore returns false.
                if (seq.Length == 1)
                    seq = null;
                else
                    Array.Resize(ref seq, seq.Length - 1);
                return (true);
            }
            return (false);
        }

        public void Save(Sequencer savseq)
        {
            if (seq == null)
            {
                seq = new Sequencer[1];
                seq[0] = savseq.Clone();
            }
            else
            {
                if (seq.Length >= MAX_SAVE)
                {
                    // With ten snapshots held, each entry shifts down one slot, discarding index
                    // 0, and the new clone fills slot 9.
                    for (int i = 0; i < seq.Length - 1; ++i)
                        seq[i] = seq[i + 1];
                    seq[seq.Length - 1] = savseq.Clone();
                }
                else
                {
                    Array.Resize(ref seq, seq.Length + 1);
                    seq[seq.Length - 1] = savseq.Clone();
                }
            }
        }
    }
}
