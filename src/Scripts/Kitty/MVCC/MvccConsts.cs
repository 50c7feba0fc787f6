/*
 * MVCC state file names: two relative names, plus one absolute path under Unity's persistent data
 * directory.
 */
using UnityEngine;
using System.IO;

namespace Kitty.MVCC
{
    public static class MvccConsts
    {
        public const string LAST_CLIENT_ID_STATE_PATH = "mvcc.lcid";
        public const string LAST_SOCIAL_ID_STATE_PATH = "mvcc.lsid";
        public static readonly string SOCIAL_DISCONNECTING_FILE_PATH = Path.Combine (Application.persistentDataPath, ".sdc");
    }
}
