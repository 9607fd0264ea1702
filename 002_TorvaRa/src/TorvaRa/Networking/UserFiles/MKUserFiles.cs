/*
 * Static front end for uploading, downloading, listing and deleting per-user files through POST
 * requests to the userfiles endpoint, sharing a single MKUserFileCache. Each public entry point
 * validates its input first. When a check fails it logs and reports failure through the callback;
 * the integer-returning methods then return -1 and otherwise return MKNet.SendPostRequest's
 * request id. File contents travel as Base64: uploads encode bytes before sending, and downloads
 * decode the response's base64Data, and texture downloads then load those bytes as an image.
 * Downloads by MKUserFileItem try the cache first by upload date and store freshly downloaded
 * bytes in it. Deletes clear the cached copies before the server request is sent.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;

namespace TorvaRa.Networking.UserFiles
{
    public static class MKUserFiles
    {
        delegate void DownloadDelegate(MKUserFileDownloadResponse response);

        public delegate void TextureDownloadDelegate(Texture2D texture);

        public delegate void DataDownloadDelegate(byte[] data);

        public delegate void FileListDelegate(List<MKUserFileItem> files);

        static readonly Regex nameRegex;

        static MKUserFiles()
        {
            // The pattern needs one or more word characters or hyphens and nothing else, so
            // "save-01" passes while "save.png" or "a/b" fails.
            nameRegex = new Regex(@"^[\w\-_]+$");
            // The cache is built in the static constructor, so Cache exists before any member of
            // this class is used.
            Cache = new MKUserFileCache();
        }

        public static MKUserFileCache Cache { get; private set; }

        /// <summary>
        /// The checks run in order and only the first failure is logged. On any failure,
        /// callback(false) runs synchronously before -1 is returned.
        /// </summary>
        public static int UploadData(byte[] data, string filename, UploadMode mode, bool isPrivate,
            SuccessFailDelegate callback)
        {
            int requestId = -1;
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Cannot upload whilst MKUserID.CurrentUser is null.",
                    MKNetLogSettings.Instance.UserFiles);
            }
            else if (data == null || data.Length == 0)
            {
                MKNetLog.Error(
                    "Cannot upload null or empty data, if you want to remove data use DeleteUserFile instead.",
                    MKNetLogSettings.Instance.UserFiles);
            }
            else if (data.Length > MKNetSettings.Instance.MaxUploadSizeBytes)
            {
                MKNetLog.Error(
                    String.Format("Maximum data size of {0} bytes exceeded, unable to upload.",
                        MKNetSettings.Instance.MaxUploadSizeBytes), MKNetLogSettings.Instance.UserFiles);
            }
            else if (String.IsNullOrEmpty(filename))
            {
                MKNetLog.Error("Filename cannot be null or empty.", MKNetLogSettings.Instance.UserFiles);
            }
            else if (!nameRegex.IsMatch(filename))
            {
                MKNetLog.Error("Filename can only contain letters, numbers, hyphens and underscores",
                    MKNetLogSettings.Instance.UserFiles);
            }
            else
            {
                requestId = UploadBase64Data(Convert.ToBase64String(data), filename, mode, isPrivate, callback);
            }

            //if we have an error condition, callback with failure.
            if (requestId == -1 && callback != null)
                callback(false);

            return requestId;
        }

        public static int DownloadTexture(MKUserFileItem fileItem, TextureDownloadDelegate callback)
        {
            // The callback must be non-null, because it is invoked without a check. When a
            // download or decode fails, it receives null.
            return DownloadData(fileItem, data =>
            {
                Texture2D tex = null;
                if (data != null)
                {
                    try
                    {
                        // A 1x1 placeholder texture is created; LoadImage then resizes it to the
                        // decoded image.
                        tex = new Texture2D(1, 1);
                        tex.LoadImage(data);
                    }
                    catch
                    {
                        MKNetLog.Error("Failed to get texture from response.",
                            MKNetLogSettings.Instance.UserFiles);
                    }
                }
                callback(tex);
            });
        }

        /// <summary>
        /// Goes through the identifier overload of DownloadData, so the cache is neither read nor
        /// filled.
        /// </summary>
        public static int DownloadTexture(MKIdentifier userIdentifier, string filename, TextureDownloadDelegate callback)
        {
            return DownloadData(userIdentifier, filename, data =>
            {
                Texture2D tex = null;
                if (data != null)
                {
                    try
                    {
                        tex = new Texture2D(1, 1);
                        tex.LoadImage(data);
                    }
                    catch
                    {
                        MKNetLog.Error("Failed to get texture from response.",
                            MKNetLogSettings.Instance.UserFiles);
                    }
                }
                callback(tex);
            });
        }

        /// <summary>
        /// Unlike the MKUserFileItem overload, this one never reads or writes the cache.
        /// </summary>
        public static int DownloadData(MKIdentifier userIdentifier, string filename, DataDownloadDelegate callback)
        {
            int requestId = -1;
            if (String.IsNullOrEmpty(filename))
            {
                MKNetLog.Error("Filename cannot be null or empty.", MKNetLogSettings.Instance.UserFiles);
            }
            else if (userIdentifier == null)
            {
                MKNetLog.Error("UserIdentifier cannot be null.", MKNetLogSettings.Instance.UserFiles);
            }
            else if (callback == null)
            {
                MKNetLog.Error("Must specify callback method.", MKNetLogSettings.Instance.UserFiles);
            }
            else
            {
                requestId = DownloadBase64Data(userIdentifier, filename, response =>
                {
                    byte[] data = null;
                    if (response != null)
                    {
                        try
                        {
                            // A bad Base64 string lands in the catch, and the callback gets null.
                            data = Convert.FromBase64String(response.base64Data);
                        }
                        catch
                        {
                            MKNetLog.Error("Failed to get texture from response.",
                                MKNetLogSettings.Instance.UserFiles);
                        }
                    }
                    callback(data);
                });
            }

            //if we have an error condition, callback with failure.
            if (requestId == -1 && callback != null)
                callback(null);

            return requestId;
        }

        /// <summary>
        /// fileItem must be non-null, because it is dereferenced without a check.
        /// </summary>
        public static int DownloadData(MKUserFileItem fileItem, DataDownloadDelegate callback)
        {
            int requestId = -1;
            if (String.IsNullOrEmpty(fileItem.name))
            {
                MKNetLog.Error("Filename cannot be null or empty.", MKNetLogSettings.Instance.UserFiles);
            }
            else if (fileItem.owner == null)
            {
                MKNetLog.Error("Target file has no owner listed.", MKNetLogSettings.Instance.UserFiles);
            }
            else if (callback == null)
            {
                MKNetLog.Error("Must specify callback method.", MKNetLogSettings.Instance.UserFiles);
            }
            else
            {
                //attempt to load from cache if available, we don't need to wait for network call.
                if (Cache.IsVersionCached(fileItem))
                {
                    MKNetLog.Info("Attempting to load from cache.", MKNetLogSettings.Instance.UserFiles);
                    byte[] bytes = Cache.LoadFromCache(fileItem);
                    // A missing, unreadable or empty cached file falls through to a normal
                    // download.
                    if (bytes != null && bytes.Length > 0)
                    {
                        callback(bytes);
                        // Returns before the shared failure check, so the callback isn't called
                        // again with null. Here -1 means the data was served from the cache, not
                        // that the call failed.
                        return -1;
                    }

                    MKNetLog.Error("Failed to load from cache, attempting download.",
                        MKNetLogSettings.Instance.UserFiles);
                }

                requestId = DownloadBase64Data(fileItem.owner, fileItem.name, response =>
                {
                    byte[] data = null;
                    if (response != null)
                    {
                        try
                        {
                            data = Convert.FromBase64String(response.base64Data);

                            // Caching is done after decoding, inside the try. If the disk write
                            // throws, data already holds the bytes, so the callback still gets
                            // them.
                            Cache.CacheFile(data, fileItem);
                        }
                        catch
                        {
                            MKNetLog.Error("Failed to get texture from response.",
                                MKNetLogSettings.Instance.UserFiles);
                        }
                    }

                    callback(data);
                });
            }

            //if we have an error condition, callback with failure.
            if (requestId == -1 && callback != null)
                callback(null);

            return requestId;
        }

        public static void GetUserFiles(MKIdentifier userIdentifier, FileListDelegate callback)
        {
            GetUserFiles(new MKIdentifier[] {userIdentifier}, callback);
        }

        public static void GetUserFiles(MKIdentifier[] userIdentifiers, FileListDelegate callback)
        {
            // An empty list reports null to a non-null callback. When the callback is null, only
            // the missing identifiers are logged.
            if (userIdentifiers == null || userIdentifiers.Length == 0)
            {
                MKNetLog.Error("Must specify at least one user identifier.",
                    MKNetLogSettings.Instance.UserFiles);
                if (callback != null)
                    callback(null);
                return;
            }

            if (callback == null)
            {
                MKNetLog.Error("Must specify a callback method.", MKNetLogSettings.Instance.UserFiles);
                return;
            }


            // The callback is known to be non-null here, so the lambda calls it without a check.
            MKNet.SendPostRequest("userfiles", null, new MKRequestUserFilesList(userIdentifiers), result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Error obtaining list: " + result.error,
                        MKNetLogSettings.Instance.UserFiles);

                    callback(null);
                }
                else
                {
                    var response = JsonConvert.DeserializeObject<MKUserFileListResponse>(result.json);
                    callback(response.files);
                }
            });
        }

        public static void DeleteUserFile(MKUserFileItem file, SuccessFailDelegate callback)
        {
            DeleteUserFiles(new[] {file}, callback);
        }

        /// <summary>
        /// files must be non-null; each entry's cached copy is removed before the request, so it is
        /// gone even if the server delete fails.
        /// </summary>
        public static void DeleteUserFiles(MKUserFileItem[] files, SuccessFailDelegate callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Cannot upload whilst MKUserID.CurrentUser is null.",
                    MKNetLogSettings.Instance.UserFiles);
                if (callback != null)
                    callback(false);
                return;
            }

            // Only file names are sent to the server; the owner is taken to be the current user.
            string[] filenames = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                filenames[i] = files[i].name;
                Cache.ClearCache(files[i]);
            }

            MKNet.SendPostRequest("userfiles", null, new MKRequestUserFilesDelete(filenames),
                result =>
                {
                    if (result.IsError)
                    {
                        MKNetLog.Error("Error deleting file: " + result.error,
                            MKNetLogSettings.Instance.UserFiles);
                    }


                    // The callback receives true only when the request has no error.
                    if (callback != null)
                        callback(!result.IsError);
                });
        }

        static int UploadBase64Data(string base64, string name, UploadMode mode, bool isPrivate,
            SuccessFailDelegate callback)
        {
            // isPrivate is mapped to FileAccessMode.Private, and false to FileAccessMode.Public.
            MKRequestUserFilesUpload req = new MKRequestUserFilesUpload(name, base64, mode,
                isPrivate ? FileAccessMode.Private : FileAccessMode.Public);
            return MKNet.SendPostRequest("userfiles", null, req, result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Error uploading data: " + result.error,
                        MKNetLogSettings.Instance.UserFiles);
                }

                if (callback != null)
                    callback(!result.IsError);
            });
        }

        static int DownloadBase64Data(MKIdentifier userIdentifier, string filename, DownloadDelegate callback)
        {
            MKRequestUserFileDownload req = new MKRequestUserFileDownload(userIdentifier, filename, -1);
            return MKNet.SendPostRequest("userfiles", null, req, result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Error downloading file: " + result.error,
                        MKNetLogSettings.Instance.UserFiles);
                    // A null response tells both DownloadData overloads that the download failed.
                    callback(null);
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<MKUserFileDownloadResponse>(result.json));
                }
            });
        }
    }
}
