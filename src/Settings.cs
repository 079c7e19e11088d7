/*
 * Holds editor settings as public fields with default values. The class has no methods, so any
 * code holding an instance reads and writes the fields directly, with no checks.
 */
namespace RC808Edit
{
	public class Settings
	{
		public double fBaseTempo = 120.0;
		public int iTimeSignature = 44;
		public string sSeqFilePath = "";
		public bool bQuantze = false;
		public int iQuantizeId = 3;
		public int iDotsPerMeasId = 2;
		public int iColNoteR = 128;
		public int iColNoteG = 96;
		public int iColNoteB = 32;
		/// <summary>
		/// Both device numbers start at -1. The port-name strings and sPrmFolder have no
		/// initializer, so they start null, unlike sSeqFilePath, which starts as an empty string.
		/// </summary>
		public int iMidiOutDevice = -1;
		public int iMidiInDevice = -1;
		public string sMidiOutPortName;
		public string sMidiInPortName;
		public int iMeasLength = 100;
		public int iCopyMeasFrom = 1;
		public int iCopyMeasTo = 2;
		public int iCopyMeasFor = 1;
		public bool bMetronomeBeep = true;
		public int iMetronomeKind = 1;
		public int iMetronomeHiSound = 75;
		public int iMetronomeLoSound = 56;
		public int iMetronomePreCount = 1;
		public string sPrmFolder;
		public bool bDrawVelocity = true;
		public int iVerticalRange = 1;
		public int iRepeatNum = 16;
		public int iRepeatIntvl = 20;
		public int iTopVelo = 40;
		public int iEndVelo = 120;
		public int iGateDur  = 15;
		public int iRandVelo  = 0;
		public int iRandTime  = 0;
		public int iGroup1Ch = 9;
		public int iGroup2Ch = 9;
	}
}
