/*
 * The fixed voice the real-time page's test command sends through the change event: an AI model
 * item whose model file "test.onnx" is read from the model folder.
 */
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools
{
    public static class TestHelper
    {
        public static VoiceItem InitTestModel() => new VoiceItem
        {
            Id = "Test_00",
            Title = "Test",
            VoiceType = VoiceType.ModelChange,
            FileName = "test.onnx",
            RealFileName = "test.onnx",
            AiInferSettings = new AiInferSettings { AiInfer_SampleRate = 40000 }
        };
    }
}
