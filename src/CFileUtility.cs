/*
 * Static helpers that test drives and folders, list and pick files, create, copy and delete folder
 * trees, and grant the Everyone group full control through Windows ACLs. CopyDirectory calls
 * CopyFile for each file and itself for each subfolder. Both go through CreateDirectory, which
 * grants Everyone full control on folders it creates or finds without it. Deletion clears
 * read-only flags first. Several methods report failure as -1 or false, while the copy methods and
 * DeleteFile let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;

using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;

namespace PrinterCalibration
{
    class CFileUtility
    {
        /// <summary>
        /// Returns true only when the path's root drive reports CDRom. A relative path, whose root
        /// is empty, or any other failure to read the drive gives false.
        /// </summary>
        public static bool IsCDDrive(string path)
        {
            bool result = false;

            try
            {
                DriveInfo di = new DriveInfo(Path.GetPathRoot(path));
                DriveType dt = di.DriveType;
                if (dt == DriveType.CDRom)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// A folder that does not exist counts as empty, because both arrays stay at length zero.
        /// Only an exception, such as denied access, gives false.
        /// </summary>
        public static bool IsEmptyFolder(string root)
        {
            bool result = false;

            try
            {
                string[] dirs = new string[0];
                string[] files = new string[0];

                if (Directory.Exists(root))
                {
                    dirs = Directory.GetDirectories(root);
                    files = Directory.GetFiles(root);
                }

                if (dirs.Length == 0 && files.Length == 0)
                {
                    result = true;
                }
            }
            catch
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Replaces the last path segment: "C:\a\b.txt" with "c.csv" gives "C:\a\c.csv". "C:\a\"
        /// has no file name, so it becomes "C:\a\c.csv" through PathAddBackSlash. If anything
        /// throws, the input path comes back unchanged.
        /// </summary>
        public static string ChangeFileName(string path, string fileName)
        {
            string result = string.Empty;

            try
            {
                string fn = Path.GetFileName(path);

                if (!string.IsNullOrEmpty(fn))
                {
                    result = path.Substring(0, path.Length - fn.Length) + fileName;
                }
                else
                {
                    result = PathAddBackSlash(path) + fileName;
                }
            }
            catch
            {
                result = path;
            }

            return result;
        }

        /// <summary>
        /// Only a backslash is checked, so a path ending in "/" still gets "\" appended. An empty
        /// path makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string PathAddBackSlash(string path)
        {
            string strResult = path;

            if (path.Substring(path.Length - 1) != "\\")
            {
                strResult += "\\";
            }

            return strResult;
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            string[] files = Directory.GetFiles(path, searchPattern);

            // Length 4 means a dot plus three characters, as in "*.csv". Directory.GetFiles with
            // such a pattern also matches longer extensions like "a.csvx", so only a
            // case-insensitive exact extension match is kept.
            if (Path.GetExtension(searchPattern).Length == 4)
            {
                List<string> listFiles = new List<string>();
                string ext = Path.GetExtension(searchPattern);
                for (int i = 0; i < files.Length; i++)
                {
                    if (Path.GetExtension(files[i]).ToLower() == ext.ToLower())
                    {
                        listFiles.Add((string)files[i].Clone());
                    }
                }

                return listFiles.ToArray();
            }
            else
            {
                return (string[])files.Clone();
            }
        }

        /// <summary>
        /// Returns the index of the existing file with the newest UTC write time, or -1 when the
        /// array is empty or no file exists. Because the test is &lt;=, a tie goes to the later
        /// index: A and C written at the same moment, with B missing, give 2.
        /// </summary>
        public static int GetLatestFileIndex(string[] files)
        {
            int latestIndex = -1;

            for (int i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i]))
                {
                    if (latestIndex == -1)
                    {
                        latestIndex = i;
                    }

                    if (File.GetLastWriteTimeUtc(files[latestIndex]) <= File.GetLastWriteTimeUtc(files[i]))
                    {
                        latestIndex = i;
                    }
                }
            }

            return latestIndex;
        }

        /// <summary>
        /// Returns -1 only when creating a missing folder throws. SetFullControl returns -1 instead
        /// of throwing, and its result is ignored, so ACL failures still give 0.
        /// </summary>
        public static int CreateDirectory(string target)
        {
            string target_bs = PathAddBackSlash(target);

            if (!Directory.Exists(target_bs))
            {
                try
                {
                    Directory.CreateDirectory(target_bs);
                    SetFullControl(new DirectoryInfo(target_bs));
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                // An existing folder gets the Everyone rule only when IsFullControl finds it
                // lacking.
                if (!IsFullControl(target_bs))
                {
                    SetFullControl(new DirectoryInfo(target_bs));
                }
            }

            return 0;
        }

        /// <summary>
        /// The read-only flag is cleared first because File.Delete refuses read-only files. A
        /// missing file is ignored, and other errors propagate.
        /// </summary>
        public static void DeleteFile(string target)
        {
            if (File.Exists(target))
            {
                FileInfo fileInfo = new FileInfo(target);
                RemoveReadonlyFileAttribute(fileInfo);
                File.Delete(target);
            }
        }

        public static int DeleteDirectory(string target)
        {
            return DeleteDirectory(target, false);
        }

        /// <summary>
        /// A missing folder returns 0. With recursive false, the folder itself stays and only its
        /// contents go. With true, the folder is removed as well. Read-only flags across the whole
        /// tree are cleared first.
        /// </summary>
        public static int DeleteDirectory(string target, bool recursive)
        {
            if (Directory.Exists(target))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(target);
                    RemoveReadonlyAttribute(dirInfo);

                    if (recursive)
                    {
                        Directory.Delete(target, true);
                    }
                    else
                    {
                        string[] files = Directory.GetFiles(target);

                        foreach (string fileName in files)
                        {
                            File.Delete(fileName);
                        }

                        string[] dirs = Directory.GetDirectories(target);

                        foreach (string dirName in dirs)
                        {
                            Directory.Delete(dirName, true);
                        }
                    }
                }
                catch
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Walks the tree depth first: this folder, every file in it, then each subfolder. Setting
        /// Attributes to Normal also drops other flags, such as Hidden, on entries that were
        /// read-only.
        /// </summary>
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            //基点ディレクトリが読み取り専用だったら、基点ディレクトリの属性を削除
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                dirInfo.Attributes = FileAttributes.Normal;
            }

            //基点ディレクトリ内のファイル一覧を取得
            FileInfo[] fileInfos = dirInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                RemoveReadonlyFileAttribute(fileInfo);
            }

            //基点ディレクトリ内のディレクトリ一覧を取得（再帰を使用）
            DirectoryInfo[] dirInfos = dirInfo.GetDirectories();
            foreach (DirectoryInfo info in dirInfos)
            {
                RemoveReadonlyAttribute(info);
            }
        }

        public static void RemoveReadonlyFileAttribute(FileInfo fileInfo)
        {
            //ファイルが読み取り専用なら、読み取り専用を解除
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fileInfo.Attributes = FileAttributes.Normal;
            }
        }

        /// <summary>
        /// The Everyone account name comes from its well-known SID, not a fixed string. The
        /// inheritance flags pass full control on to files and subfolders inside the folder. Any
        /// failure, such as lacking permission to change the ACL, returns -1.
        /// </summary>
        public static int SetFullControl(DirectoryInfo dirInfo)
        {
            try
            {
                // 全てのユーザーが見つかるWorldSidで所有者情報(SecurityIdentifier)を取得
                SecurityIdentifier everyoneId = new SecurityIdentifier(
                      WellKnownSidType.WorldSid, null);

                // 対応するアカウント情報(NTAccount)を取得
                NTAccount everyoneAccount = everyoneId.Translate(typeof(NTAccount)) as NTAccount;

                //ACLを取得
                DirectorySecurity accessControl = dirInfo.GetAccessControl();

                // ACLに新たなアクセス権限を追加
                FileSystemAccessRule filerule = new FileSystemAccessRule(
                  everyoneAccount.ToString(),                    // 権限を追加したいアカウント
                  FileSystemRights.FullControl,                 // 権限の種類Everything
                  InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,         // 複数のファイルやディレクトリへの継承
                  PropagationFlags.None,                         // 継承は伝播しない
                  AccessControlType.Allow                        // 指定したアカウントを許可
                );
                accessControl.SetAccessRule(filerule);

                //指定したディレクトリをセキュリティを追加したパスで再設定
                dirInfo.SetAccessControl(accessControl);
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same as the folder version, but the rule has no inheritance flags, since a file has no
        /// children.
        /// </summary>
        public static int SetFullControl(FileInfo fileInfo)
        {
            try
            {
                // 全てのユーザーが見つかるWorldSidで所有者情報(SecurityIdentifier)を取得
                SecurityIdentifier everyoneId = new SecurityIdentifier(
                      WellKnownSidType.WorldSid, null);

                // 対応するアカウント情報(NTAccount)を取得
                NTAccount everyoneAccount = everyoneId.Translate(typeof(NTAccount)) as NTAccount;

                //ACLを取得
                System.Security.AccessControl.FileSecurity accessControl = fileInfo.GetAccessControl();

                // ACLに新たなアクセス権限を追加
                FileSystemAccessRule filerule = new FileSystemAccessRule(
                  everyoneAccount.ToString(),                    // 権限を追加したいアカウント
                  FileSystemRights.FullControl,                 // 権限の種類Everything
                  AccessControlType.Allow                        // 指定したアカウントを許可
                );
                accessControl.SetAccessRule(filerule);

                //指定したファイルをセキュリティを追加したパスで再設定
                fileInfo.SetAccessControl(accessControl);
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Reads explicit and inherited rules as account names and decides on the first rule for
        /// Everyone. The result is true only if that rule's rights equal FullControl exactly. No
        /// such rule, or any exception, gives false.
        /// </summary>
        public static bool IsFullControl(string dir)
        {
            try
            {
                // 全てのユーザーが見つかるWorldSidで所有者情報(SecurityIdentifier)を取得
                SecurityIdentifier everyoneId = new SecurityIdentifier(
                      WellKnownSidType.WorldSid, null);

                // 対応するアカウント情報(NTAccount)を取得
                NTAccount everyoneAccount = everyoneId.Translate(typeof(NTAccount)) as NTAccount;

                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                System.Security.AccessControl.DirectorySecurity accessControl = dirInfo.GetAccessControl();
                AuthorizationRuleCollection rules = accessControl.GetAccessRules(true, true, typeof(NTAccount));

                foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
                {
                    if (rule.IdentityReference.Value == everyoneAccount.ToString())
                    {
                        return (rule.FileSystemRights == System.Security.AccessControl.FileSystemRights.FullControl);
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Tests writability by creating a randomly named file that is deleted when the stream
        /// closes. The folder is created first, so a missing path is made as a side effect. If
        /// creation fails, File.Create throws DirectoryNotFoundException, an IOException, and the
        /// result is true. Other exception types reach the caller.
        /// </summary>
        public static bool IsReadOnly(string path)
        {
            string fileName = path + "\\" + System.IO.Path.GetRandomFileName();
            System.IO.FileStream fs = null;

            try
            {
                CreateDirectory(path);
                fs = System.IO.File.Create(fileName, 1, FileOptions.DeleteOnClose);
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (System.IO.IOException)
            {
                return true;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the source file is missing. Throws if the destination folder can't be
        /// created. File.Copy throws if the target exists while isOverwrite is false.
        /// </summary>
        public static void CopyFile(string srcPath, string dstPath, bool isOverwrite)
        {
            //ファイルコピー
            if (File.Exists(srcPath))
            {
                string folderPath = Path.GetDirectoryName(srcPath);
                string copyDir = Path.GetDirectoryName(dstPath);

                if (CreateDirectory(copyDir) != 0)
                {
                    throw new Exception("CreateDirectory Failure [" + copyDir + "]");
                }
                // The destination folder takes the source folder's attributes, including read-only
                // or hidden if set.
                File.SetAttributes(copyDir, System.IO.File.GetAttributes(folderPath));

                // An existing read-only target must lose that flag, or the overwriting copy would
                // be refused.
                if (isOverwrite && File.Exists(dstPath))
                {
                    //コピー先のファイルが読み取り専用だったら、読み取り専用を解除する
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(dstPath);
                    RemoveReadonlyFileAttribute(fileInfo);
                }

                File.Copy(srcPath, dstPath, isOverwrite);
                SetFullControl(new System.IO.FileInfo(dstPath));
            }
        }

        /// <summary>
        /// A missing source does nothing. A folder that can't be created throws and stops the copy
        /// partway, leaving what was already copied in place.
        /// </summary>
        public static void CopyDirectory(string srcDir, string dstDir)
        {
            //対象ディレクトリコピー
            if (Directory.Exists(srcDir))
            {
                if (CreateDirectory(dstDir) != 0)
                {
                    throw new Exception("CreateDirectory Failure [" + dstDir + "]");
                }
                File.SetAttributes(dstDir, System.IO.File.GetAttributes(srcDir));

                // The trailing separator lets file and folder names be appended directly.
                if (dstDir[dstDir.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                {
                    dstDir += System.IO.Path.DirectorySeparatorChar;
                }

                string[] fileList = System.IO.Directory.GetFiles(srcDir);
                foreach (string currentFile in fileList)
                {
                    CopyFile(currentFile, (dstDir + System.IO.Path.GetFileName(currentFile)), true);
                }

                string[] dirList = System.IO.Directory.GetDirectories(srcDir);
                foreach (string currentDir in dirList)
                {
                    CopyDirectory(currentDir, (dstDir + System.IO.Path.GetFileName(currentDir)));
                }
            }
        }
    }
}
