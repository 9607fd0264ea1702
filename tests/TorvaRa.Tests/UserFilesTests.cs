using System.Collections.Generic;
using System.IO;
using System.Text;
using TorvaRa.Networking.UserFiles;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class UserFilesTests : GameServerTest
    {
        private static bool Upload(byte[] data)
        {
            bool? uploaded = null;
            // ErrorIfExists makes a second upload under "avatar" fail. The second Upload call in
            // the first test checks this.
            MKUserFiles.UploadData(data, "avatar", UploadMode.ErrorIfExists, false, ok => uploaded = ok);
            Wait(() => uploaded != null);
            return uploaded.Value;
        }

        [Fact]
        public void FileIsUploadedListedDownloadedAndDeleted()
        {
            LogIn();
            byte[] picture = Encoding.UTF8.GetBytes("a picture of a sleeping cat");
            List<MKUserFileItem> files = null;
            byte[] downloaded = null;
            bool? deleted = null;

            Assert.True(Upload(picture));
            // Rejected because the name already exists, even though the bytes are identical.
            Assert.False(Upload(picture));
            MKUserFiles.GetUserFiles(MKUserID.CurrentUserIdentifier, found => files = found);
            Wait(() => files != null);
            MKUserFiles.DownloadData(Assert.Single(files), data => downloaded = data);
            Wait(() => downloaded != null);
            MKUserFiles.DeleteUserFile(files[0], ok => deleted = ok);
            Wait(() => deleted != null);

            Assert.Equal(picture, downloaded);
            Assert.True(deleted.Value);
            // An empty Backend.Files shows the stored copy was removed, not just the listing.
            Assert.Empty(Backend.Files);
        }

        [Fact]
        public void ClearingTheCacheOfAnIdentifierDropsTheFilesListedByIt()
        {
            LogIn();
            List<MKUserFileItem> files = null;
            byte[] downloaded = null;
            Assert.True(Upload(Encoding.UTF8.GetBytes("a cat in a box")));
            MKUserFiles.GetUserFiles(MKUserID.DeviceIdentifier, found => files = found);
            Wait(() => files != null);
            MKUserFiles.DownloadData(Assert.Single(files), data => downloaded = data);
            Wait(() => downloaded != null);
            // The download is cached under MKNetCache in persistentDataPath, named from the
            // identifier's id and the file name.
            string cached = Path.Combine(Application.persistentDataPath, "MKNetCache", MKUserID.DeviceIdentifier.id + "_avatar");
            Assert.True(File.Exists(cached));

            // The identifier matches the one the files were listed with, which is what ties the
            // cached file to it.
            MKUserFiles.Cache.ClearCache(MKUserID.DeviceIdentifier);

            Assert.False(File.Exists(cached));
        }
    }
}
