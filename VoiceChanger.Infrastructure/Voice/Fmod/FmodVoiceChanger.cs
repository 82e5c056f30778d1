/*
 * Effects voice path built on FMOD Core. One FMOD system records the microphone into a looping
 * one-second user sound, plays that sound on a channel with a DSP chain chosen by the voice item's
 * Id, and sends it to the output device. With ear return on, a second, independent system repeats
 * the same setup for another output device. A background loop calls update every 50 ms until
 * StopAsync cancels it and waits for it, after which each system stops recording and its sound and
 * system are released. _isInitialized links the two calls, so StopAsync does nothing until StartAsync has
 * finished.
 */
using FMOD;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Infrastructure.Voice.Fmod
{
    public class FmodVoiceChanger : IVoiceChanger
    {
        /// <summary>
        /// Kept because ReleaseSystem has to stop recording on the same device that
        /// InitializeSystem started.
        /// </summary>
        private int _inputDevice;
        private int _outputDevice;

        public FMOD.System system;
        private static ChannelGroup channelGroup;
        public Channel channel;
        public Sound sound;

        /// <summary>
        /// The second chain is built only when EarReturn was on at start.
        /// </summary>
        public FMOD.System system2;
        private static ChannelGroup channelGroup2;
        public Channel channel2;
        public Sound sound2;

        /// <summary>
        /// A new source is created on each start; StopAsync cancels it to end the update loop.
        /// </summary>
        private CancellationTokenSource _updateCts;
        /// <summary>
        /// The update loop, which StopAsync awaits before it releases the systems.
        /// </summary>
        private Task _updateTask;
        /// <summary>
        /// EarReturn as it was at start, that is, whether the second chain was built.
        /// </summary>
        private bool _earReturn;
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Set only at the very end of StartAsync, after the 1500 ms wait, so a StopAsync made
        /// during that wait returns without releasing anything.
        /// </summary>
        private bool _isInitialized = false;

        public FmodVoiceChanger(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        public async Task StartAsync(VoiceItem item)
        {
            _inputDevice = _deviceService.GetInputDevice(true);
            _outputDevice = _deviceService.GetOutputDevice(true, AppSettings.Instance.VoiceSettings.EarReturn);
            _updateCts = new CancellationTokenSource();
            _earReturn = AppSettings.Instance.VoiceSettings.EarReturn;

            // 主链初始化
            InitializeSystem("default", "MainGroup", item, _outputDevice, out system, out channelGroup, out channel, out sound);

            // 若启用耳返，初始化第二链
            if (_earReturn)
            {
                // The monitoring chain uses the device requested with earReturn false, while the
                // main chain used the current EarReturn value.
                int virtualDevice = _deviceService.GetOutputDevice(true, isEarReturn: false);
                InitializeSystem("default2", "MainGroup2", item, virtualDevice, out system2, out channelGroup2, out channel2, out sound2);
            }

            await Task.Delay(1500);
            _updateTask = Task.Run(async () =>
            {
                while (!_updateCts.Token.IsCancellationRequested)
                {
                    // update is called on a thread-pool thread, for the second chain only if it
                    // was built.
                    system.update();
                    if (_earReturn)
                    {
                        system2.update();
                    }
                    await Task.Delay(50);
                }
            });

            _isInitialized = true;
        }

        /// <summary>
        /// Builds one complete chain. The channel starts paused, so all DSPs are attached before
        /// any audio plays, and it is unpaused only as the last step.
        /// </summary>
        private void InitializeSystem(string name, string groupName, VoiceItem item, int deviceIndex,
            out FMOD.System sys, out ChannelGroup group, out Channel ch, out Sound sound)
        {
            Factory.System_Create(out sys);
            sys.setDriver(deviceIndex);
            // Initializes the system with up to 32 channels and no extra driver data.
            sys.init(32, INITFLAGS.NORMAL, IntPtr.Zero);
            sys.createChannelGroup(groupName, out group);

            ch = default;
            // length = 16000 samples/s × 2 bytes × 1 channel = 32000 bytes, one second of audio.
            // Recording loops over this buffer while the channel plays it in a loop.
            const int sampleRate = 16000;
            var exinfo = new CREATESOUNDEXINFO
            {
                cbsize = Marshal.SizeOf<CREATESOUNDEXINFO>(),
                numchannels = 1,
                format = SOUND_FORMAT.PCM16,
                defaultfrequency = sampleRate,
                length = (uint)(sampleRate * sizeof(short) * 1)
            };

            // OPENUSER together with exinfo creates an empty sound in the given format instead of
            // loading a file.
            sys.createSound(name, MODE.LOOP_NORMAL | MODE.OPENUSER, ref exinfo, out sound);
            // The last argument makes recording wrap around the sound buffer instead of stopping
            // when it is full.
            sys.recordStart(_inputDevice, sound, true);
            // true starts the channel paused, so DSPs can be attached first.
            sys.playSound(sound, group, true, out ch);

            AttachDspEffect(sys, ch, item.Id);

            // A linear gain of 2 doubles the amplitude, and it is applied after the effect chain
            // is set.
            ch.setVolume(2f);
            ch.setPaused(false);
        }


        public async Task StopAsync()
        {
            if (!_isInitialized) return;
            _updateCts.Cancel();
            await _updateTask;

            // The second chain is released whenever it was built, even if EarReturn was turned
            // off since.
            ReleaseSystem(ref system, ref sound);
            if (_earReturn)
                ReleaseSystem(ref system2, ref sound2);

            await Task.Delay(50);
            _isInitialized = false;
        }

        /// <summary>
        /// Recording into the sound stops before the sound is released, and the system is closed
        /// before it is released.
        /// </summary>
        private void ReleaseSystem(ref FMOD.System sys, ref Sound sound)
        {
            sys.recordStop(_inputDevice);
            sound.release();
            sys.close();
            sys.release();
        }

        // 通用音效挂接（新增 Normal_17 电话音、Normal_20 复读机）
        private void AttachDspEffect(FMOD.System sys, Channel ch, string id)
        {
            // Any Id not listed falls to default: no DSP is added, so the voice passes through
            // with only the volume boost.
            switch (id)
            {
                case "Normal_17":
                    ApplyTelephoneVoiceWithNoise(sys, ch);
                    break;
                case "Normal_20":
                    ApplyRepeatMachineVoice(sys, ch);
                    break;
                case "Normal_27":
                    ApplyCathedralVoice(sys, ch);
                    break;
                case "Normal_24":
                    ApplyValleyEchoVoice(sys, ch);
                    break;
                case "Normal_25":
                    ApplyStrongerCaveReverb(sys, ch);
                    break;
                case "Normal_23":
                    ApplyRealisticCanyonEcho(sys, ch);
                    break;
                case "Normal_11":
                    ApplyHellDemonVoice(sys, ch);
                    break;
                case "Normal_22":
                    ApplyUnderwaterEffect(sys, ch);
                    break;
                default:
                    break;
            }
        }

        // 电话滤波效果
        private void ApplyTelephoneVoiceWithNoise(FMOD.System sys, Channel ch)
        {
            // 模拟去噪：高通滤波去除低频噪声
            sys.createDSPByType(DSP_TYPE.HIGHPASS, out DSP noiseRemovalFilter);
            // Together with the 3400 Hz low-pass below, this keeps roughly the 300–3400 Hz band.
            // For example, 100 Hz hum and 5 kHz hiss are both removed.
            noiseRemovalFilter.setParameterFloat(0, 300f); // 去除低频噪声
            // 模拟去噪：低通滤波去除高频噪声
            sys.createDSPByType(DSP_TYPE.LOWPASS, out DSP lowPassFilter);
            lowPassFilter.setParameterFloat(0, 3400f); // 通过低频，去噪

            // 添加失真效果（电话音质模拟）
            sys.createDSPByType(DSP_TYPE.DISTORTION, out DSP distortion);
            distortion.setParameterFloat(0, 0.08f);

            // 动态压缩，保持音量稳定
            sys.createDSPByType(DSP_TYPE.COMPRESSOR, out DSP compressor);
            compressor.setParameterFloat(0, -18f); // 阈值（-18dB）
            compressor.setParameterFloat(1, 4);   // 压缩比

            // 添加到语音通道中
            ch.addDSP(0, noiseRemovalFilter);
            ch.addDSP(0, lowPassFilter);
            ch.addDSP(0, distortion);
            ch.addDSP(0, compressor);
        }

        // 复读机效果
        private void ApplyRepeatMachineVoice(FMOD.System sys, Channel ch)
        {
            // 均衡器 低音 中音 高音 男声
            sys.createDSPByType(DSP_TYPE.THREE_EQ, out DSP eq);
            // THREE_EQ gains are in dB: lows are cut by 10 while mids and highs are raised by 6
            // and 4.
            eq.setParameterFloat((int)THREE_EQ_PARAM.LOWGAIN, -10f);
            eq.setParameterFloat((int)THREE_EQ_PARAM.MIDGAIN, 6f);
            eq.setParameterFloat((int)THREE_EQ_PARAM.HIGHGAIN, 4f);

            // 失真效果
            sys.createDSPByType(DSP_TYPE.DISTORTION, out DSP distortion);
            distortion.setParameterFloat(0, 0.15f);

            // 模拟颤音（Tremolo）：音量振荡
            sys.createDSPByType(DSP_TYPE.TREMOLO, out DSP tremolo);
            tremolo.setParameterFloat(0, 14f);
            tremolo.setParameterFloat(1, 0.12f);


            // 滤波器
            sys.createDSPByType(DSP_TYPE.LOWPASS, out DSP lowPass);
            lowPass.setParameterFloat(0, 4800f);

            // 添加到 channel
            ch.addDSP(0, eq);
            ch.addDSP(0, distortion);
            ch.addDSP(0, tremolo);
            ch.addDSP(0, lowPass);
        }

        // 其它效果实现（大教堂、山谷、洞穴、峡谷、地狱恶魔、水下）
        private void ApplyCathedralVoice(FMOD.System sys, Channel ch)
        {
            sys.createDSPByType(DSP_TYPE.PARAMEQ, out DSP eqMid);
            eqMid.setParameterFloat(0, 2400f);
            eqMid.setParameterFloat(1, 1.2f);
            eqMid.setParameterFloat(2, 3f);

            sys.createDSPByType(DSP_TYPE.SFXREVERB, out DSP reverb);
            reverb.setParameterFloat(0, 6000f);
            reverb.setParameterFloat(1, 80f);
            reverb.setParameterFloat(2, 120f);
            reverb.setParameterFloat(3, 3000f);
            reverb.setParameterFloat(4, 0.3f);
            reverb.setParameterFloat(5, 90f);
            reverb.setParameterFloat(6, 100f);
            reverb.setParameterFloat(11, -3f);
            reverb.setParameterFloat(12, -5f);

            // The reverb is inserted at index 0, ahead of the mid EQ, which moves to index 1.
            ch.addDSP(0, eqMid);
            ch.addDSP(0, reverb);
        }

        private void ApplyValleyEchoVoice(FMOD.System sys, Channel ch)
        {
            sys.createDSPByType(DSP_TYPE.PARAMEQ, out DSP eqMid);
            eqMid.setParameterFloat(0, 2200f);
            eqMid.setParameterFloat(1, 1.0f);
            eqMid.setParameterFloat(2, 4f);

            sys.createDSPByType(DSP_TYPE.ECHO, out DSP echo);
            echo.setParameterFloat(0, 650f);
            echo.setParameterFloat(1, 35f);
            echo.setParameterFloat(2, 0f);
            echo.setParameterFloat(3, -4f);

            sys.createDSPByType(DSP_TYPE.LOWPASS, out DSP filter);
            filter.setParameterFloat(0, 3800f);

            // Index order after these inserts: echo at 0, low-pass at 1, EQ at 2.
            ch.addDSP(0, eqMid);
            ch.addDSP(0, filter);
            ch.addDSP(0, echo);
        }

        private void ApplyStrongerCaveReverb(FMOD.System sys, Channel ch)
        {
            // 第一级回声（增强延迟和强度）
            sys.createDSPByType(DSP_TYPE.ECHO, out DSP echo1);
            echo1.setParameterFloat(0, 250f); // 延迟
            echo1.setParameterFloat(1, 15f);  // 衰减
            echo1.setParameterFloat(3, 0.4f); // 初始回声强度
            echo1.setParameterFloat(2, 1f);   // 0干 1湿

            ch.addDSP(0, echo1);

            // 第二级混响
            sys.createDSPByType(DSP_TYPE.SFXREVERB, out DSP reverb);
            reverb.setParameterFloat(0, 1800f);  // 衰减时间
            reverb.setParameterFloat(1, 15f);
            reverb.setParameterFloat(2, 60f);    // 反射延时
            reverb.setParameterFloat(4, 25f);    // 模糊度
            reverb.setParameterFloat(5, 65f);
            reverb.setParameterFloat(6, 75f);
            reverb.setParameterFloat(11, -2f);   // 原始信号音量衰减
            reverb.setParameterFloat(12, 0f);    // 维持原音

            // Index 1 places the reverb directly after echo1, so these two keep the order in which
            // they are written.
            ch.addDSP(1, reverb);
        }

        private void ApplyRealisticCanyonEcho(FMOD.System sys, Channel ch)
        {

            // 第一层回声：500ms
            sys.createDSPByType(DSP_TYPE.ECHO, out DSP echo1);
            echo1.setParameterFloat(0, 500f);   // 第一次回声延迟
            echo1.setParameterFloat(1, 40f);   // 衰减
            echo1.setParameterFloat(3, 0.6f);  // 初始回声强度
            echo1.setParameterFloat(2, 1f);  // 0=干，1=湿

            ch.addDSP(0, echo1);
            // 第二级混响
            sys.createDSPByType(DSP_TYPE.SFXREVERB, out DSP reverb);
            reverb.setParameterFloat(0, 1700f);  // 较短的衰减
            reverb.setParameterFloat(1, 25f);
            reverb.setParameterFloat(2, 90f);    // 增大反射延时
            reverb.setParameterFloat(4, 30f);    // 增加模糊度
            reverb.setParameterFloat(5, 75f);     // 稍微加些中频
            reverb.setParameterFloat(6, 55f);     // 稍微削弱高频
            reverb.setParameterFloat(11, -4f);    // 原始信号再削弱
            reverb.setParameterFloat(12, 0f);    // 维持原音

            // Unlike the index-0 effects, explicit indices 0, 1 and 2 keep echo, reverb and EQ in
            // the order written.
            ch.addDSP(1, reverb);

            // 高频衰减（模拟空气吸收）
            sys.createDSPByType(DSP_TYPE.MULTIBAND_EQ, out DSP eq);
            eq.setParameterFloat(0, 0f);           // 模式 0：滤波器
            eq.setParameterFloat(1, 5500f);        // 截止频率
            eq.setParameterFloat(3, -7f);          // 增益（衰减）
            ch.addDSP(2, eq);
        }

        private void ApplyHellDemonVoice(FMOD.System sys, Channel ch)
        {
            // 降低音调
            sys.createDSPByType(DSP_TYPE.PITCHSHIFT, out DSP pitchDown);
            // The pitch ratio multiplies frequencies, so 0.8 moves a 200 Hz voice down to 160 Hz.
            pitchDown.setParameterFloat(0, 0.8f); // 恶意

            // 低频恶意 EQ（更低频）
            sys.createDSPByType(DSP_TYPE.PARAMEQ, out DSP eqLow);
            eqLow.setParameterFloat(0, 2500f); // 中心频率
            eqLow.setParameterFloat(1, 1.0f);  // 带宽
            eqLow.setParameterFloat(2, 8f);    // 增益

            sys.createDSPByType(DSP_TYPE.PARAMEQ, out DSP eqLow2);
            eqLow2.setParameterFloat(0, 1000f); // 中心频率
            eqLow2.setParameterFloat(1, 1.0f);  // 带宽
            eqLow2.setParameterFloat(2, 4f);    // 增益

            // 加一点微失真
            sys.createDSPByType(DSP_TYPE.DISTORTION, out DSP distortion);
            distortion.setParameterFloat(0, 0.1f);

            // 滤波器
            sys.createDSPByType(DSP_TYPE.LOWPASS, out DSP lowPass);
            lowPass.setParameterFloat(0, 3500f);

            // 长混响效果
            sys.createDSPByType(DSP_TYPE.SFXREVERB, out DSP reverb);
            reverb.setParameterFloat(0, 1200f);// 衰减
            reverb.setParameterFloat(1, 30f);
            reverb.setParameterFloat(2, 50f);    // 早期延迟
            reverb.setParameterFloat(3, 4000f);  // 房间尺寸
            reverb.setParameterFloat(4, 0.4f);     // 吸收
            reverb.setParameterFloat(5, 60f);      // 反射增益
            reverb.setParameterFloat(6, 60f);      // 混响增益
            reverb.setParameterFloat(11, -15f);    // 原始信号音量
            reverb.setParameterFloat(12, 0f);    // 维持原音

            // Six inserts at index 0 leave the reverb at index 0 and the pitch shifter at index 5.
            ch.addDSP(0, pitchDown);
            ch.addDSP(0, eqLow);
            ch.addDSP(0, eqLow2);
            ch.addDSP(0, distortion);
            ch.addDSP(0, lowPass);
            ch.addDSP(0, reverb);
        }

        private void ApplyUnderwaterEffect(FMOD.System sys, Channel ch)
        {
            // 高频削弱（低通）
            sys.createDSPByType(DSP_TYPE.LOWPASS, out DSP lowPass);
            // Everything above about 1 kHz is cut, which muffles speech.
            lowPass.setParameterFloat(0, 1000f); // 截止频率越低越像水下

            // 水下空间感：轻混响
            sys.createDSPByType(DSP_TYPE.SFXREVERB, out DSP reverb);
            reverb.setParameterFloat(0, 2000f); // 衰减
            reverb.setParameterFloat(11, -8f);   // 原始信号音量
            reverb.setParameterFloat(12, 0f);    // 维持原音

            // 延迟模拟折射
            sys.createDSPByType(DSP_TYPE.DELAY, out DSP delay);
            delay.setParameterFloat(0, 50f);    // 小延迟
            delay.setParameterFloat(1, 0.25f);  // 衰减
            delay.setParameterFloat(2, 0.2f);   // 混合

            // Explicit indices 0, 1 and 2 keep low-pass, reverb and delay in the order written.
            ch.addDSP(0, lowPass);
            ch.addDSP(1, reverb);
            ch.addDSP(2, delay);
        }
    }
}
