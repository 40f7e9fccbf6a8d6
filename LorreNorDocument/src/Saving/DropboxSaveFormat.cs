using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorreNor.Common;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// Saves and opens .opm files (version 5) in the folder of the Dropbox desktop client, which
    /// DataStorage.DropboxDirectory names; the client syncs them.
    /// </summary>
    public class DropboxSaveFormat : JalbeTraSaveFormat_5
    {
        private readonly Action<List<string>, Action<string>> _chooseFile;

        /// <summary>
        /// For opening: GetDropboxFileList, SetFilename, then OpenAsync.
        /// </summary>
        public DropboxSaveFormat() : base(null)
        {
        }

        /// <summary>
        /// For saving: the first save hands chooseFile the files already in Dropbox and an action
        /// that saves under the name chosen; later saves write that file again.
        /// </summary>
        public DropboxSaveFormat(Document document, Action<List<string>, Action<string>> chooseFile) : base(document, null)
        {
            _chooseFile = chooseFile;
        }

        /// <summary>
        /// The names of the .opm files in Dropbox, or null where there is no Dropbox folder.
        /// </summary>
        public Task<List<string>> GetDropboxFileList()
        {
            return Task.Run(() =>
            {
                string folder = DataStorage.DropboxDirectory;
                if (folder == null || !Directory.Exists(folder))
                    return null;
                return Directory.GetFiles(folder, "*.opm").Select(Path.GetFileName).OrderBy(name => name).ToList();
            });
        }

        public void SetFilename(string name)
        {
            _file = Path.Combine(DataStorage.DropboxDirectory, name);
        }

        public override void SaveSync()
        {
            if (_file != null)
            {
                base.SaveSync();
                return;
            }
            List<string> files = GetDropboxFileList().Result;
            if (files == null)
                throw new DirectoryNotFoundException("No Dropbox folder was found.");
            _chooseFile(files, name =>
            {
                SetFilename(name);
                base.SaveSync();
            });
        }
    }
}
