/*
 * Shared enums for product button states, download status and background styles, plus the delegate
 * signatures that product events and file-download events use.
 */
using System;
using System.Windows;

namespace AiSpaceHome.Models
{
    public enum CTAState
    {
        Installing,
        Install,
        Launch,
        Downloading,
        NotSupport,
        ComingSoon,
    }

    public enum DownloadStatus
    {
        NotStarted,
        Downloading,
        Completed,
        Error,
    }

    public enum BgStyle
    {
        DefaultStyle,
        ColorStyle,
        SkinStyle,
        DefaultSkinStyle
    }


    [Serializable]
    public delegate void ProductEventHandler(object sender, ProductEventArgs e);

    [Serializable]
    public delegate void DownloadFileEventHandler(string httpTaskName, object sender, DownloadFileEventArgs e);
}
