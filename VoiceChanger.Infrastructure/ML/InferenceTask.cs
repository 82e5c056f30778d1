/*
 * One batch of the inference pipeline: the merged input, how many of its segments are to be
 * played, the prepared model input, the converted output, Stopwatch stamps of each stage, and
 * the completion the scheduler awaits.
 */
using System.Threading.Tasks;

namespace VoiceChanger.Infrastructure.ML
{
    public class InferenceTask
    {
        public float[] Input { get; set; }
        public int PlayClips { get; set; }
        public RvcInferData InferData { get; set; }
        public float[] Output { get; set; }
        public long EnqueueTime { get; set; }
        public long StartPrepareTime { get; set; }
        public long EndPrepareTime { get; set; }
        public long StartInferTime { get; set; }
        public long EndInferTime { get; set; }
        public long DequeueTime { get; set; }
        public TaskCompletionSource<bool> Completion { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
