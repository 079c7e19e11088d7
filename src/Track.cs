namespace RC808Edit
{
    /// <summary>
    /// Base class of the tracks
    /// </summary>
    class Track
    {
    }
}
