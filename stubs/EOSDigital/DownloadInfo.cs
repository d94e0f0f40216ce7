// Stand-in for EOSDigital's DownloadInfo: the file name of a shot waiting on the camera.
using System;
using System.IO;

namespace EOSDigital.API
{
    public class DownloadInfo
    {
        internal DownloadInfo(string sourcePath)
        {
            SourcePath = sourcePath;
            FileName = $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}{Path.GetExtension(sourcePath)}";
        }

        internal string SourcePath { get; }

        public string FileName { get; }
    }
}
