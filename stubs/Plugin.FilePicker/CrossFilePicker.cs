// Stand-in for the Xamarin.Plugin.FilePicker package, which no registry here serves: only the
// members that ZenbeRo calls. In place of the phone's file chooser it asks for a path on the
// console and reads that file; an empty line cancels, as closing the chooser does.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath;
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FilePath { get; }
        public string FileName { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new ConsoleFilePicker();
    }

    class ConsoleFilePicker : IFilePicker
    {
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            Console.WriteLine("Scegli un file (" + string.Join(", ", allowedTypes ?? new string[0]) + "): percorso, o riga vuota per annullare");
            string path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path)) return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
        }
    }
}
