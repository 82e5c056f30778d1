/*
 * Kind of a voice preset or sound entry; it picks the engine that plays it and the folder its
 * files live in.
 */
namespace VoiceChanger.Core.Enums;

public enum VoiceType
{
    AudioEffect,
    ModelChange,
    AIModel,
    AIHelloWorld,
    Onlinx,
    SoundEffect,
    BgEffect,
    Ambient,
    NetVi,
    MineEffect,
    MineVideo,
    MyDiy,
    MyUse,
    Workshop
}
