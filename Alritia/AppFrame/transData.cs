/*
 * Declares callback delegates for file download and data-file handling, and only the upload-data
 * one returns a string.
 */
namespace Alritia.AppFrame
{
    public delegate void DownloadFileStartEventHandler(DownloadFileStartEventArgs e);
    public delegate void handleDataFileStartEventHandler(HandleDataFileStartEventArgs e);
    public delegate string handleUpDataFileStartEventHandler(HandleUpDataFileStartEventArgs e);
    public delegate void DownloadFileEventHandler(DownloadFileEventArgs e);
}
