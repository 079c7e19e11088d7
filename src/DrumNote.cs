/*
 * Holds one drum hit as public fields: measure, clock position, velocity, duration and an
 * off-sound value. The parameterless constructor zeroes every field except velocity. Copy returns
 * a separate instance with the same five values, so later edits to either note don't affect the
 * other.
 */
namespace RC808Edit
{
    /// <summary>
    /// Class for DrumNote
    /// </summary>
    public class DrumNote
    {
        public int iMeasure;
        public int iClock;
        public int iVelocity;
        public int iDuration;
        public int iOffSound;
        public DrumNote()
        {
            iMeasure = 0;
            iClock = 0;
            // Velocity defaults to 100 rather than 0, so a note built without arguments still
            // sounds at a moderate level.
            iVelocity = 100;
            iDuration = 0;
            iOffSound = 0;
        }

        public DrumNote(int meas, int clock, int velo, int dur, int offsound)
        {
            iMeasure = meas;
            iClock = clock;
            iVelocity = velo;
            iDuration = dur;
            iOffSound = offsound;
        }
        public DrumNote Copy()
        {
            DrumNote ret = new DrumNote();
            ret.iMeasure = this.iMeasure;
            ret.iClock = this.iClock;
            ret.iVelocity = this.iVelocity;
            ret.iDuration = this.iDuration;
            ret.iOffSound = this.iOffSound;
            return ret;
        }
    }
}
