/*
 * Wraps the Windows winmm MIDI functions through P/Invoke for one input port and one output port,
 * each tracked by a handle and a bool flag. OpenInPort registers OnMessage as the driver callback
 * and starts input. Incoming short messages are then filtered and handed to the owning form's
 * DoMidiIn. OpenOutPort opens an output handle that SendShortMsg writes packed three-byte messages
 * to. Each Open call returns early while its port is already open, so switching devices needs a
 * Close first. Input needs the constructor that takes a Form1, because the callback calls into
 * that form.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RC808Edit
{
    /// <summary>
    /// Class for MIDI IN/OUT
    /// </summary>
    public class MIDI
    {
        /// <summary>
        /// Tells midiInOpen that the callback argument is a function pointer to be invoked for each
        /// input event.
        /// </summary>
        private const int CALLBACK_FUNCTION = 0x00030000;    /* dwCallback is a FARPROC */
        private const int MMSYSERR_NOERROR = (0);                    /* no error */
        /// <summary>
        /// Message codes passed to the input callback in wMsg; OnMessage acts only on MIM_DATA.
        /// </summary>
        private const int MIM_OPEN = (0x3C1);
        private const int MIM_CLOSE = (0x3C2);
        private const int MIM_DATA = (0x3C3);
        private const int MIM_ERROR = (0x3C5);
        private const int MIM_LONGDATA = (0x3C4);
        public nint hMidiIn;
        public nint hMidiOut;

        /// <summary>
        /// Form that receives incoming messages; it is left null by the parameterless constructor.
        /// </summary>
        Form1 parent;

        /// <summary>
        /// Marshalled in declaration order by default, so reordering fields would change the memory
        /// layout seen by the driver.
        /// </summary>
        public struct MidiHeader
        {
            public nint data;     /* far pointer to locked data block */
            public int bufferLength;    /* length of data in data block */
            public int bytesRecorded;  /* used for input only */
            public int user;          /* for client's use */
            public int flags;         /* assorted flags (see defines) */
            public nint lpNext;   /* reserved for driver */
            public int reserved;      /* reserved for driver */
            public int offset;          /* Callback offset into buffer */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] dwReserved;  /* Reserved for MMSYSTEM */
        }

        nint headerPtr;
        MidiHeader header;



        [DllImport("winmm.dll")]
        internal static extern int midiInGetNumDevs();             // In Devices

        [DllImport("winmm.dll")]
        internal static extern int midiInGetDevCapsA(int uDeviceID, ref MIDIINCAPS pMidiInCaps, int cbMidiInCaps);

        [DllImport("winmm.dll")]
        internal static extern int midiInClose(nint hMidiIn);

        internal delegate
        void MidiInProc(nint hMidiIn, int wMsg, nint dwInstance, int dwParam1, int dwParam2);
        /// <summary>
        /// Keeping the delegate in a field holds a managed reference to it while winmm still holds
        /// the native function pointer, so the garbage collector does not reclaim it.
        /// </summary>
        private MidiInProc MidiInCallback = null;

        public struct MIDIINCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;

            /// <summary>
            /// Marshalled as a fixed 32-character inline buffer, matching the device-name field of
            /// the ANSI caps structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
            public string szPname;
            public uint dwSupport;
        }

        [DllImport("winmm.dll")]
        internal static extern int midiInOpen(out nint lphMidiIn, int uDeviceID, MidiInProc dwCallback, nint dwCallbackInstance, int dwFlags);

        [DllImport("winmm.dll")]
        internal static extern int midiInStart(nint hMidiIn);

        [DllImport("winmm.dll")]
        internal static extern int midiInStop(nint hMidiIn);

        [DllImport("winmm.dll")]
        internal static extern int midiOutGetNumDevs();

        [DllImport("winmm.dll")]
        internal static extern int midiOutGetDevCapsA(int uDeviceID, ref MIDIOUTCAPS pMidiOutCaps, int cbMidiOutCaps);

        [DllImport("winmm.dll")]
        internal static extern int midiOutOpen(out nint lphMidiOut, int uDeviceID, MidiInProc dwCallback, nint dwCallbackInstance, int dwFlags);

        [DllImport("winmm.dll")]
        internal static extern int midiOutClose(nint hMidiOut);

        [DllImport("winmm.dll")]
        internal static extern int midiOutShortMsg(nint hMidiOut, int msg);

        [DllImport("winmm.dll", EntryPoint = "mciSendString")]
        private static extern int mciSendString(string command,System.Text.StringBuilder buffer,int bufferSize,nint hwndCallback);

        public struct MIDIOUTCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
            public string szPname;
            public ushort wTechnology;
            public ushort wVoices;
            public ushort wNotes;
            public ushort wChannelMask;
            public uint dwSupport;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MIDI() { }
        public MIDI(Form1 frm)
        {
            parent = frm;
        }

        /// <summary>
        /// 入力デバイスの取得
        /// </summary>
        /// <returns></returns>
        public int GetInNumDevs()
        {
            return midiInGetNumDevs();
        }

        public bool bInPortOpen = false;
        public bool bOutPortOpen = false;

        /// <summary>
        /// 入力ポートOpen
        /// </summary>
        /// <param name="indev"></param>
        /// <returns></returns>
        public bool OpenInPort(int indev)
        {
            // If a port is already open, this returns true without reopening it, and the indev
            // argument is ignored until CloseInPort runs.
            if (bInPortOpen) return true;
            MidiInCallback = new MidiInProc(OnMessage);
            int ret = midiInOpen(out hMidiIn, indev, MidiInCallback, 0, CALLBACK_FUNCTION);
            // winmm reports success as MMSYSERR_NOERROR (0); any other return code marks the port
            // as not open.
            bInPortOpen = ret == MMSYSERR_NOERROR;
            midiInStart(hMidiIn);
            return bInPortOpen;
        }

        /// <summary>
        /// 入力ポートCLose
        /// </summary>
        public void CloseInPort()
        {
            // Input is stopped before the handle is closed, and the flag is cleared even when no
            // port was open.
            if (bInPortOpen)
            {
                midiInStop(hMidiIn);
                midiInClose(hMidiIn);
            }
            bInPortOpen = false;
        }

        /// <summary>
        /// 入力デバイス名取得
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public string GetInDeviceName(int portNum)
        {
            MIDIINCAPS mic = new MIDIINCAPS();
            mic.wMid = 0;
            mic.wPid = 0;
            mic.szPname = "                                ";
            mic.vDriverVersion = 0;
            mic.dwSupport = 0;
            // The size argument is the marshalled size of MIDIINCAPS, so the driver knows how much
            // of the structure it may fill.
            midiInGetDevCapsA(portNum, ref mic, Marshal.SizeOf(typeof(MIDIINCAPS)));
            return mic.szPname;
        }

        /// <summary>
        /// 出力デバイスの取得
        /// </summary>
        /// <returns></returns>
        public int GetOutNumDevs()
        {
            return midiOutGetNumDevs();
        }

        /// <summary>
        /// 出力デバイス名取得
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public string GetOutDeviceName(int portNum)
        {
            MIDIOUTCAPS moc = new MIDIOUTCAPS();
            moc.wMid = 0;
            moc.wPid = 0;
            moc.szPname = "                                ";
            moc.vDriverVersion = 0;
            moc.wTechnology = 0;
            moc.wVoices = 0;
            moc.wNotes = 0;
            moc.wChannelMask = 0;
            moc.dwSupport = 0;
            midiOutGetDevCapsA(portNum, ref moc, Marshal.SizeOf(typeof(MIDIOUTCAPS)));
            return moc.szPname;

        }

        /// <summary>
        /// 出力ポートOpen
        /// </summary>
        /// <param name="outdev"></param>
        /// <returns></returns>
        public bool OpenOutPort(int outdev)
        {
            if (bOutPortOpen) return true;
            // Opened with no callback and flags 0, so the output port delivers no notifications to
            // this class.
            int ret = midiOutOpen(out hMidiOut, outdev, null, 0, 0);
            bOutPortOpen = ret == MMSYSERR_NOERROR;
            return bOutPortOpen;
        }

        /// <summary>
        /// 出力ポートCLose
        /// </summary>
        public void CloseOutPort()
        {
            // The flag is cleared only after an open port is actually closed.
            if (bOutPortOpen)
            {
                midiOutClose(hMidiOut);
                bOutPortOpen = false;
            }
        }

        /// <summary>
        /// 短いデータ送信
        /// </summary>
        /// <param name="data"></param>
        public void SendShortMsg(byte[] data)
        {
            int i;
            byte[] tmp = new byte[4];

            for (i = 0; i < 4; i++) tmp[i] = 0;
            // Copies up to four bytes. If data holds more than four bytes, the copy throws, and if
            // data is empty, the data[0] check below throws.
            for (i = 0; i < data.Length; i++)
            {
                tmp[i] = data[i];
            }

            // Program change messages (status 0xC0 to 0xCF) are dropped here and never reach the
            // output port.
            if ((data[0] & 0xF0) == 0xC0) return;
            // midiOutShortMsg takes the status byte in the low byte, followed by the two data
            // bytes. For example, note-on 0x90, 0x24, 0x64 packs to 0x00642490; tmp[3] is not
            // included.
            int msg = tmp[2] << 16 | tmp[1] << 8 | tmp[0];
            midiOutShortMsg(hMidiOut, msg);
        }


        /// <summary>
        /// コールバック
        /// </summary>
        public void OnMessage(nint hMidiIn, int wMsg, nint dwInstance, int dwParam1, int dwParam2)
        {
            // Open, close, error and long-data events fall through here and are not handled.
            if (wMsg == MIM_DATA)
            { 
                // The low byte of dwParam1 is the status byte of the incoming message.
                if ((dwParam1 & 0xFF) == 0xFE) // アクティブセンシングだったら、次
                {
                    return;
                }
                if ((dwParam1 & 0xFF) == 0xF8) // クロックだったら、次
                {
                    return;
                }
                // DoMidiIn receives the packed message unchanged, with the status in the low byte
                // and the data bytes in the next two. It is called from the winmm callback context
                // rather than from the form's UI thread.
                parent.DoMidiIn(dwParam1);
            }
        }


        [DllImport("winmm.dll")]
        public static extern int midiInAddBuffer(nint hMidiIn, nint headerPtr, int cbMidiInHdr);
        [DllImport("winmm.dll")]
        public static extern int midiInPrepareHeader(nint hMidiIn, nint headerPtr, int cbMidiInHdr);
        [DllImport("winmm.dll", EntryPoint = "midiInUnprepareHeader")]
        public static extern int midiInUnprepareHeader(nint hMidiIn, nint headerPtr, int cbMidiInHdr);

    }
}
