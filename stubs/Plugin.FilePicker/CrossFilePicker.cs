// Stand-in for Plugin.FilePicker: the pick asks on the console for the path of the file to pick.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; }
        public string FilePath { get; }
        public byte[] DataArray { get; }

        public FileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath; FileName = fileName; DataArray = dataArray;
        }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new ConsoleFilePicker();
    }

    internal class ConsoleFilePicker : IFilePicker
    {
        // An empty answer is a cancelled pick: null.
        public Task<FileData> PickFile()
        {
            Console.WriteLine("pick a file:");
            string path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path)) return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
        }
    }
}
