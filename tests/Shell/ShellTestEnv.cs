using System;
using System.IO;
using DryIoc;
using Prism.DryIoc;
using Prism.Ioc;

namespace VoiceChanger.Tests.Shell
{
    /// <summary>
    /// One OSS stand-in folder for the Shell tests: a temp copy of the sample set shipped for it
    /// (VoiceChanger.Shell/oss), removed when the process ends; and the container App sets up.
    /// </summary>
    internal static class ShellTestEnv
    {
        public static readonly string OssRoot = Path.Combine(Path.GetTempPath(), "shell-oss-" + Guid.NewGuid().ToString("N"));
        public static readonly string Bucket = Path.Combine(OssRoot, "windows-voicechange");

        /// <summary>The test assembly's folder (the runner's -noappdomain keeps the runner's own as BaseDirectory).</summary>
        public static readonly string TestDir = Path.GetDirectoryName(typeof(ShellTestEnv).Assembly.Location);

        static ShellTestEnv()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(TestDir, "oss"), "*", SearchOption.AllDirectories))
            {
                var target = OssRoot + file.Substring(Path.Combine(TestDir, "oss").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(OssRoot, true);
            UseOss();
            VoiceChanger.Shell.Tools.VoiceOssHelp.GetClientAsync().GetAwaiter().GetResult();
        }

        /// <summary>Points the OSS stand-in (and a helper process started now) at the test folder.</summary>
        public static void UseOss()
        {
            Environment.SetEnvironmentVariable("VOICECHANGER_OSS_ROOT", OssRoot);
            Environment.SetEnvironmentVariable("VOICECHANGER_OSS_SECRET", "local");
        }

        /// <summary>Runs body with App's container rules installed in ContainerLocator, then puts the old one back.</summary>
        public static void WithContainer(Action body)
        {
            var old = ContainerLocator.Current;
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new DryIocContainerExtension(Rules.Default
                .WithConcreteTypeDynamicRegistrations(reuse: Reuse.Transient)
                .With(Made.Of(FactoryMethod.ConstructorWithResolvableArguments))
                .WithFuncAndLazyWithoutRegistration()
                .WithTrackingDisposableTransients()
                .WithFactorySelector(Rules.SelectLastRegisteredFactory())));
            try { body(); }
            finally
            {
                ContainerLocator.ResetContainer();
                if (old != null) ContainerLocator.SetContainerExtension(() => old);
            }
        }

        public static string TempFile(string name) => Path.Combine(OssRoot, "local", name);
    }
}
