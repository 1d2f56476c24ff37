/*
 * Publishes yak package files to a repository on the local file system by copying them into the
 * repository folder. TryCreate accepts only file-scheme sources and logs rather than throws on
 * failure. Authentication is not needed and always succeeds, so Push can be called directly; it
 * copies with cancellation disabled while reporting progress from 0 to 1.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using Yak;

using System.Diagnostics.CodeAnalysis;

namespace RhinoCodePlatform.PriviZa.Projects;

public class PriviZaYakLocalServer : PriviZaYakServer<LocalPackageRepository>
{
  static readonly ProductHeaderValue s_header = new ProductHeaderValue("priviza_project_publish_local");

  public static bool TryCreate(string source, string id, string title, out PriviZaYakLocalServer target)
  {
    target = null;
    try
    {
      var uri = source.ToUri();
      // A source that does not parse to a URI, or parses to a non-file scheme such as http, yields
      // false with no log entry.
      if (uri is not null && uri.Scheme == Uri.UriSchemeFile)
      {
        // If the factory returns another repository type, the cast throws, and the catch below
        // logs it and returns false.
        var repo = (LocalPackageRepository)PackageRepositoryFactory.Create(source, s_header);
        target = new PriviZaYakLocalServer(uri, repo, id, title);
        return true;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error creating yak repo from source {source} | {e}");
    }
    return false;
  }
  

  public PriviZaYakLocalServer(Uri source, LocalPackageRepository repo, string id, string title)
    : base(source, repo, id, title)
  {
    NeedsAuth = false;
  }

  public override Task<bool> TryAuthInto()
  {
    return Task.FromResult(true);
  }

  public override async Task Push(string yakFile, IProgress<float> progress)
  {
    await CopyYakAsync(yakFile, m_repo, progress, CancellationToken.None);
  }

  protected static async Task CopyYakAsync(
    string yakFile,
    LocalPackageRepository repo,
    IProgress<float> progress,
    CancellationToken token)
  {
    var fileName = Path.GetFileName(yakFile);
    // The destination keeps the source file name, so FileMode.Create overwrites a same-named
    // package already in the repository.
    var destinationFilePath = Path.Combine(repo!.Location, fileName);

    // Cache path must exist to download to it
    repo!.Location.EnsureDirectory();

    const int bufferSize = 1024 * 1024; // 1MB
    const FileOptions fileOptions = FileOptions.Asynchronous
                                    | FileOptions.SequentialScan; // Just to optimize one time read

    using var sourceStream = new FileStream(
      yakFile, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, fileOptions
    );
    using var destinationStream = new FileStream(
      destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, fileOptions
    );

    progress.Report(0.0f);

    var buffer = new byte[bufferSize];
    var sourceFileInfo = new FileInfo(yakFile);
    var totalSize = sourceFileInfo.Length;
    var totalRead = 0L;
    int bytesRead;

    while (!token.IsCancellationRequested)
    {
      bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length, token)
        .ConfigureAwait(false);
      if (bytesRead == 0)
        break;

      await destinationStream.WriteAsync(buffer, 0, bytesRead, token)
        .ConfigureAwait(false);
      totalRead += bytesRead;

      // For a 3 MB file, the first 1 MB chunk reports about 0.333. An empty file breaks out before
      // this, so totalSize is never zero here.
      var percent = Convert.ToSingle((double)totalRead / totalSize);
      progress.Report(percent > 1.0f ? 1.0f : percent);
    }

    await destinationStream.FlushAsync(token)
      .ConfigureAwait(false);

    progress.Report(1.0f);

    buffer = null;
  }
}
