/*
 * Fetches files over HTTP into local storage and returns the path of the written file, or null
 * when the request throws, returns a non-success status or returns an empty body. Content and plan
 * files are requested through the shared API client, public files through this class's static
 * HttpClient, and wizard zips through a new HttpClient on each call. GetNavFile and GetPublicFile
 * return the path of an existing local file without downloading it again. ReadFully turns a stream
 * into a byte array for the plan and zip downloads.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace Albelio.Solrimex.Mobile.Services;

public class DownloadService
{
    public static async Task<string?> GetContentFile(string remotePath, string localFileName)
    {
        // The folder is created on first use so the WriteAllBytes below has a directory to write
        // into; an existing file with the same name is overwritten on every successful call.
        var contentFolder = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/Content";
        if (!Directory.Exists(contentFolder))
        {
            Directory.CreateDirectory(contentFolder);
        }

        // check if file exists on facility server
        try
        {
            var response = Api.ApiClient.Instance.GetAsync("api/file/ContentFile?path=" + remotePath)
                .Result;
            if (response.IsSuccessStatusCode)
            {
                var byteArray = await response.Content.ReadAsByteArrayAsync();

                if (byteArray != null && byteArray.Length > 0)
                {
                    var localPath = Path.Combine(contentFolder, localFileName);
                    File.WriteAllBytes(localPath, byteArray);
                    byteArray = null;
                    response.Dispose();
                    return localPath;
                }
            }
        }
        catch (Exception ex)
        {
            ex.Message.Contains("404");
        }

        return null;
    }

    public static async Task<string?> GetNavFile(string remotePath, string localFilePath, bool compress = false)
    {
        // The local name is the last '/'-separated segment of remotePath; for example,
        // 'plans/site/a.pdf' gives 'a.pdf'.
        var filename = remotePath.Split('/').Last();
        // When a file with that name is already in localFilePath, that path is returned without a
        // request, so a changed server file is only fetched again after the local copy is removed.
        if (!File.Exists(Path.Combine(localFilePath, filename)))
        {
            // check if file exists on facility server
            try
            {
                var response = Api.ApiClient.Instance.GetAsync("/Api/File/NavFile?path=" + remotePath).Result;
                if (response.IsSuccessStatusCode)
                {
                    var byteArray = await response.Content.ReadAsByteArrayAsync();

                    if (byteArray != null && byteArray.Length > 0)
                    {
                        var localPath = Path.Combine(localFilePath, filename);
                        File.WriteAllBytes(localPath, byteArray);
                        return localPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Message.Contains("404");
            }
        }
        else
        {
            return Path.Combine(localFilePath, filename);
        }

        return null;
    }

    /// <summary>
    /// A single static client is shared by every GetPublicFile call and lives as long as the class.
    /// </summary>
    private static HttpClient publicClient = new HttpClient();

    /// <summary>
    /// Unlike GetNavFile, the caller chooses the local file name, and remotePath is requested as
    /// given rather than through an API route.
    /// </summary>
    public static async Task<string?> GetPublicFile(string remotePath, string filename, string localFilePath)
    {
        if (!File.Exists(Path.Combine(localFilePath, filename)))
        {
            try
            {
                var response = await publicClient.GetAsync(remotePath);
                if (response.IsSuccessStatusCode)
                {
                    var byteArray = await response.Content.ReadAsByteArrayAsync();

                    if (byteArray != null && byteArray.Length > 0)
                    {
                        var localPath = Path.Combine(localFilePath, filename);
                        File.WriteAllBytes(localPath, byteArray);
                        return localPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Message.Contains("404");
            }
        }
        else
        {
            return Path.Combine(localFilePath, filename);
        }

        return null;
    }

    public static async Task<string?> ResizeNavFile(int planId, string remotePath, string localFilePath)
    {
        // remotePath is used only to name the local file; the download itself is chosen by planId.
        var filename = remotePath.Split('/').Last();
        if (!File.Exists(Path.Combine(localFilePath, filename)))
        {
            // check if file exists on facility server
            try
            {
                // ResponseHeadersRead returns once the headers have arrived, so the body is read
                // afterwards as a stream through ReadFully instead of being buffered by the client
                // first.
                var response = await Api.ApiClient.Instance.GetAsync($"/Api/File/ForPlan/{planId}?maxWidth=3000", HttpCompletionOption.ResponseHeadersRead);
                if (response.IsSuccessStatusCode)
                {
                    byte[]? byteArray = ReadFully(response.Content.ReadAsStream());

                    if (byteArray != null && byteArray.Length > 0)
                    {
                        var localPath = Path.Combine(localFilePath, filename);
                        File.WriteAllBytes(localPath, byteArray);
                        byteArray = null;
                        response.Dispose();
                        return localPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Message.Contains("404");
            }
        }

        return null;
    }


    public static async Task<string?> GetWizardZip(string path)
    {
        // Every '.zip' in the last path segment is removed; for example, '.../wizard.zip' gives
        // the local name 'wizard', which has no extension.
        var filename = path.Split('/').Last().Replace(".zip", "");
        var localFilePath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/";
        try
        {
            string? localPath = null;
            HttpClient httpClient = new();
            var response = httpClient.GetAsync(path).Result;
            if (response.IsSuccessStatusCode)
            {
                localPath = Path.Combine(localFilePath, filename);
                ZipFile zf = new ZipFile(await response.Content.ReadAsStreamAsync());
                foreach (ZipEntry zipEntry in zf)
                {
                    // Directory entries are skipped; each file entry is decompressed through its
                    // input stream and its bytes are written to localPath.
                    if (zipEntry.IsFile)
                    {
                        var stream = zf.GetInputStream(zipEntry);

                        File.WriteAllBytes(localPath, ReadFully(stream));
                        stream.Dispose();
                    }
                }

                response.Dispose();

                return localPath;
            }

            response.Dispose();
            response = null;
        }
        catch (Exception ex)
        {
            ex.Message.Contains("404");
        }

        return null;
    }

    /// <summary>
    /// Copies the stream from its current position to the end in 16 KB chunks and returns the
    /// collected bytes. A Read result of 0 marks the end, so a stream that is already exhausted
    /// yields an empty array, which ResizeNavFile treats as no file.
    /// </summary>
    public static byte[] ReadFully(Stream input)
    {
        var buffer = new byte[16 * 1024];
        using (MemoryStream? ms = new MemoryStream())
        {
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }

            return ms.ToArray();
        }
    }
}
