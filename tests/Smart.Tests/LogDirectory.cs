/*
 * Gives each test a fresh, uniquely named temporary folder as the process-wide current directory.
 * On Dispose it puts the previous directory back and deletes the folder with everything in it.
 */
using System;
using System.IO;
using Xunit;

namespace Smart.Tests
{
    /// <summary>
    /// ログはカレントディレクトリの logs に書かれるため、カレントディレクトリを一時フォルダに切り替えるテストは同じコレクションで順に動かす
    /// </summary>
    [CollectionDefinition("CurrentDirectory", DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    /// <summary>
    /// テストの間だけカレントディレクトリを空の一時フォルダにする
    /// </summary>
    public sealed class TempCurrentDirectory : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;

        public TempCurrentDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "smart-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; private set; }

        public string LogsPath
        {
            get { return System.IO.Path.Combine(Path, "logs"); }
        }

        public void Dispose()
        {
            // The old directory is restored first because Windows will not delete a folder that is
            // still the process's current directory.
            Environment.CurrentDirectory = _previous;
            Directory.Delete(Path, true);
        }
    }
}
