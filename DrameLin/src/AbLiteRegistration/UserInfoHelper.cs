using System;
using System.IO;
using AlbeLix.Serialization;

namespace AbLiteRegistration
{
    /// <summary>
    /// Keeps the user's details for every program in the file Obrotia/userinfo.xml below the
    /// user's local application data folder.
    /// </summary>
    public static class UserInfoHelper
    {
        /// <summary>
        /// Unless readOnly, stores userInfo and returns it; otherwise returns the stored details,
        /// else userInfo, else empty ones. folder, when given, replaces the local application data
        /// folder.
        /// </summary>
        public static AbUserInfo SetAndReturnUserInfoFromObrotiaFolderFile(AbUserInfo userInfo, bool readOnly, string folder)
        {
            var file = Path.Combine(folder ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", "userinfo.xml");
            try
            {
                if (userInfo != null && !readOnly)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    SerializationHelper.Serialize(userInfo, file);
                    return userInfo;
                }
                return SerializationHelper.Deserialize(typeof(AbUserInfo), file) as AbUserInfo ?? userInfo ?? new AbUserInfo();
            }
            catch (Exception)
            {
                // an unreadable or unwritable file keeps the details in memory only
                return userInfo ?? new AbUserInfo();
            }
        }
    }
}
