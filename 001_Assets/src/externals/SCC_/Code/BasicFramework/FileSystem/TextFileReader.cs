/*
 * Loads a whole text file into Content. On Android it reads through WWW, polled until done, and
 * fails on a reported error. On other platforms it uses File.ReadAllText only when the file
 * exists. Exceptions are logged and give false.
 */
using System;
using UnityEngine;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.FileSystem
{
    public class TextFileReader
    {
        public TextFileReader(string path)
        {
            this.Path = path;
        }

        public string Path
        {
            get;
            private set;
        }

        public string Content
        {
            get;
            private set;
        }

        public bool Load()
        {
            // Content is reset first, so every failed load leaves it null.
            Content = null;
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (var reader = new WWW(Path))
                    {
                        while (!reader.isDone) ;
                        // A non-empty error string means the request failed, and Content stays
                        // null.
                        if (!string.IsNullOrEmpty(reader.error))
                            return false;
                        Content = reader.text;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    SCLogger.LogException(ex);
                }
            }
            else
            {
                try
                {
                    if (System.IO.File.Exists(Path))
                    {
                        Content = System.IO.File.ReadAllText(Path);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    SCLogger.LogException(ex);
                }
            }
            return false;
        }

    }
}
