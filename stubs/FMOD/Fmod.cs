// Stand-in for the FMOD Core engine's C# wrapper: the members the FMOD voice changer and the device
// service call. It has no drivers, so recording and playback find no device and nothing sounds.
using System;

namespace FMOD
{
    /// <summary>
    /// Only three results exist here, and their numbers do not match FMOD's RESULT, in which
    /// ERR_INVALID_PARAM and ERR_RECORD are not 1 and 2.
    /// </summary>
    public enum RESULT { OK, ERR_INVALID_PARAM, ERR_RECORD }
    [Flags] public enum INITFLAGS : uint { NORMAL = 0 }
    [Flags] public enum MODE : uint { LOOP_NORMAL = 0x2, OPENUSER = 0x8 }
    public enum SOUND_FORMAT { NONE, PCM16 }
    public enum SPEAKERMODE { DEFAULT }
    [Flags] public enum DRIVER_STATE : uint { CONNECTED = 1 }
    public enum DSP_TYPE { LOWPASS, HIGHPASS, ECHO, DISTORTION, PARAMEQ, PITCHSHIFT, COMPRESSOR, SFXREVERB, DELAY, TREMOLO, THREE_EQ, MULTIBAND_EQ }
    public enum THREE_EQ_PARAM { LOWGAIN, MIDGAIN, HIGHGAIN }

    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
        public int numchannels;
        public int defaultfrequency;
        public SOUND_FORMAT format;
    }

    public static partial class Factory
    {
        public static RESULT System_Create(out System system) { system = new System(); return RESULT.OK; }
    }

    public partial struct System
    {
        /// <summary>
        /// Any non-negative index succeeds even though no driver is listed, whereas FMOD rejects an
        /// index outside its driver list.
        /// </summary>
        public RESULT setDriver(int driver) => driver < 0 ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata) => RESULT.OK;
        public RESULT update() => RESULT.OK;
        public RESULT close() => RESULT.OK;
        public RESULT release() => RESULT.OK;
        public RESULT getNumDrivers(out int numdrivers) { numdrivers = 0; return RESULT.OK; }
        public RESULT getRecordNumDrivers(out int numdrivers, out int numconnected) { numdrivers = numconnected = 0; return RESULT.OK; }
        public RESULT getDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels)
        { name = null; guid = Guid.Empty; systemrate = speakermodechannels = 0; speakermode = SPEAKERMODE.DEFAULT; return RESULT.ERR_INVALID_PARAM; }
        public RESULT getRecordDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels, out DRIVER_STATE state)
        { state = 0; return getDriverInfo(id, out name, namelen, out guid, out systemrate, out speakermode, out speakermodechannels); }
        public RESULT createChannelGroup(string name, out ChannelGroup channelgroup) { channelgroup = new ChannelGroup(); return RESULT.OK; }
        public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound) { sound = new Sound(); return RESULT.OK; }
        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp) { dsp = new DSP(); return RESULT.OK; }
        /// <summary>
        /// Recording always fails here, whatever the device or sound.
        /// </summary>
        public RESULT recordStart(int id, Sound sound, bool loop) => RESULT.ERR_RECORD;
        public RESULT recordStop(int id) => RESULT.OK;
        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel) { channel = new Channel(); return RESULT.OK; }
    }

    public partial struct Sound { public RESULT release() => RESULT.OK; }
    public partial struct ChannelGroup { }
    public partial struct DSP { public RESULT setParameterFloat(int index, float value) => RESULT.OK; }

    public partial struct Channel
    {
        public RESULT setVolume(float volume) => RESULT.OK;
        public RESULT setPaused(bool paused) => RESULT.OK;
        public RESULT addDSP(int index, DSP dsp) => RESULT.OK;
    }
}
