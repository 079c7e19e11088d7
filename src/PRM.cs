/*
 * Plain holder for a type string, name and note number.
 */
namespace RC808Edit
{
    public class PRM
    {
        public string type;
        public string m_name;
        public int gNoteNo;

        public PRM() { }
    }
}
