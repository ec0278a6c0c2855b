/*
 * Downloads images over HTTP into a local folder for each user and records each file in the app
 * database. Files are saved under the name language-filename, so the same image is cached
 * separately for each language, and GetImageCache looks records up by that combined name. A
 * supplied ETag is sent as If-None-Match, and a 304 reply reuses the stored record, extending its
 * expiry when the server sends a max-age. Any exception is logged and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorviLio.DB;
using NorviLio.Model;
using NorviLio.ViewModel;
using Utils;

namespace NorviLio.Service
{
    public class ImageCacheService
    {
        // 图片缓存存储路径
        private string _imageCacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NorviLio\\Image";

        public ImageCacheService()
        {
            // Starts folder creation on a pool thread and does not wait for it to finish.
            Init();
        }

        private async Task Init()
        {
            await Task.Run(() =>
            {
                if (!Directory.Exists(_imageCacheFolder))
                {
                    Directory.CreateDirectory(_imageCacheFolder);
                }
            });
        }

        // 如果存在则返回，反之则返回null
        public async Task<ImageCache> GetImageCache(string filename)
        {
            // Loads every cached record and searches them in memory. If several records share a
            // name, the first one wins.
            List<ImageCache> caches = await LetsDatabase.Database.GetImageCacheAsync();
            // A null list gives null here and makes the method return null.
            ImageCache exist = caches?.ToList().FirstOrDefault(a => a.FileName == filename);
            if (exist != null)
            {
                return exist;
            }
            return null;
        }

        /// <summary>
        /// Returns the new or refreshed record. It returns null for any other status or for an
        /// exception. Pass the bare filename, because the language prefix is added here; callers of
        /// GetImageCache must add that prefix themselves.
        /// </summary>
        public async Task<ImageCache> DownloadImage(string url, string filename, string lang, string gid, string rid, string etag = null)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    var log = $@"[DownloadImage Request] url:{url}
                    Header:
                        Authorization:Author ***
                        Accept-Language:{lang}";

                    // gid and rid together form the Authorization value. The log text above hides
                    // it.
                    httpClient.DefaultRequestHeaders.Add("Authorization", $"Author {gid}:{rid}");
                    httpClient.DefaultRequestHeaders.Add("Accept-Language", $"{lang}");
                    if (!string.IsNullOrEmpty(etag))
                    {
                        httpClient.DefaultRequestHeaders.Add("If-None-Match", etag);
                        log += $"\r\n If-None-Match:{etag}";
                    }

                    MainViewModel.Instance.APIHelperService.writeWinLog(log);
                    LogHelper.WriteLog(LogLevel.INFO, log);
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // streamed into the file below instead of being buffered.
                    var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    var langFileName = lang + "-" + filename;

                    if (response.IsSuccessStatusCode)
                    {
                        // Expiry is now plus max-age, or simply now when no max-age is sent.
                        // Example: max-age 3600 gives one hour from now.
                        var expired = response.Headers.CacheControl?.MaxAge != null ? DateTime.Now + response.Headers.CacheControl.MaxAge : DateTime.Now;
                        var eTag = response.Headers.ETag?.Tag;

                        // base on STK-20, we will always download image even the Expired has time need to add non-necessary libray only for reading http header
                        var successLog = $@"[DownloadImage Response Success] url:{url}, status:{response.StatusCode}, eTag:{eTag}, MaxAge:{response.Headers.CacheControl?.MaxAge}";
                        MainViewModel.Instance.APIHelperService.writeWinLog(successLog);
                        LogHelper.WriteLog(LogLevel.INFO, successLog);
                        // Save image to cache
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // FileMode.Create overwrites any existing file with the same name.
                            using (var fileStream = new FileStream(Path.Combine(_imageCacheFolder, langFileName), FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                await stream.CopyToAsync(fileStream);
                            }
                        }
                        var imageCache = new ImageCache
                        {
                            FileName = langFileName,
                            ImageFilePath = Path.Combine(_imageCacheFolder, langFileName),
                            Expired = expired,
                            Etag = eTag
                        };
                        // A new record is inserted after every successful download.
                        await LetsDatabase.Database.InsertImageCacheAsync(imageCache);
                        return imageCache;
                    }
                    
                    var maxAge = response.Headers.CacheControl?.MaxAge;
                    var failLog = $@"[DownloadImage Response Fail] url:{url}, status:{(int)response.StatusCode}, maxAge:{maxAge}";
                    MainViewModel.Instance.APIHelperService.writeWinLog(failLog);
                    LogHelper.WriteLog(LogLevel.INFO, failLog);
                    // A 304 means the file on disk is still current, so the stored record is
                    // reused instead of downloading again.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotModified)  // 304
                    {
                        // Looked up by the prefixed name. If no record exists this is null; with a
                        // max-age present the next line then throws, and the catch logs it and
                        // returns null.
                        var cachedImage = await GetImageCache(langFileName);
                        if (maxAge != null)
                        {
                            // update the expired
                            cachedImage.Expired = DateTime.Now + maxAge;
                            await LetsDatabase.Database.UpdateImageCacheAsync(cachedImage);
                        }
                        return cachedImage;
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "Failed to download image: " + url, e);
            }

            return null;
        }
    }
}
