/*
 * Declares operations that zip and upload one or more local files to a remote path, or upload a
 * log file.
 */
namespace SolbeLor
{
  interface IUploadManager
  {
    void ZipAndUploadFiles(string[] localFiles, string zipFileName, string remotePath);
    void ZipAndUploadFile(string localFile, string zipFileName, string remotePath);
    void UploadLogfile(string localPath);
  }
}
