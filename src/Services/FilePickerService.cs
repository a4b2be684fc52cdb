/*
 * Shows the desktop's native open and save dialogs by running `zenity --file-selection` and
 * waiting for it, so callers get the chosen path back synchronously. Filters come in the Windows
 * form "Name (*.ext)|*.ext|...", and each name and pattern pair becomes one --file-filter option.
 * Zenity exits with 0 and prints the path, or exits with 1 when the dialog is cancelled; anything
 * else is a failure that LastError describes.
 */
using System.Diagnostics;

namespace GalleRel.Desktop.Services
{
    public class FilePickerService
    {
        /// <summary>
        /// Null after a success or a cancel, and a message after a dialog or file that failed.
        /// </summary>
        public string? LastError { get; private set; }

        /// <summary>
        /// A null path and content mean the dialog was cancelled or the file could not be read.
        /// </summary>
        public (string? path, string? content) PickText(string filter, string title)
        {
            var path = ShowDialog(filter, title, null);
            if (path is null) return (null, null);
            try
            {
                return (path, File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                LastError = $"Could not read '{path}': {ex.Message}";
                return (null, null);
            }
        }

        public string? PickSaveLocation(string defaultName, string filter, string title)
        {
            return ShowDialog(filter, title, defaultName);
        }

        public void SaveBytes(string path, byte[] bytes)
        {
            try
            {
                File.WriteAllBytes(path, bytes);
                LastError = null;
            }
            catch (Exception ex)
            {
                LastError = $"Could not save '{path}': {ex.Message}";
            }
        }

        /// <summary>
        /// A save dialog is shown when a default name is given.
        /// </summary>
        private string? ShowDialog(string filter, string title, string? defaultName)
        {
            LastError = null;
            var args = new List<string> { "--file-selection", "--title", title };
            var parts = filter.Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
                args.Add($"--file-filter={parts[i]} | {parts[i + 1].Replace(';', ' ')}");
            if (defaultName is not null)
            {
                args.Add("--save");
                args.Add("--filename=" + defaultName);
            }

            try
            {
                var (exitCode, output) = RunZenity(args);
                if (exitCode == 0) return output.TrimEnd('\r', '\n');
                if (exitCode != 1) LastError = $"The file dialog failed (zenity exit code {exitCode}).";
                return null;
            }
            catch (Exception ex)
            {
                LastError = $"Could not open the file dialog: {ex.Message}";
                return null;
            }
        }

        /// <summary>
        /// Only standard output is read; GTK writes its warnings to standard error, which is left
        /// to the program's console.
        /// </summary>
        protected virtual (int exitCode, string output) RunZenity(IReadOnlyList<string> args)
        {
            var start = new ProcessStartInfo("zenity") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
