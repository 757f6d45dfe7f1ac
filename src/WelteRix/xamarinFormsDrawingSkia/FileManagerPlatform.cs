/*
 * Handles soundfont files on Android external storage and downloads them over HTTP. Files live in
 * a ForteSoundfonts folder under the external storage root. saveFile creates that folder on demand
 * before writing, while getFileList reads it without creating it. Downloads fetch the base URL,
 * which an environment variable can override, plus a file name, and return the response body bytes
 * or null on a non-success status. The cancel flag is only stored and read through its accessors.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using System.Collections.Generic;
using WelteRix.xamarinFormsModals;
using System.Threading.Tasks;

namespace WelteRix.xamarinFormsDrawingSkia
{
    class FileManagerPlatform
    { 
         
        public const string URL_DOWNLOAD_SOUNDFONTS_APP = "https://soundfonts.example/dl/soundfontApp/";
        private bool cancel = false;
        public string getSoundfontsURL()
        {
            // When the environment variable is set, it replaces the built-in base URL; file names
            // are appended directly, so the base must end with a slash.
            return System.Environment.GetEnvironmentVariable("WELTERIX_SOUNDFONTS_URL") ?? URL_DOWNLOAD_SOUNDFONTS_APP;
        }

        public void saveFile(string fileName, byte[] fileData)
        {
            createForteSoundfontsPathIfNoExist();

            // An existing file with the same name is overwritten, and the stream is closed in
            // finally even when Write throws.
            Java.IO.OutputStream writer = new Java.IO.FileOutputStream(getSoundfontsPath()+"/"+fileName);
            try
            {
                writer.Write(fileData,0, fileData.Length);
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }       

        public async Task<List<String>> getFileList()
        {
            Java.IO.File directory = new Java.IO.File(getSoundfontsPath());
            Java.IO.File[] files = directory.ListFiles();
            List<String> fileNames = new List<string>();
            // ListFiles returns null when the folder does not exist or cannot be read, and that
            // case yields an empty list.
            if(files!= null)
            foreach (Java.IO.File file in files)
            {
                fileNames.Add(file.Name);
            }
            return fileNames;
        }
        public string getSoundfontsPath()
        {
            return getStorageDirectory() + Java.IO.File.Separator + "ForteSoundfonts";
        }
        public string getStorageDirectory()
        {
            return Android.OS.Environment.ExternalStorageDirectory.Path;
        }

        private void createForteSoundfontsPathIfNoExist()
        {
            Java.IO.File directory = new Java.IO.File(getSoundfontsPath());
            if (!directory.Exists())
                directory.Mkdirs();
        }

        public async Task<byte[]> downloadSoundfontsToDownload(string sf2File, DownloadSoundfontsModal downloadSoundfontsModal)
        {
            return await downloadFile(getSoundfontsURL() + sf2File, downloadSoundfontsModal);
        }

        public async Task<byte[]> downloadFile(string URL, DownloadSoundfontsModal downloadSoundfontsModal)
        {
            using (var client = new System.Net.Http.HttpClient())
            using (var response = await client.GetAsync(new Uri(URL)))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }
                // A non-success status yields null rather than an exception; network failures
                // still throw from GetAsync.
                return null;
            } 

        }

        public void setCancel(bool cancel)
        {
            this.cancel = cancel;
        }

        public bool isCancel()
        {
            return cancel;
        }

        public string getLanguage()
        {
            return System.Globalization.CultureInfo.CurrentCulture.Name;
        }

        public string getColorText()
        {
            return "#ffffff";
        }
    }
}
