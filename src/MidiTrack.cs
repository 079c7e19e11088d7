namespace RC808Edit
{
    /// <summary>
    /// クラス MidiTrack
    /// </summary>
    class MidiTrack : Track
    {
        /// <summary>
        /// Read Data from file
        /// </summary>
        /// <param name="filepath">file path</param>
        /// <returns>true if success </returns>
        public bool FromFile(string filepath)
        {
            // Always returns true and reads nothing, so success here says nothing about the file's
            // contents.
            return true;
        }

        public MidiTrack()
        {
        }
    }
}
