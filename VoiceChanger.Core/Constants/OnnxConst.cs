/*
 * Constants for the ONNX model folder name and one model file name.
 */
namespace VoiceChanger.Core.Constants;

public class OnnxConst
{
    public const string OnnxFolder = "NetOx";
    public const string Vec762OnnxName = "local_dmVjLTc2OC";
}
