/*
 * Resolves the folders and the one file the application keeps its data in, each as a static
 * property with a settable override. A getter returns the override when one has been set.
 * Otherwise it builds a default path from a system folder or the application's base directory and,
 * for all but BaseDirectory and DropboxDirectory, creates that folder or file before returning it.
 * The default is not stored back into the field, so until a setter is called each read repeats the
 * lookup and the existence check. Setting a property to null restores its default.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace LorreNor.Common
{
    public static class DataStorage
    {
		static string _activationDirectory;
		public static string ActivationDirectory
		{
			get
			{
				if (_activationDirectory != null)
					return _activationDirectory;

                // CommonApplicationData is shared by all users of the machine, unlike the per-user
                // ApplicationData used for the theme, error log and dictionary paths.
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Segments are joined with a forward slash rather than Path.Combine, and the path
                // is returned exactly as built.
                string directoryToUse = appData + @"/LorreNor/activation";
                // CreateDirectory also creates a missing parent such as LorreNor, so the first
                // read on a fresh machine still yields an existing folder.
                if (!System.IO.Directory.Exists(directoryToUse))
                    System.IO.Directory.CreateDirectory(directoryToUse);

                return directoryToUse;
			}
			set
			{
				_activationDirectory = value;
			}
		}

        static string _userThemesDirectory;
		public static string UserThemesDirectory 
		{
            get
            {
                if (_userThemesDirectory != null)
                    return _userThemesDirectory;

                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string directoryToUse = appData + @"/LorreNor/Themes";
                if (!System.IO.Directory.Exists(directoryToUse))
                    System.IO.Directory.CreateDirectory(directoryToUse);

                return directoryToUse;
            }
            set
            {
                _userThemesDirectory = value;
            }
        }

        static string _userErrorLogDirectory;
        public static string UserErrorLogDirectory
        {
            get
            {
                if (_userErrorLogDirectory != null)
                    return _userErrorLogDirectory;

                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string directoryToUse = appData + @"/LorreNor/Errors";
                if (!System.IO.Directory.Exists(directoryToUse))
                    System.IO.Directory.CreateDirectory(directoryToUse);

                return directoryToUse;
            }
            set
            {
                _userErrorLogDirectory = value;
            }
        }

        static string _globalThemesDirectory;
        public static string GlobalThemesDirectory
        {
            get
            {
                if (_globalThemesDirectory != null)
                    return _globalThemesDirectory;

                // The global folders sit under the program's own base directory rather than a
                // per-user folder.
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string directoryToUse = baseDirectory + @"/Themes";
                if (!System.IO.Directory.Exists(directoryToUse))
                    System.IO.Directory.CreateDirectory(directoryToUse);

                return directoryToUse;
            }
            set
            {
                _globalThemesDirectory = value;
            }
        }

        static string _globalShapesDirectory;
        public static string GlobalShapesDirectory
        {
            get
            {
                if (_globalShapesDirectory != null)
                    return _globalShapesDirectory;

                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string directoryToUse = baseDirectory + @"/Shapes";
                if (!System.IO.Directory.Exists(directoryToUse))
                    System.IO.Directory.CreateDirectory(directoryToUse);

                return directoryToUse;
            }
            set
            {
                _globalShapesDirectory = value;
            }
        }

        /// <summary>
        /// Read-only, with no override and no directory creation; it is the same base directory
        /// that the global theme and shape folders are built under.
        /// </summary>
        public static string BaseDirectory
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        static string _dropboxDirectory;
        /// <summary>
        /// The folder of the Dropbox desktop client, as its info.json names it (personal, path),
        /// or null where there is no Dropbox.
        /// </summary>
        public static string DropboxDirectory
        {
            get
            {
                if (_dropboxDirectory != null)
                    return _dropboxDirectory;

                // Candidate info.json locations, tried in this order; the first file that exists
                // and has a personal entry with a path decides the result.
                string[] infoFiles =
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"/Dropbox/info.json",
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"/Dropbox/info.json",
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/.dropbox/info.json"
                };
                foreach (string infoFile in infoFiles)
                {
                    if (!System.IO.File.Exists(infoFile))
                        continue;
                    // Malformed JSON makes the deserializer throw, and the exception leaves the
                    // getter.
                    var info = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, object>>>(System.IO.File.ReadAllText(infoFile));
                    // A file without personal.path is skipped and the next candidate is tried; if
                    // the path value is not a string, the as cast yields null and that null is
                    // returned at once without checking later files.
                    if (info.TryGetValue("personal", out var personal) && personal.TryGetValue("path", out var path))
                        return path as string;
                }
                // Reached when no candidate exists or none names a personal path.
                return null;
            }
            set
            {
                _dropboxDirectory = value;
            }
        }

        static string _spellingDictionaryFile;
        public static string SpellingDictionaryFile
        {
            get
            {
                if (_spellingDictionaryFile != null)
                    return _spellingDictionaryFile;

                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string fileToUse = appData + @"/LorreNor/custom_dictionary.lex";
                // CreateDirectory does nothing when LorreNor already exists; File.Create makes an
                // empty file, and Close releases the handle it opened so other code can open the
                // dictionary.
                if (!System.IO.File.Exists(fileToUse))
                {
                    System.IO.Directory.CreateDirectory(appData + @"/LorreNor");
                    System.IO.File.Create(fileToUse).Close();
                }

                return fileToUse;
            }
            set
            {
                _spellingDictionaryFile = value;
            }
        }
    }
}
