using System.IO;

namespace ylands
{
    /// <summary>
    /// Watches the user's translation files (CSV files under the localisation folder) and reloads
    /// the translations when one is written, added, removed or renamed. Without that folder there
    /// is nothing to watch.
    /// </summary>
    public class TranslationFilesWatcher
    {
        readonly string _path;
        FileSystemWatcher _watcher;

        public TranslationFilesWatcher(string path)
        {
            _path = path;
        }

        public void TurnOn()
        {
            if (_watcher == null)
            {
                if (!Directory.Exists(_path))
                    return;

                _watcher = new FileSystemWatcher(_path, "*.csv");
                _watcher.Changed += OnFilesChanged;
                _watcher.Created += OnFilesChanged;
                _watcher.Deleted += OnFilesChanged;
                _watcher.Renamed += OnFilesChanged;
            }

            _watcher.EnableRaisingEvents = true;
        }

        public void TurnOff()
        {
            if (_watcher != null)
                _watcher.EnableRaisingEvents = false;
        }

        void OnFilesChanged(object sender, FileSystemEventArgs e)
        {
            LanguageManager.Instance.LoadTranslations();
        }
    }
}
